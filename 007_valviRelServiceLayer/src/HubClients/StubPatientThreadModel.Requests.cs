// ReSharper disable once RedundantUsingDirective

#nullable disable

namespace valviRel.ServiceLayer.HubClients
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Net.Http;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Valvirel.Desktop.PublicDto;
    using Valvirel.Library;
    using Valvirel.Library.Extensions;
    using Valvirel.Shared_v3;
    using Valvirel.Ticket.PublicDto;
    using Serilog;
    using valviRel.Shared.DTO;
    using valviRel.Shared.DTO.ExternalEmail;
    using valviRel.Shared.FeatureFlags;
    using valviRel.Shared.Patient;
    using valviRel.Shared.SystemOne;
    using valviRel.ServiceLayer.Services;
    using valviRel.Shared.DTO._Gp.GpNetworking;
    using valviRel.GpClinicalSystem.PublicDto;
    using valviRel.Shared.DTO._Gp.Registration;
    using valviRel.Shared.DTO.Organisation;
    using valviRel.Shared.DTO.v3.Email;

    public partial class StubPatientThreadModel : IDisposable
    {
        private static IObservable<long> _IntervalIfEnabled(TimeSpan period) =>
            _enableGenerateThreadItems
                ? Observable.Interval(period)
                : Observable.Interval(TimeSpan.FromDays(10)); // "never" repeat

        /// <summary>
        /// Casts to MockWebSystemCalls, so any other IWebSystemCalls implementation throws
        /// InvalidCastException here. Each body posted to the exact composed URL is deserialized as
        /// T.
        /// </summary>
        private static IObservable<T> _GetObsWebSystemPosts<T>(IWebSystemCalls webSystemCalls, IApiConstants apiConstants, Func<IApiConstants, string> fnGetApi)
        {
            var apiUrl = _GetFullUrl(apiConstants, fnGetApi);
            return ((MockWebSystemCalls)webSystemCalls).GetObservablePost(apiUrl).Select(JSONHelpers.Deserialize<T>);
        }

        /// <summary>
        /// The api pattern is treated as a regex, so capture groups in it reach fnHandler through
        /// the Match. For example, pattern "patients/(\d+)" with base B becomes
        /// "^B/api/patients/(\d+)$". The anchors require a full match, so a URL with a query string
        /// matches only if the pattern allows for one.
        /// </summary>
        private static void _HandleWebSystemRequestsAndRespond<TReq, TResp>(IWebSystemCalls webSystemCalls, IApiConstants apiConstants, Func<IApiConstants, string> fnGetApiPattern, Func<Match, TReq, TResp> fnHandler, Func<Match, TReq, bool> fnIsConflict = null)
        {
            var apiPattern = fnGetApiPattern(apiConstants);
            var baseUrl = apiConstants.GetServerUrlFromRoute(apiPattern);
            var fullUrl = $"{baseUrl}/api/{apiPattern}";
            _HandleWebSystemRequestsAndRespond<TReq, TResp>(
                webSystemCalls,
                $"^{fullUrl}$",
                (url, mtch, req) => fnHandler(mtch, req),
                fnIsConflict);
        }

        /// <summary>
        /// Builds the same anchored URL as the responding variant, but the overload it calls
        /// registers a handler that always fails.
        /// </summary>
        private static void _HandleWebSystemRequestsAndReturnError<TReq, TResp>(IWebSystemCalls webSystemCalls, IApiConstants apiConstants, Func<IApiConstants, string> fnGetApiPattern, Func<Match, TReq, TResp> fnHandler, Func<Match, TReq, bool> fnIsConflict = null)
        {
            var apiPattern = fnGetApiPattern(apiConstants);
            var baseUrl = apiConstants.GetServerUrlFromRoute(apiPattern);
            var fullUrl = $"{baseUrl}/api/{apiPattern}";
            _HandleWebSystemRequestsAndReturnError<TReq, TResp>(
                webSystemCalls,
                $"^{fullUrl}$",
                (url, mtch, req) => fnHandler(mtch, req),
                fnIsConflict);
        }

        /// <summary>
        /// Uses the same base-plus-"/api/" composition as the handler registrations but adds no
        /// anchors. It returns a plain URL for exact post subscriptions rather than a regex.
        /// </summary>
        private static string _GetFullUrl(IApiConstants apiConstants, Func<IApiConstants, string> fnGetApiPattern)
        {
            var apiPattern = fnGetApiPattern(apiConstants);
            var baseUrl = apiConstants.GetServerUrlFromRoute(apiPattern);
            return $"{baseUrl}/api/{apiPattern}";
        }

        /// <summary>
        /// Wraps the synchronous handler result in an already-completed task to fit the mock's
        /// async handler signature. fnIsConflict is passed through unchanged.
        /// </summary>
        private static void _HandleWebSystemRequestsAndRespond<TReq, TResp>(IWebSystemCalls webSystemCalls, string rawUrl, Func<string, Match, TReq, TResp> fnHandler, Func<Match, TReq, bool> fnIsConflict = null) =>
            ((MockWebSystemCalls)webSystemCalls).RegisterRequestHandler<TReq, TResp>(
                new Regex(rawUrl),
                (url, match, req) => Task.FromResult(fnHandler(url, match, req)),
                fnIsConflict);

        /// <summary>
        /// Every request that matches this regex completes as a faulted task carrying a generic
        /// exception, which lets callers exercise their error paths.
        /// </summary>
        private static void _HandleWebSystemRequestsAndReturnError<TReq, TResp>(IWebSystemCalls webSystemCalls, string rawUrl, Func<string, Match, TReq, TResp> fnHandler, Func<Match, TReq, bool> fnIsConflict = null) =>
            ((MockWebSystemCalls)webSystemCalls).RegisterRequestHandler<TReq, TResp>(
                new Regex(rawUrl),
                (url, match, req) => Task.FromException<TResp>(new Exception("Error, something went wrong")),
                null);

        /// <summary>
        /// Appends an optional non-capturing group matching "?" and anything after it. For example,
        /// "tickets" becomes "tickets(?:\?.*)?", so the anchored regex accepts URLs with or without
        /// a query string.
        /// </summary>
        private static string _WithOptionalQueryString(string apiPattern) => $"{apiPattern}(?:\\?.*)?";

        /// <summary>
        /// new Uri requires an absolute URL and throws on a relative one. Only the Query component
        /// is parsed.
        /// </summary>
        private static ImmutableDictionary<string, string> _GetQueryParamsFromUrl(string url)
        {
            var uri = new Uri(url);
            return QueryBuilder.FromString(uri.Query).ToImmutableDictionary();
        }

        /// <summary>
        /// Wraps the patient's external id list in the DTO shape that the id-based lookups in this
        /// class take.
        /// </summary>
        private static PatientExternalIdentityDto _CreatePatientId(PatientIdentity patient) =>
            new PatientExternalIdentityDto { PatientExternalIds = patient.ToPatientExternalIdListDto() };

        /// <summary>
        /// Releases each tick subscription. The lazy initial threads are disposed only if they were
        /// already created, so disposing never triggers thread generation.
        /// </summary>
        public void Dispose()
        {
            _ticksMachineStatusChanged.Dispose();
            _ticksThreadChange.Dispose();
            _ticksTyping.Dispose();
            _ticksUserGroupChanged.Dispose();
            _ticksDemographicWorkRequest.Dispose();
            _ticksRecordViewWorkNotify.Dispose();
            _ticksWriteToRecordWorkNotify.Dispose();
            _ticksConversationChange.Dispose();
            _ticksFeatureUsageRemaining.Dispose();
            _lazyGenerateInitialThreads.IfCreatedDo(x => x.Dispose());
        }

        /// <summary>
        /// Always acknowledges, with no side effects.
        /// </summary>
        public bool OnConnectedInfo(ConnectedInfo connectedInfo) => true;

        /// <summary>
        /// Always acknowledges, with no side effects.
        /// </summary>
        public bool ConnectedStatus(ConnectedStatus connectedStatus) => true;

        /// <summary>
        /// The organisation id is stored before Evaluate runs, so generation and the calculation
        /// both see the requested organisation. Evaluate forces the lazy generation, and later
        /// calls reuse what it produced.
        /// </summary>
        public PatientThreadSummaryDetails GetInitialOrganisationDetails(int? organisationId)
        {
            _organisationId = organisationId;
            _lazyGenerateInitialThreads.Evaluate();
            return _CalculateOrganisationDetails();
        }

        /// <summary>
        /// Follows the same store-id-then-evaluate order as GetInitialOrganisationDetails, then
        /// builds the unread summary from the generated threads.
        /// </summary>
        public PatientThreadInitialUnreadItems GetInitialUnreadItems(int? organisationId)
        {
            _organisationId = organisationId;
            _lazyGenerateInitialThreads.Evaluate();
            return _CalculateSummary();
        }

        /// <summary>
        /// Upserts each incoming patient into the store under its mapped id. The method always
        /// returns true.
        /// </summary>
        public bool UpdatePatient(UpdatePatientsRequest request)
        {
            request
                .Patients.Value.ToImmutableArray(p => (patientId: _MapPatientId(p), patient: p))
                .ForEach(x => _storePatientTickets
                    .UpdatePatient(
                        x.patientId,
                        p =>
                        {
                            // A patient not yet in the store starts as a minimal record built from
                            // its external identity, so the update never works on null.
                            p = p ?? _CreateMinimalPatientRecord(x.patient.PatientExternalIdentity);

                            // Overwrites the demographics wholesale and stamps the refresh time
                            // with the current UTC time.
                            p.DemographicsLastRefreshed = DateTimeOffset.UtcNow;
                            p.DateOfBirth = x.patient.DateOfBirth;
                            p.Gender = x.patient.Gender;
                            p.Names = x.patient.Names;

                            return p;
                        }));

            return true;
        }

        /// <summary>
        /// The thread is looked up or added by external id, so a patient unknown to the store gets
        /// a thread rather than causing a failure. The full user and group lists are returned, not
        /// a filtered set.
        /// </summary>
        public PatientThreadPatientTickets GetTicketsForPatient(GetTicketsForPatientRequest request)
        {
            _organisationId = request.OrganisationId;
            _lazyGenerateInitialThreads.Evaluate();
            var thread = _GetOrAddTicketModelByExternalId(request.Patient);
            return new PatientThreadPatientTickets
            {
                Patient = thread.Patient,
                Tickets = thread.Tickets,
                Users = _allUsers,
                UserGroups = _allUserGroups,
            };
        }

        /// <summary>
        /// The ticket is resolved from the same get-or-add thread. The result is always reported as
        /// fully loaded, because the whole item list comes from memory.
        /// </summary>
        public PatientThreadTicket GetTicket(GetTicketRequest request)
        {
            _organisationId = request.OrganisationId;
            _lazyGenerateInitialThreads.Evaluate();
            var thread = _GetOrAddTicketModelByExternalId(request.Patient);

            var ticketDetails = thread.GetTicket(request.TicketIdentity);
            return new PatientThreadTicket
            {
                Patient = thread.Patient,
                TicketSummary = ticketDetails.TicketSummary,
                Items = ticketDetails.Items,
                IsFullyLoaded = true,
                Users = _allUsers,
                UserGroups = _allUserGroups,
            };
        }

        /// <summary>
        /// The new note's id becomes the ticket id, with type Note. The summary carries the
        /// requested assignee, and the update is pushed with the users and groups the note
        /// references.
        /// </summary>
        public TicketSummary CreateTicketFromNote(PatientTicketCreate create)
        {
            var patientTicketIdentity = _MapPatientId(create.PatientId);
            var storedPatient = _storePatientTickets.GetExistingThreadPatient(patientTicketIdentity);
            var note = _CreatePatientNote(storedPatient, _currentUser, create.Segments);
            var ticketIdentity = new TicketIdentity { Type = TicketIdentityType.Note, Id = note.Id };
            var ticketSummary = _CreateTicketSummary(ticketIdentity, create.Assignee);
            _OnNextThreadItem(patientTicketIdentity, ticketIdentity, note.ToUpdate(storedPatient, _MatchingUsers(note), _MatchingUserGroups(note), ticketSummary));
            return ticketSummary;
        }

        /// <summary>
        /// Adds a note to the ticket, or starts a new ticket with no assignee if no existing ticket
        /// is found. A done ticket can be reopened only in a narrow case, described below.
        /// </summary>
        public PatientThreadTicketCommandResult AddTicketNote(PatientTicketNoteCreate create)
        {
            var patientIdentity = _MapPatientId(create.PatientId);
            var storedPatient = _storePatientTickets.GetExistingThreadPatient(patientIdentity);
            var ticketIdentity = create.TicketIdentity;
            var note = _CreatePatientNote(storedPatient, _currentUser, create.Segments);
            var existingTicketDetails = _TryGetExistingTicketDetails(create.PatientId, ticketIdentity);
            if (existingTicketDetails?.TicketSummary.IsDone == true)
            {
                // A done ticket is reopened only if it is fully loaded and holds exactly one item
                // that is an SMS or a patient email. For example, a closed ticket with a single
                // SMS is reopened, while a closed ticket with two items is refused with Failed.
                if (!(existingTicketDetails.IsFullyLoaded == true && existingTicketDetails.Items.Value.Length == 1 &&
                      (existingTicketDetails.Items.Value[0].Type == PatientThreadContentType.Sms ||
                       existingTicketDetails.Items.Value[0].Type == PatientThreadContentType.PatientEmail)))
                {
                    Log.Error("Stub Model - attempt to add Note to closed ticket!!!");
                    return PatientThreadTicketCommandResult.Failed();
                }

                // Reopens the ticket by clearing IsDone on the summary that TryGetTicket returned.
                // That same summary object is then attached to the new item.
                existingTicketDetails.TicketSummary.IsDone = false;
            }

            // If no ticket was found, a fresh summary is created for the requested identity.
            var ticketSummary = existingTicketDetails?.TicketSummary ?? _CreateTicketSummary(ticketIdentity, null);
            var item = note.ToUpdate(storedPatient, _MatchingUsers(note), _MatchingUserGroups(note), ticketSummary);
            _OnNextThreadItem(patientIdentity, ticketIdentity, item);
            return PatientThreadTicketCommandResult.Success(item);
        }

        /// <summary>
        /// The lookup goes through get-or-add, so it may create a thread for an unknown patient. It
        /// returns null when the ticket is absent, which the caller handles with null-conditional
        /// access.
        /// </summary>
        private PatientThreadTicketDetails _TryGetExistingTicketDetails(PatientExternalIdentityDto patientId, TicketIdentity identity)
        {
            var thread = _GetOrAddTicketModelByExternalId(patientId);
            return thread.TryGetTicket(identity);
        }

        /// <summary>
        /// The new state keeps the user id and the archive fields, and sets HasRead with the
        /// current UTC time. The last lambda throws when the current user has no tag on the note.
        /// </summary>
        public PatientThreadTicketCommandResult MarkNoteRead(PatientNoteTags patientNoteTagSeen)
            => _ProcessNoteTagsRequest(patientNoteTagSeen.PatientThreadItemIds,
                existState => new NoteUserState
                {
                    UserId = existState.UserId,
                    HasRead = true,
                    ReadAt = DateTimeOffset.UtcNow,
                    IsArchived = existState.IsArchived,
                    ArchivedAt = existState.ArchivedAt,
                },
                _ => throw new Exception("Should not attempt to mark read note with no tag for current user!"));

        /// <summary>
        /// Each item id is changed on a copy through _PerformChangeOnItem. Null results are
        /// dropped, so the command succeeds if at least one item changed and returns Failed if none
        /// did.
        /// </summary>
        public PatientThreadTicketCommandResult MarkCommunicationWrittenToRecordCommand(WriteCommunicationToRecordUpdate writeCommunicationToRecordUpdate)
        {
            var changeResults = writeCommunicationToRecordUpdate
                .CommunicationItemServerIds.Value
                .Select(itemId => _PerformChangeOnItem(
                    itemId,
                    (copyThread, details, copyItem) =>
                    {
                        var medicalRecordWriteEvent = new PatientThreadWriteToRecordAttemptEvent
                        {
                            PatientValviRelId = details.Patient.ValviRelId,
                            UserId = _currentUser.ValviRelId,
                            WriteTime = DateTimeOffset.Now
                        };
                        // Only SMS and patient email items are handled here; any other item type
                        // throws ArgumentOutOfRangeException.
                        switch (copyItem.Type)
                        {
                            case PatientThreadContentType.Sms:
                            {
                                var sms = (PatientThreadSMS)copyItem;
                                // Marks the copied message with the write result; the attempt event built
                                // above is not stored for these types.
                                sms.Message.MedicalRecordWriteState = writeCommunicationToRecordUpdate.WriteToRecordSuccess == true ? PatientThreadContentMessage.MedicalRecordWriteStatus.Success : PatientThreadContentMessage.MedicalRecordWriteStatus.Failed;
                                // The referenced users and groups come from the ticket summary,
                                // not from matching the message content as the note paths do.
                                var (users, userGroups) = _GetReferenceUsersAndUserGroups(details.TicketSummary);
                                return sms.ToUpdate(copyThread.Patient, users, userGroups, details.TicketSummary);
                            }
                            case PatientThreadContentType.PatientEmail:
                            {
                                var email = (PatientThreadEmail)copyItem;
                                // As with SMS, only WriteToRecordSuccess == true records Success;
                                // null and false both record Failed.
                                email.Message.MedicalRecordWriteState = writeCommunicationToRecordUpdate.WriteToRecordSuccess == true ? PatientThreadContentMessage.MedicalRecordWriteStatus.Success : PatientThreadContentMessage.MedicalRecordWriteStatus.Failed;
                                var (users, userGroups) = _GetReferenceUsersAndUserGroups(details.TicketSummary);
                                return email.ToUpdate(copyThread.Patient, users, userGroups, details.TicketSummary);
                            }
                            default: throw new ArgumentOutOfRangeException();
                        }
                    }))
                .FilterNotNullImmutableArray();
            return changeResults.Any()
                       ? PatientThreadTicketCommandResult.Success(changeResults)
                       : PatientThreadTicketCommandResult.Failed();
        }

        /// <summary>
        /// Appends a write attempt to the history of a single note-like item.
        /// WriteToRecordSuccess.Value requires the flag to be set; a null value throws
        /// InvalidOperationException before the change is built.
        /// </summary>
        public PatientThreadTicketCommandResult MarkNoteWrittenToRecordCommand(WriteToRecordUpdate writeToRecordUpdate)
        {
            var changeResult = _PerformChangeOnItem(
                writeToRecordUpdate.PatientThreadItemId,
                (copyThread, details, copyItem) =>
                {
                    var medicalRecordWriteEvent = new PatientThreadWriteToRecordAttemptEvent
                    {
                        PatientValviRelId = details.Patient.ValviRelId,
                        UserId = _currentUser.ValviRelId,
                        WriteTime = DateTimeOffset.Now,
                        WriteSuccess = writeToRecordUpdate.WriteToRecordSuccess.Value
                    };
                    switch (copyItem.Type)
                    {
                        case PatientThreadContentType.FloreyResponseNote:
                        {
                            var floreyNote = (PatientThreadFloreyResponseNote)copyItem;
                            // The history accumulates: a missing state starts from an empty array,
                            // and a new state object replaces the old one with the event appended.
                            // For example, two earlier attempts become three.
                            var attemptEvents = floreyNote.Message.WriteToRecordState?.WriteToRecordAttemptEvents ?? ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty;
                            floreyNote.Message.WriteToRecordState = new PatientThreadWriteToRecordState { WriteToRecordAttemptEvents = attemptEvents.Add(medicalRecordWriteEvent) };
                            return floreyNote.ToUpdate(copyThread.Patient, _MatchingUsers(floreyNote), _MatchingUserGroups(floreyNote), details.TicketSummary);
                        }
                        case PatientThreadContentType.PatientThreadTriageRequestNote:
                        {
                            var triageRequestNote = (PatientThreadTriageRequestNote)copyItem;
                            // Uses the same append-to-history step as the Florey response case,
                            // applied to triage request notes.
                            var attemptEvents = triageRequestNote.Message.WriteToRecordState?.WriteToRecordAttemptEvents ?? ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty;
                            triageRequestNote.Message.WriteToRecordState = new PatientThreadWriteToRecordState { WriteToRecordAttemptEvents = attemptEvents.Add(medicalRecordWriteEvent) };
                            return triageRequestNote.ToUpdate(copyThread.Patient, _MatchingUsers(triageRequestNote), _MatchingUserGroups(triageRequestNote), details.TicketSummary);
                        }
                        case PatientThreadContentType.PatientThreadPatientAppointmentRequestNote:
                        {
                            var appointmentRequestNote = (PatientThreadPatientAppointmentRequestNote)copyItem;
                            // Uses the same append-to-history step, applied to appointment request
                            // notes.
                            var attemptEvents = appointmentRequestNote.Message.WriteToRecordState?.WriteToRecordAttemptEvents ?? ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty;
                            appointmentRequestNote.Message.WriteToRecordState = new PatientThreadWriteToRecordState { WriteToRecordAttemptEvents = attemptEvents.Add(medicalRecordWriteEvent) };
                            return appointmentRequestNote.ToUpdate(copyThread.Patient, _MatchingUsers(appointmentRequestNote), _MatchingUserGroups(appointmentRequestNote), details.TicketSummary);
                        }
                        // Any item type not listed above throws ArgumentOutOfRangeException.
                        default: throw new ArgumentOutOfRangeException();
                    }
                });

            // A null change result is reported as Failed; otherwise the single updated item is
            // returned as Success.
            return changeResult == null
                       ? PatientThreadTicketCommandResult.Failed()
                       : PatientThreadTicketCommandResult.Success(changeResult);
        }
    }
}
