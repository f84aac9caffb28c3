/*
 * Simulates the patient-thread and clinician-messaging back end in memory. The constructor seeds a
 * fixed set of users and user groups and starts interval timers that push generated events into
 * the subjects declared here. It also registers handlers on the injected web-system calls so that
 * matching request routes get either canned replies or replies built by the instance methods that
 * work on the shared thread and email stores. Timer and POST subscriptions are gathered into
 * baseDispose. The initial-thread generation is deferred behind a lazy value that calls
 * _SubscribeSendSimulation.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Ticket.PublicDto;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ClinicianMessaging;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.Patient;
using ArchiveRequest = Valvirel.ClinicianMessaging.PublicDto.ArchiveRequest;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Per-instance store for patient threads, shared by every handler and timer callback
        /// registered in the constructor.
        /// </summary>
        private readonly PatientThreadStore _storePatientTickets = new PatientThreadStore();
        /// <summary>
        /// Per-instance store for external email data, shared across handlers in the same way as
        /// the thread store.
        /// </summary>
        private readonly EmailDataStore _storeEmailData = new EmailDataStore();
        /// <summary>
        /// Instance field initializers cannot reference instance members, so _GetUniqueId,
        /// _GetServices and _GetInstitutions must be static. Service and Institution take the first
        /// entry of each list, or null if that list is empty. The add-contact handler compares
        /// request addresses against this contact's Email.
        /// </summary>
        private readonly ExternalEmailContact _conflictContact = new ExternalEmailContact { Id = _GetUniqueId(), Email = "conflict@nhs.net", DisplayName = "Conflict", Notes = "These already existed", Service = _GetServices().Services.FirstOrDefault(), Institution = _GetInstitutions().Institutions.FirstOrDefault() };
        /// <summary>
        /// Only Id and Email are set; every descriptive field is left null.
        /// </summary>
        private readonly ExternalEmailContact _ndrContact = new ExternalEmailContact { Id = _GetUniqueId(), Email = "ndr-contact@nhs.net", DisplayName = null, Notes = null, Service = null, Institution = null };
        private readonly ExternalEmailContact _existingContactForAnotherOrg = new ExternalEmailContact { Id = _GetUniqueId(), Email = "existing-contact@nhs.net", DisplayName = "Existing Contact", Notes = "This already existed", Service = null, Institution = null };

        /// <summary>
        /// Connection, thread, typing, active-thread and user-group events share one pattern: each
        /// is a subject created through DisposeSafe.CreateSubject, and values are pushed with
        /// SafeOnNext, as the patient-initiated timers do below.
        /// </summary>
        private readonly DisposeSafeSubject<MachineConnectedStatus> _ticksMachineStatusChanged = DisposeSafe.CreateSubject<MachineConnectedStatus>();
        private readonly DisposeSafeSubject<PatientThreadItemUpdate> _ticksThreadChange = DisposeSafe.CreateSubject<PatientThreadItemUpdate>();
        private readonly DisposeSafeSubject<NoteTypingReceive> _ticksTyping = DisposeSafe.CreateSubject<NoteTypingReceive>();
        private readonly DisposeSafeSubject<ThreadActiveReceive> _ticksThreadActive = DisposeSafe.CreateSubject<ThreadActiveReceive>();
        private readonly DisposeSafeSubject<PatientThreadUserGroupChanged> _ticksUserGroupChanged = DisposeSafe.CreateSubject<PatientThreadUserGroupChanged>();

        /// <summary>
        /// One subject per kind of "work available" notification (demographics, record view, write
        /// to record, appointments). Each carries its own DTO type, so a subscriber picks the
        /// stream by type.
        /// </summary>
        private readonly DisposeSafeSubject<PatientDemographicsSyncWork> _ticksDemographicWorkRequest = DisposeSafe.CreateSubject<PatientDemographicsSyncWork>();
        private readonly DisposeSafeSubject<PatientRecordViewWorkAvailable> _ticksRecordViewWorkNotify = DisposeSafe.CreateSubject<PatientRecordViewWorkAvailable>();
        private readonly DisposeSafeSubject<WriteToRecordWorkAvailable> _ticksWriteToRecordWorkNotify = DisposeSafe.CreateSubject<WriteToRecordWorkAvailable>();
        private readonly DisposeSafeSubject<FetchDemographicsWorkAvailable> _ticksFetchDemographicsWorkNotify = DisposeSafe.CreateSubject<FetchDemographicsWorkAvailable>();
        private readonly DisposeSafeSubject<valviRel.Appointment.PublicDto.AppointmentBookWorkAvailable> _ticksAppointmentBookWorkNotify = DisposeSafe.CreateSubject<valviRel.Appointment.PublicDto.AppointmentBookWorkAvailable>();
        private readonly DisposeSafeSubject<valviRel.Appointment.PublicDto.AppointmentCancelWorkAvailable> _ticksAppointmentCancelWorkNotify = DisposeSafe.CreateSubject<valviRel.Appointment.PublicDto.AppointmentCancelWorkAvailable>();
        private readonly DisposeSafeSubject<valviRel.Appointment.PublicDto.SelfBookScrapeWorkAvailable> _ticksBookableAppointmentBookWorkNotify = DisposeSafe.CreateSubject<valviRel.Appointment.PublicDto.SelfBookScrapeWorkAvailable>();
        private readonly DisposeSafeSubject<valviRel.Appointment.PublicDto.SelfBookPatientBookingWorkAvailable> _ticksAppointmentPatientBookingWorkNotify = DisposeSafe.CreateSubject<valviRel.Appointment.PublicDto.SelfBookPatientBookingWorkAvailable>();

        /// <summary>
        /// Conversation updates and remaining feature-usage counts are published on these two
        /// subjects.
        /// </summary>
        private readonly DisposeSafeSubject<ConversationUpdate> _ticksConversationChange = DisposeSafe.CreateSubject<ConversationUpdate>();
        private readonly DisposeSafeSubject<FeatureUsageRemaining> _ticksFeatureUsageRemaining = DisposeSafe.CreateSubject<FeatureUsageRemaining>();

        /// <summary>
        /// Order matters in this constructor. _currentUser and _allUsers must exist before the
        /// group maps are built, because membership is taken as index slices of _allUsers.
        /// _currentUser must be assigned before _currentUserUserGroups is computed, because
        /// UserIsMemberOfUserGroup reads it.
        /// </summary>
        public StubPatientThreadModel(
            IIdentityProvider identityProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            IPatientProvider patientProvider,
            IWebSystemCalls webSystemCalls,
            IApiConstants apiConstants,
            IReadAppSettings appSettings)
        {
            _identityProvider = identityProvider;
            this.identityProvider = identityProvider;
            this.clinicalSystemProvider = clinicalSystemProvider;
            this.patientProvider = patientProvider;
            _appSettings = appSettings;

            // The current user becomes element 0 of _allUsers, so every group slice that starts at
            // index 0 includes them.
            var currentUser = _CreateUser(name: "Dr Devy McDevlin", preferredEmail: "mock@nhs.net");
            _currentUser = currentUser;

            // Seven users in a fixed order, indices 0 to 6. Two of them share a display name but
            // have different emails, so names alone do not identify a user.
            _allUsers = new[] {
                currentUser,
                _CreateUser(name: "Nurse Gwen", preferredEmail: "user2@clinic.example"),
                _CreateUser(name: "Ms Hisenreiter", preferredEmail: "user3@clinic.example"),
                _CreateUser(name: "Sam Taylor", preferredEmail: "user4@clinic.example"),
                _CreateUser(name: "Sam Taylor", preferredEmail: "user5@clinic.example"),
                _CreateUser(name: "Lyn Pin", preferredEmail: "user6@clinic.example"),
                _CreateUser(name: "Nigel Drowsworth", preferredEmail: "user7@clinic.example")
            }.ToImmutableArray();

            // The ToAssign group below is given this empty membership.
            var notAssignableUserGroupUsers = ImmutableArray<PatientThreadUser>.Empty;
            // Each entry pairs a group with its members and is keyed by the group's Id. Tracing
            // the slices over the seven users gives: Admin holds indices 0–1, Reception 0–3,
            // Nursing 0–1, and Doctors skips 5 and takes 2, so it holds 5–6. ToAssign is empty,
            // and Florey holds all seven users.
            _userGroupMap = new[] {
                (_CreateUserGroup("Admin", PatientThreadUserGroup.UserGroupType.Team), _ImmutableTake(_allUsers, 0, 2)),
                (_CreateUserGroup("Reception", PatientThreadUserGroup.UserGroupType.Team), _ImmutableTake(_allUsers, 0, 4)),
                (_CreateUserGroup("Nursing", PatientThreadUserGroup.UserGroupType.Team), _ImmutableTake(_allUsers, 0, 2)),
                (_CreateUserGroup("Doctors", PatientThreadUserGroup.UserGroupType.Team), _ImmutableTake(_allUsers, 5, 2)),
                (_CreateUserGroup(_toAssignGroupName, PatientThreadUserGroup.UserGroupType.ToAssign), notAssignableUserGroupUsers),
                (_CreateUserGroup(_floreyGroupName, PatientThreadUserGroup.UserGroupType.Florey), _allUsers)
            }.ToImmutableDictionaryOnKey(x => x.Item1.Id);

            // Keeps only the group half of each (group, members) pair.
            _allUserGroups = _userGroupMap.Values.ToImmutableArray(x => x.Item1);
            // Filters on whether the current user (index 0) is a member. Traced through the map
            // above, this yields Admin, Reception, Nursing and Florey. Doctors (indices 5–6) and
            // the empty ToAssign group are excluded, so the result has four groups.
            _currentUserUserGroups = _userGroupMap.Values.Where(UserIsMemberOfUserGroup).ToImmutableArray(x => x.Item1);

            // Separate map holding a single ToAssign group whose members are indices 0–4, i.e. the
            // first five users.
            _solveLinUserGroupMap = new[] {
                (_CreateUserGroup(_solveLinToAssignGroupName, PatientThreadUserGroup.UserGroupType.ToAssign), _ImmutableTake(_allUsers, 0, 5))
            }.ToImmutableDictionaryOnKey(x => x.Item1.Id);

            // Each tick sends generated messages into the stored threads.
            obsSms = _IntervalIfEnabled(_smsGenTimePeriod).Subscribe(_ => _SendGeneratedMessages());

            // Each tick lowers the attachment-usage count. The field is passed by ref so the
            // helper can change the stored value and not a copy.
            obsAttachmentsUsage = _IntervalIfEnabled(_limitedFeatureUsagePeriod).Subscribe(_ =>
            {
                _DecrementFeatureUsageRemaining(valviRel.Shared.Constants.FeatureName.SmsAttachDocuments, ref _attachmentsUsageRemaining);
            });
            // TimeSpan.Divide(2) halves the period, so the response allowance counts down twice as
            // often as attachments. For example, with a 60-second period the responses timer fires
            // every 30 seconds.
            obsResponsesUsage = _IntervalIfEnabled(_limitedFeatureUsagePeriod.Divide(2)).Subscribe(_ =>
            {
                _DecrementFeatureUsageRemaining(valviRel.Shared.Constants.FeatureName.PatientSingleResponse, ref _responsesUsageRemaining);
            });

            // Every tick publishes a ThreadActiveReceive with a fresh id, so each notice refers to
            // a different thread. Only TicketSubject is filled; all other display fields are null.
            obsPatientTriage = _IntervalIfEnabled(_patientInitiatedGenTimePeriod).Subscribe(_ =>
            {
                _ticksThreadActive.SafeOnNext(new ThreadActiveReceive { PatientThreadId = _GetUniqueId().ToString(), PatientName = null, PatientShortName = null, PatientDateOfBirthFormatted = null, PatientGenderFormatted = null, TicketSnippet = null, TicketSubject = "Pt No need", TicketNhsNumberFormatted = null, TicketEventString = null});
            });

            // Runs on the same period as the triage timer but with a different subject line.
            obsPatientAppointment = _IntervalIfEnabled(_patientInitiatedGenTimePeriod).Subscribe(_ =>
            {
                _ticksThreadActive.SafeOnNext(new ThreadActiveReceive { PatientThreadId = _GetUniqueId().ToString(), PatientName = null, PatientShortName = null, PatientDateOfBirthFormatted = null, PatientGenderFormatted = null, TicketSnippet = null, TicketSubject = "Book an appointment", TicketNhsNumberFormatted = null, TicketEventString = null});
            });

            // POSTs to the mark-as-written route arrive as an observable. The subscription is kept
            // in a field so baseDispose can release it.
            obsMarkEmailAsWritten = _GetObsWebSystemPosts<ExternalEmailMarkAsWrittenToRecordRequest>(webSystemCalls, apiConstants, x => x.ExternalEmailMarkAsWrittenToRecord).Subscribe(_MarkEmailAsWrittenToRecord);

            // Each registration takes the route, selected from apiConstants or given as a pattern,
            // and a function from the route match and the typed request body to the response. The
            // values these calls return are not stored.
            _HandleWebSystemRequestsAndRespond<PatientVideoConsultRequest, SendAdviceResult>(webSystemCalls, apiConstants, x => x.PatientVideoConsultController, (m, x) => _OnSendVideoConsult(x)); // PatientMssenging.Video
            _HandleWebSystemRequestsAndRespond<PatientMessageRequest, SendAdviceResult>(webSystemCalls, apiConstants, x => x.PatientMessageController, (m, x) => _OnSendPatientMessage(x)); // PatientMssenging.Text

            // Echoes the request's workspace and external ids back, with a fixed InternalId of
            // 999.
            _HandleWebSystemRequestsAndRespond<PatientUpsertRequest, PatientIdentity>(webSystemCalls, apiConstants, x => x.PortalUpsertPatient, (q, x) => new PatientIdentity { InternalId = 999, WorkspaceId = x.WorkspaceId, ExternalIds = x.PatientIdentity });

            // Unit as the request type means no body is read. The route pattern accepts any two
            // word segments after workspaces and always answers with the same agreement id.
            _HandleWebSystemRequestsAndRespond<Unit, Valvirel.Account.PublicDto.GetWorkspaceAgreementByTypeResponse>(webSystemCalls, apiConstants, x => @"workspaces/(\w+)/(\w+)", (m, x) => new Valvirel.Account.PublicDto.GetWorkspaceAgreementByTypeResponse { AgreementId = "any" });

            // The digit capture in the route is not used; every organisation gets
            // SelfBookSchedulingWeeksIntoFuture = 2.
            _HandleWebSystemRequestsAndRespond<Unit, valviRel.Appointment.PublicDto.AppointmentConfiguration>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(@"appointments/(\d+)/configuration"), (q, x) => new valviRel.Appointment.PublicDto.AppointmentConfiguration { SelfBookSchedulingWeeksIntoFuture = 2 });

            _HandleWebSystemRequestsAndRespond<PatientSelfBookRequest, SendAdviceResult>(webSystemCalls, apiConstants, x => x.SelfBookRequestMessagingController, (m, x) => _OnSendSelfBookPatientMessage(x));
            // Random.Next(1, 30) excludes the upper bound, so WeeksAvailable ranges from 1 to 29.
            // Next(100) < 33 holds for 33 of the 100 values, so about one call in three returns no
            // cross-organisation entries; otherwise three organisations are listed.
            // ImmutableSortedDictionary.Add throws on a duplicate key, so the slot-type names
            // within each dictionary must stay distinct. Zero counts are included deliberately
            // alongside available ones.
            _HandleWebSystemRequestsAndRespond<Unit, valviRel.Appointment.PublicDto.SelfBookAvailability>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.SelfBookAvailability), (q, x) => new valviRel.Appointment.PublicDto.SelfBookAvailability
            {
                WeeksAvailable = new Random().Next(1, 30),
                CrossOrgAvailableOdsAndNames = new Random().Next(100) < 33 ? ImmutableDictionary<string, string>.Empty : ImmutableDictionary<string, string>.Empty.Add("ABC123", "Sponge Bob Health Centre").Add("Y02933", "Metal Heads' Community Services").Add("R7U445", "Hakuna-Matata Primary Care"),
                DefaultOrgSlotTypesAvailability = new valviRel.Appointment.PublicDto.SlotTypesAvailability
                {
                    Telephone = ImmutableSortedDictionary<string, int>.Empty.Add("Default", 0).Add("Blood Test", 0).Add("Some Available", 8527),
                    FaceToFace = ImmutableSortedDictionary<string, int>.Empty.Add("Default", 5).Add("Blood Test", 0).Add("another Available", 12)
                }
            });
            // Takes the text after the last '=' in the matched URL. For example, a match ending
            // "?x=ABC123" gives "ABC123"; a match with no '=' gives the whole matched text. That
            // value prefixes each slot-type name. About half the calls (Next(100) < 50) return an
            // empty SlotTypesAvailability instead.
            _HandleWebSystemRequestsAndRespond<Unit, valviRel.Appointment.PublicDto.SlotTypesAvailability>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.SelfBookSlotTypesForTargetOrganisation), (q, x) =>
            {
                var value = q.Value.Split('=').Last();
                return new Random().Next(100) < 50 ? new valviRel.Appointment.PublicDto.SlotTypesAvailability() : new valviRel.Appointment.PublicDto.SlotTypesAvailability
                {
                    Telephone = ImmutableSortedDictionary<string, int>.Empty.Add($"{value} CrossOrg Tel Empty", 0).Add($"{value} CrossOrg Tel Available", 10).Add($"{value} CrossOrg Tel Available2", 8527),
                    FaceToFace = ImmutableSortedDictionary<string, int>.Empty.Add($"{value} CrossOrg F2F Available", 5).Add($"{value} CrossOrg F2F Empty", 0).Add($"{value} CrossOrg F2F Available2", 12)
                };
            });

            // Florey enrolment sends are delegated to _OnSendFloreyEnrolment.
            _HandleWebSystemRequestsAndRespond<FloreyEnrolmentRequest, SendAdviceResult>(webSystemCalls, apiConstants, x => x.FloreyEnrolmentController, (m, x) => _OnSendFloreyEnrolment(x));
            // The eligibility check ignores the request and always answers FailOther.
            _HandleWebSystemRequestsAndRespond<FloreyEnrolmentCanBeEnrolledRequest, FloreyEnrolmentCanBeEnrolledResponse>(webSystemCalls, apiConstants, x => x.FloreyEnrolmentValidationController, (q, x) => new FloreyEnrolmentCanBeEnrolledResponse { EnrolmentResultReason = EnrolmentResultReason.FailOther });

            // Soft-delete POSTs are subscribed like mark-as-written and are released in
            // baseDispose.
            obsSoftDelete = _GetObsWebSystemPosts<PatientUploadSoftDelete>(webSystemCalls, apiConstants, x => x.SoftDeleteAttachment).Subscribe(_SoftDeleteAttachment);

            // This overload takes a literal path prefixed with "/api/" instead of an apiConstants
            // selector, and passes the path to the handler. The organisation id is read from that
            // path's query string and is null when the parameter is absent.
            _HandleWebSystemRequestsAndRespond<Unit, PatientThreadSummaryDetails>(webSystemCalls, "/api/" + apiConstants.PatientThreadInitialSummaryDetails, (path, m, x) => GetInitialOrganisationDetails(_GetOrganisationIdFromUrl(path)));
            _HandleWebSystemRequestsAndRespond<Unit, PatientThreadInitialUnreadItems>(webSystemCalls, "/api/" + apiConstants.PatientThreadInitialUnreadItems, (path, m, x) => GetInitialUnreadItems(_GetOrganisationIdFromUrl(path)));

            // The summary carries only the unread email message ids.
            _HandleWebSystemRequestsAndRespond<Unit, Summary>(webSystemCalls, @"clinicianmessaging/workspaces/(\w+)/summary", (path, m, x) => new Summary { NotificationState = new NotificationState { UnreadMessageIds = _UnreadEmailMessageIds() } });

            // Ticket reads and the patient update are answered by the instance methods of this
            // class, which work on the shared thread store.
            _HandleWebSystemRequestsAndRespond<GetTicketRequest, PatientThreadTicket>(webSystemCalls, apiConstants, x => x.PatientThreadTicket, (q, x) => GetTicket(x));
            _HandleWebSystemRequestsAndRespond<GetTicketsForPatientRequest, PatientThreadPatientTickets>(webSystemCalls, apiConstants, x => x.PatientThreadTicketsForPatient, (q, x) => GetTicketsForPatient(x));
            _HandleWebSystemRequestsAndRespond<UpdatePatientsRequest, bool>(webSystemCalls, apiConstants, x => x.PatientThreadUpdatePatient, (q, x) => _UpdatePatients(x));

            // Ticket and note creation, plus marking a note read, each map one request DTO to one
            // method. Every command except ticket creation returns
            // PatientThreadTicketCommandResult.
            _HandleWebSystemRequestsAndRespond<PatientTicketCreate, TicketSummary>(webSystemCalls, apiConstants, x => x.PatientThreadAddTicket, (m, x) => CreateTicketFromNote(x));
            _HandleWebSystemRequestsAndRespond<PatientTicketNoteCreate, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadAddNote, (m, x) => AddTicketNote(x));
            _HandleWebSystemRequestsAndRespond<PatientNoteTags, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkNoteRead, (m, x) => MarkNoteRead(x));

            // Assignment, done or reopen, urgency and patient matching follow the same
            // one-route-to-one-method pattern.
            _HandleWebSystemRequestsAndRespond<PatientThreadAssignTicket, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadChangeAssignee, (m, x) => ChangeAssignee(x));
            _HandleWebSystemRequestsAndRespond<PatientTicketMarkDone, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkTicketDone, (m, x) => MarkTicketDone(x));
            _HandleWebSystemRequestsAndRespond<PatientTicketReOpenTicket, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadReOpenTicket, (m, x) => ReOpenTicket(x));
            _HandleWebSystemRequestsAndRespond<PatientTicketMarkUrgent, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkTicketUrgent, (m, x) => MarkTicketUrgent(x));
            _HandleWebSystemRequestsAndRespond<PatientTicketMarkNonUrgent, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkTicketNonUrgent, (m, x) => MarkTicketNonUrgent(x));
            _HandleWebSystemRequestsAndRespond<PatientThreadMatchTicketWithExternalIdentity, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMatchTicketToPatient, (m, x) => MatchTicketToPatient(x));
            _HandleWebSystemRequestsAndRespond<PatientThreadUnmatchTicket, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadUnmatchTicketFromPatient, (m, x) => UnmatchTicketFromPatient(x));

            // Write-to-record marks are handled separately for notes and for communications.
            _HandleWebSystemRequestsAndRespond<WriteToRecordUpdate, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkNoteWrittenToRecordCommand, (m, x) => MarkNoteWrittenToRecordCommand(x));
            _HandleWebSystemRequestsAndRespond<WriteCommunicationToRecordUpdate, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadMarkCommunicationWrittenToRecordCommand, (m, x) => MarkCommunicationWrittenToRecordCommand(x));

            // Initial sends and replies both answer with ExternalEmailSentResponse.
            _HandleWebSystemRequestsAndRespond<ExternalEmailSendInitialRequest, ExternalEmailSentResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailSendInitial, (m, x) => _SendInitialEmail(x));
            _HandleWebSystemRequestsAndRespond<ExternalEmailSendReplyRequest, ExternalEmailSentResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailSendReply, (m, x) => _SendReplyEmail(x));
            // The contact lookup reads its search parameters from the query string of the matched
            // URL (m.Value).
            _HandleWebSystemRequestsAndRespond<Unit, ExternalEmailContactsResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailContacts), (m, x) => _GetEmailContacts(_GetQueryParamsFromUrl(m.Value)));

            // Directory contact search parses the query string of the matched URL in the same way.
            _HandleWebSystemRequestsAndRespond<Unit, Valvirel.ClinicianMessaging.PublicDto.GetContactsResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.DirectoryController + "/(\\w+)/contacts"), (m, x) => _GetContactSearchResults(_GetQueryParamsFromUrl(m.Value)));

            // Groups[1] is the organisation segment and is ignored; Groups[2] is the contact id.
            // For example, ".../abc/Contacts/42" gives Groups[1] = "abc" and Groups[2] = "42". \w
            // matches only letters, digits and underscore, so an id containing a hyphen does not
            // match this route.
            _HandleWebSystemRequestsAndRespond<UpdateOrganisationContactDataRequest, UpdateOrganisationContactDataResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/Contacts/(\\w+)", (m, x) => _UpdateOrganisationContact(m.Groups[2].Value, x));
            // This route has no organisation segment, so the contact id is in Groups[1].
            _HandleWebSystemRequestsAndRespond<UpdateGlobalContactRequest, UpdateGlobalContactResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailController + "/Contacts/(\\w+)"), (m, x) => _UpdateGlobalContact(m.Groups[1].Value, x));
            _HandleWebSystemRequestsAndRespond<Unit, ExternalEmailConversationCollection>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/conversations", (m, x) => _GetEmailConversations());
            // Groups[2] is the conversation id; the first captured segment is ignored.
            _HandleWebSystemRequestsAndRespond<Unit, ExternalEmailConversation>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/conversations/(\\w+)", (m, x) => _GetEmailConversation(m.Groups[2].Value));
            _HandleWebSystemRequestsAndRespond<Unit, GetSubscribedDirectoriesResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/SubscribedDirectories", (m, x) => _GetSubscribedDirectories());
            _HandleWebSystemRequestsAndRespond<Unit, ExternalEmailContactServicesResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailServices), (m, x) => _GetServices());
            _HandleWebSystemRequestsAndRespond<Unit, ExternalEmailContactInstitutionsResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailInstitutions), (m, x) => _GetInstitutions());

            // The GET and the add below share one route and differ by request type.
            _HandleWebSystemRequestsAndRespond<Unit, GetContactResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailController + "/(\\w+)/Contacts/GlobalAndOrg"), (m, x) => _GetContactByEmailAddress(_GetQueryParamsFromUrl(m.Value)));
            // The extra predicate is true only when the requested address equals
            // _conflictContact.Email, so the conflict case can be produced by adding that one
            // address.
            _HandleWebSystemRequestsAndRespond<AddContactRequest, ExternalEmailContact>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/Contacts/GlobalAndOrg", (q, x) => _AddContact(x), (q, x) => x.EmailAddress == _conflictContact.Email);
            // Groups[2] is the contact id being updated.
            _HandleWebSystemRequestsAndRespond<UpdateContactRequest, ExternalEmailContact>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/Contacts/GlobalAndOrg/(\\w+)", (q, x) => _UpdateContact(q.Groups[2].Value, x));
            _HandleWebSystemRequestsAndRespond<Unit, GetContactMetadataResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/ContactMetadata/(\\w+)", (m, x) => _GetContactMetadata());
            _HandleWebSystemRequestsAndRespond<Unit, GetContactDirectoryMetadataResponse>(webSystemCalls, apiConstants, x => x.ExternalEmailController + "/(\\w+)/ContactDirectoryMetadata/(\\w+)", (m, x) => _GetContactDirectoryMetadata());
            _HandleWebSystemRequestsAndRespond<Unit, GetNdrContactResponse>(webSystemCalls, apiConstants, x => _WithOptionalQueryString(x.ExternalEmailController + "/(\\w+)/Contacts/NdrDetails"), (m, x) => _GetNdrDetails(_GetQueryParamsFromUrl(m.Value)));

            // In each conversation command, Groups[2] is the conversation id and the workspace
            // capture is ignored. Each command returns the resulting ConversationUpdateCollection.
            _HandleWebSystemRequestsAndRespond<AssignConversationRequest, ConversationUpdateCollection>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations/(\\w+)/assign", (m, x) => _AssignConversationToUser(m.Groups[2].Value, x));
            _HandleWebSystemRequestsAndRespond<MarkAsReadRequest, ConversationUpdateCollection>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations/(\\w+)/mark-as-read", (m, x) => _MarkAsRead(m.Groups[2].Value, x));
            _HandleWebSystemRequestsAndRespond<ArchiveRequest, ConversationUpdateCollection>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations/(\\w+)/archive", (m, x) => _MarkEmailAsArchived(m.Groups[2].Value, x));
            // Unarchive reuses the ArchiveRequest body type, which is the clinician-messaging
            // alias declared in the usings.
            _HandleWebSystemRequestsAndRespond<ArchiveRequest, ConversationUpdateCollection>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations/(\\w+)/unarchive", (m, x) => _MarkEmailAsUnarchived(m.Groups[2].Value, x));
            _HandleWebSystemRequestsAndRespond<PatientMatchingRequest, ConversationUpdateCollection>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations/(\\w+)/match-to-patient", (m, x) => _MatchPatientToEmailConversation(m.Groups[2].Value, x));
            // This pattern is also a prefix of the command routes above.
            _HandleWebSystemRequestsAndRespond<Valvirel.ClinicianMessaging.PublicDto.GetConversationsRequest, Valvirel.ClinicianMessaging.PublicDto.GetConversationsResponse>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/conversations", (m, x) => _GetConversationsResponse());
            _HandleWebSystemRequestsAndRespond<Unit, Valvirel.ClinicianMessaging.PublicDto.GetTemplatesResponse>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/templates", (m, x) => _GetSolvelinTemplates());
            // Groups[2] is passed through as the template's use case.
            _HandleWebSystemRequestsAndRespond<Unit, Valvirel.ClinicianMessaging.PublicDto.Template>(webSystemCalls, apiConstants, x => "clinicianmessaging/workspaces/(\\w+)/templates/(\\w+)", (m, x) => _GetSolvelinTemplateByUseCase(m.Groups[2].Value));

            // Label additions return the same command result type as the other ticket commands.
            _HandleWebSystemRequestsAndRespond<AddLabelRequest, PatientThreadTicketCommandResult>(webSystemCalls, apiConstants, x => x.PatientThreadAddTicketLabel, (m, x) => AddLabelToTicket(x));

            // Releases the seven kept subscriptions: the SMS timer, both usage timers, both
            // patient-initiated timers, and the two POST observables. The request handler
            // registrations are not part of it.
            baseDispose = Disposable.Create(() =>
            {
                _hasDisposed = true;
                obsSms.Dispose();
                obsAttachmentsUsage.Dispose();
                obsResponsesUsage.Dispose();
                obsPatientTriage.Dispose();
                obsPatientAppointment.Dispose();
                obsMarkEmailAsWritten.Dispose();
                obsSoftDelete.Dispose();
            });

            _lazyGenerateInitialThreads = LazyHelper.Create<IDisposable>(() =>
            {
                // The simulation's disposable owns baseDispose, so the timers and POST subscriptions
                // are released only if the lazy value has been created and then disposed.
                return _SubscribeSendSimulation();
            }, true);
        }

        // The client sends the organisation as the "organisationId" query parameter.
        private static int? _GetOrganisationIdFromUrl(string url) =>
            _GetQueryParamsFromUrl(url).GetValueOrDefault("organisationId")?.TryParseInt();

        /// <summary>
        /// Skip and Take clamp to the array length. With seven users, (5, 2) gives indices 5–6, and
        /// (5, 5) also gives 5–6. A skip past the end gives an empty array.
        /// </summary>
        private static ImmutableArray<PatientThreadUser> _ImmutableTake(ImmutableArray<PatientThreadUser> users, int skip, int take) =>
            users.Skip(skip).Take(take).ToImmutableArray();

        /// <summary>
        /// Contains compares each member with _currentUser using the element type's equality; the
        /// current user's own instance always matches because it was placed into _allUsers.
        /// </summary>
        private bool UserIsMemberOfUserGroup((PatientThreadUserGroup Group, ImmutableArray<PatientThreadUser> Members) userGroup) =>
            userGroup.Members.Contains(_currentUser);
    }
}
