/*
 * Builds mock patient-thread content for the stub model. The request-note builders return triage
 * and appointment notes with fixed questionnaire answers and a randomly chosen request type. Each
 * one gives the assigned group one group state and each supplied user an unread, unarchived state.
 * The video and NHS App generators return nothing. Each hands an outgoing message to
 * _OnNextThreadItem and, for SMS and email, then hands over a video-consult link note that points
 * at that message's id, so the link note follows its message in the thread. All of them read the
 * shared _organisationId, _currentUser, _allUsers and _GenId members.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using valviRel.Shared.Patient;
using Valvirel.Ticket.PublicDto;
using PatientThreadUser = valviRel.Shared.DTO.PatientThreadUser;
using PatientThreadUserGroup = valviRel.Shared.DTO.PatientThreadUserGroup;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        #region POST API Methods
        /// <summary>
        /// Mocks a triage request note (to threads)
        /// </summary>
        /// <param name="isSuggested">If the patient was matched as a suggestion rather than an exact match</param>
        private PatientThreadTriageRequestNote _CreatePatientTriageRequestNote(PatientThreadPatientDetails? patient, PatientThreadUserGroup toAssignGroup, ImmutableArray<PatientThreadUser>? users, bool isSuggested, DateTimeOffset? createdAt = default
        )
        {
            // A fresh Random is made on each call, and Next(2) returns 0 or 1, so the note is
            // Medical or Admin with equal odds.
            var random = new Random();
            var messageTypeMedical = random.Next(2) == 0;
            // Match state depends on two inputs. A null patient gives NoMatch. A patient with
            // isSuggested true gives Suggested and leaves PatientValviRelId null. Otherwise the
            // state is Verified and the patient's id is kept. SuggestedMatch is filled whenever a
            // patient is given, including Verified, and it always carries the same fixed postcode.
            // users must not be null, because users.Value throws InvalidOperationException on a
            // null nullable; three users, for example, give one group state listing three ids and
            // three user states.
            return new PatientThreadTriageRequestNote
            {
                Id = Guid.NewGuid().ToString(),
                OrganisationId = _organisationId,
                PatientValviRelId = isSuggested ? null : patient?.ValviRelId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                Message = new PatientThreadTriageRequest
                {
                    InitialRequestMatchState = patient == null ? PatientThreadTriageRequest.MatchState.NoMatch : isSuggested ? PatientThreadTriageRequest.MatchState.Suggested : PatientThreadTriageRequest.MatchState.Verified,
                    SuggestedMatch = patient switch
                    {
                        null => null,
                        _ => new PatientThreadSuggestedPatientDetails
                        {
                            PatientExternalIdentity = patient.PatientExternalIdentity,
                            DateOfBirth = patient.DateOfBirth,
                            Gender = patient.Gender,
                            Names = patient.Names,
                            PostCode = "N1 12W",
                        },
                    },
                    PatientRequestType = messageTypeMedical ? "Medical" : "Admin",
                    Responses = ImmutableArray.ToImmutableArray(
                        new[]
                        {
                            _CreatePatientResponse("Name", "Warrem, Alice"),
                            _CreatePatientResponse("Medical problem", "I've been feeling really bad..."),
                            _CreatePatientResponse("Duration of symptoms, and whether improving", "three weeks, feeling worse"),
                            _CreatePatientResponse("Patient concerns", "I'm worried why I'm not getting better and if it's something like my breast cancer come back"),
                            _CreatePatientResponse("Patient expectations", "I want to see a doctor and have a corona test and a scan"),
                            _CreatePatientResponse("Would like a response", "Urgently. Cannot be contacted: tuesday morning"),
                            _CreatePatientResponse("Would like to be contacted by", "Telephone call"),
                            _CreatePatientResponse("Would like to hear from", "anyone"),
                        }
                    ),
                    UserGroupStates = ImmutableArray.Create(
                        new NoteUserGroupState
                        {
                            ArchivedAt = null,
                            IsArchived = false,
                            UserGroupId = toAssignGroup.Id,
                            UserIdsInGroupAtNoteCreate = users.Value.ToImmutableArray(x => x.ValviRelId)
                        }
                    ),
                    UserStates = users.Value.ToImmutableArray(
                        x => new NoteUserState
                        {
                            ArchivedAt = null,
                            HasRead = false,
                            IsArchived = false,
                            ReadAt = null,
                            UserId = x.ValviRelId
                        }
                    ),
                    WriteToRecordState = new PatientThreadWriteToRecordState
                    {
                        WriteToRecordAttemptEvents = ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty
                    }
                },
            };
        }

        /// <summary>
        /// Builds an appointment request note with the same assignment rules as the triage note:
        /// one group state for toAssignGroup holding every supplied user id, plus one unread,
        /// unarchived state per user. users must be non-null for the same reason as in the triage
        /// builder. Unlike the triage note, it sets no patient id.
        /// </summary>
        private PatientThreadPatientAppointmentRequestNote _CreatePatientThreadPatientAppointmentRequestNote(PatientThreadUserGroup toAssignGroup, ImmutableArray<PatientThreadUser>? users, DateTimeOffset? createdAt = default)
        {
            // Next(0, 3) returns 0, 1 or 2, and indexing the array {0, 1, 2} gives back the same
            // value, so each of the three request types has an equal chance.
            var random = new Random();
            var randomIndex = random.Next(0, 3);
            var typeIndex = ImmutableArray.Create(0, 1, 2)[randomIndex];
            // The discard arm maps 2, and any other value, to GeneralEnquiry.
            var type = typeIndex switch
            {
                0 => PatientThreadPatientAppointmentRequest.PatientAppointmentRequestType.Reschedule,
                1 => PatientThreadPatientAppointmentRequest.PatientAppointmentRequestType.Cancel,
                _ => PatientThreadPatientAppointmentRequest.PatientAppointmentRequestType.GeneralEnquiry,
            };

            // The first four answers are put in display section 1 and the last one in section 2,
            // which groups the booking details apart from the free-text reason.
            return new PatientThreadPatientAppointmentRequestNote
            {
                Id = Guid.NewGuid().ToString(),
                OrganisationId = _organisationId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                Message = new PatientThreadPatientAppointmentRequest
                {
                    PatientRequestType = type,
                    Responses = ImmutableArray.ToImmutableArray(
                        new[]
                        {
                            _CreatePatientResponse("Service", "Dermatology", 1),
                            _CreatePatientResponse("Clinician", "Dr. Pepper", 1),
                            _CreatePatientResponse("Date", "Now", 1),
                            _CreatePatientResponse("Type", "Phone call", 1),
                            _CreatePatientResponse("What is up?", "My arm fell off", 2),
                        }
                    ),
                    UserGroupStates = ImmutableArray.Create(
                        new NoteUserGroupState
                        {
                            ArchivedAt = null,
                            IsArchived = false,
                            UserGroupId = toAssignGroup.Id,
                            UserIdsInGroupAtNoteCreate = users.Value.ToImmutableArray(x => x.ValviRelId)
                        }
                    ),
                    UserStates = users.Value.ToImmutableArray(
                        x => new NoteUserState
                        {
                            ArchivedAt = null,
                            HasRead = false,
                            IsArchived = false,
                            ReadAt = null,
                            UserId = x.ValviRelId
                        }
                    ),
                    WriteToRecordState = new PatientThreadWriteToRecordState
                    {
                        WriteToRecordAttemptEvents = ImmutableArray<PatientThreadWriteToRecordAttemptEvent>.Empty,
                    }
                },
            };
        }

        /// <summary>
        /// Wraps one question and answer pair. The answer text is used twice: as the displayed
        /// answer and as the single write-to-record item, which is typed as a Comment with no code
        /// or numeric value. displaySection stays null unless the caller passes one, as the triage
        /// note does.
        /// </summary>
        private static PatientThreadFloreyResponses.FloreyResponse _CreatePatientResponse(
            string question,
            string answer,
            int? displaySection = null
        )
        {
            return new PatientThreadFloreyResponses.FloreyResponse
            {
                DisplaySection = displaySection,
                Question = question,
                Answer = new PatientThreadFloreyResponses.FloreyAnswer
                {
                    DisplayAnswer = answer,
                    FloreyPatientAttachments = null,
                    FloreyWriteToRecordItems = ImmutableArray.Create(
                        new PatientThreadFloreyResponses.FloreyWriteToRecordData()
                        {
                            Text = answer,
                            Code = null,
                            NumericDoubleItem = null,
                            WriteToRecordType = PatientThreadFloreyResponses.FloreyResponseCodeWriteToRecordType.Comment
                        }
                    )
                }
            };
        }

        #region generate Videos
        /// <summary>
        /// The SMS is sent to the thread first and the link note second, so the link note always
        /// follows the message it refers to, and both share one patientIdentity.
        /// </summary>
        private void _GenerateInitialVideoNote(
            PatientThreadTicketModel model,
            DateTimeOffset createdAt
        )
        {
            var patientIdentity = _MapPatientId(model);
            var currentSender = _currentUser;

            var sms = _GenerateSms(
                model.Patient,
                currentSender,
                "Some message for video consultation",
                "Delivered",
                createdAt
            );
            // The ticket is keyed by the SMS id. The link note builds an equal identity from that
            // id when no summary is passed on, as happens here.
            var ticketIdentity = new TicketIdentity()
            {
                Type = TicketIdentityType.Sms,
                Id = sms.Id,
            };
            var ticketSummary = _CreateTicketSummary(ticketIdentity);

            // The SMS update lists only the current sender as a referenced user and no groups, and
            // it carries the summary built just above.
            _OnNextThreadItem(
                patientIdentity,
                ticketIdentity,
                sms.ToUpdate(
                    model.Patient,
                    ImmutableArray.Create(currentSender),
                    ImmutableArray<PatientThreadUserGroup>.Empty,
                    ticketSummary
                ),
                true
            );
            // No ticketSummary is passed on, so the link-note method builds its own summary from
            // the SMS id.
            _GenerateVideoSmsNoteLinkAndUpdateThread(
                model,
                smsId: sms.Id,
                patientIdentity: patientIdentity,
                createdAt
            );
        }

        /// <summary>
        /// Creates a video-consult link note that points at an existing SMS by id and pushes it to
        /// the thread. The note starts with no user or group states. Its referenced users and
        /// groups come from _GetReferenceUsersAndUserGroups, applied to the ticket summary, rather
        /// than from the note itself.
        /// </summary>
        private void _GenerateVideoSmsNoteLinkAndUpdateThread(
            PatientThreadTicketModel model,
            string smsId,
            PatientIdentity patientIdentity,
            DateTimeOffset? createdAt = null,
            TicketSummary? ticketSummary = null
        )
        {
            var smsLinkNote = new PatientThreadSmsLinkNote
            {
                Id = _GenId,
                OrganisationId = _organisationId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                PatientValviRelId = model.Patient.ValviRelId,
                Message = new PatientThreadContentSmsLinkNote
                {
                    LinkedSmsId = smsId,
                    LinkType = PatientThreadContentLinkNote.NoteLinkType.VideoConsult,
                    UserStates = ImmutableArray<NoteUserState>.Empty,
                    UserGroupStates = ImmutableArray<NoteUserGroupState>.Empty,
                    ClinicianUrl = new Uri("https://clinician.example/"),
                },
            };
            
            // A caller-supplied summary's identity wins. Without one, an SMS-typed identity is
            // built from smsId.
            var ticketIdentity = ticketSummary?.Identity ?? new TicketIdentity()
            {
                Type = TicketIdentityType.Sms,
                Id = smsId
            };

            // A new summary is built only when none was passed in. The update is then keyed by
            // summary.Identity, which is the same value as ticketIdentity in both cases.
            var summary = ticketSummary ?? _CreateTicketSummary(ticketIdentity, null, true, null, null);
            // Returns a pair: Item1 holds the users and Item2 the user groups attached to the
            // update.
            var users = _GetReferenceUsersAndUserGroups(summary);
            _OnNextThreadItem(
                patientIdentity,
                summary.Identity,
                smsLinkNote.ToUpdate(model.Patient, users.Item1, users.Item2, summary),
                true
            );
        }

        /// <summary>
        /// Follows the same two-step order as the SMS video flow. The email is pushed first as a
        /// PatientEmail ticket keyed by its id, then a link note pointing at that email id.
        /// createdAt may be null here and is passed through unchanged to both steps.
        /// </summary>
        private void _GenerateInitialEmailVideoNote(
            PatientThreadTicketModel model,
            DateTimeOffset? createdAt
        )
        {
            var patientIdentity = _MapPatientId(model);
            var currentSender = _currentUser;

            var email = _CreatePatientEmail(
                model.Patient,
                currentSender,
                "Some message for email video consultation",
                "test-email@gmail.com",
                "Sent",
                createdAt
            );
            var ticketIdentity = new TicketIdentity
            {
                Type = TicketIdentityType.PatientEmail,
                Id = email.Id
            };
            var ticketSummary = _CreateTicketSummary(ticketIdentity);

            _OnNextThreadItem(
                patientIdentity,
                ticketIdentity,
                email.ToUpdate(
                    model.Patient,
                    ImmutableArray.Create(currentSender),
                    ImmutableArray<PatientThreadUserGroup>.Empty,
                    ticketSummary
                ),
                true
            );
            _GenerateVideoEmailNoteLinkAndUpdateThread(
                model,
                emailId: email.Id,
                patientIdentity: patientIdentity,
                createdAt
            );
        }

        /// <summary>
        /// Pushes a single NHS App message ticket with the current sender as its only referenced
        /// user. No link note is created.
        /// </summary>
        private void _GenerateInitialNhsAppMessage(
            PatientThreadTicketModel model,
            DateTimeOffset? createdAt)
        {
            var currentSender = _currentUser;

            var patientIdentity = _MapPatientId(model);
            // patientIdentity?.DisplayName() inserts nothing into the text when the mapped
            // identity is null. The sender's name is added as the last line.
            var contentToSend =
                $"Generated NhsAppMessage for {patientIdentity?.DisplayName()}.\nGo get your meds son.\n{currentSender.Name}.";

            var nhsAppMessage = _CreateNhsAppMessage(
                model.Patient,
                currentSender,
                contentToSend,
                "Sent",
                createdAt
            );

            var ticketIdentity = new TicketIdentity()
            {
                Type = TicketIdentityType.NhsAppMessage,
                Id = nhsAppMessage.Id,
            };

            var ticketSummary = _CreateTicketSummary(ticketIdentity);

            _OnNextThreadItem(
                patientIdentity,
                ticketIdentity,
                nhsAppMessage.ToUpdate(
                    model.Patient,
                    ImmutableArray.Create(currentSender),
                    ImmutableArray<PatientThreadUserGroup>.Empty,
                    ticketSummary
                ),
                true
            );
        }

        /// <summary>
        /// Mirrors the SMS link-note method for email. The identity comes from the caller's summary
        /// when one is given, and otherwise from a PatientEmail identity built from emailId. The
        /// update is keyed by that ticketIdentity.
        /// </summary>
        private void _GenerateVideoEmailNoteLinkAndUpdateThread(
            PatientThreadTicketModel model,
            string emailId,
            PatientIdentity patientIdentity,
            DateTimeOffset? createdAt = null,
            TicketSummary? ticketSummary = null
        )
        {
            var emailLinkNote = new PatientThreadEmailLinkNote()
            {
                Id = _GenId,
                OrganisationId = _organisationId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                PatientValviRelId = model.Patient.ValviRelId,
                Message = new PatientThreadContentEmailLinkNote
                {
                    LinkedEmailId = emailId,
                    LinkType = PatientThreadContentLinkNote.NoteLinkType.VideoConsult,
                    UserStates = ImmutableArray<NoteUserState>.Empty,
                    UserGroupStates = ImmutableArray<NoteUserGroupState>.Empty,
                    ClinicianUrl = new Uri("https://clinician.example/"),
                }
            };

            var ticketIdentity = ticketSummary?.Identity ??
                new TicketIdentity
                {
                    Type = TicketIdentityType.PatientEmail,
                    Id = emailId,
                };

            // The positional arguments match those used in the SMS link-note method, so both link
            // kinds get summaries built the same way.
            var summary = ticketSummary ?? _CreateTicketSummary(ticketIdentity, null, true, null, null);

            var users = _GetReferenceUsersAndUserGroups(summary);
            _OnNextThreadItem(
                patientIdentity,
                ticketIdentity,
                emailLinkNote.ToUpdate(model.Patient, users.Item1, users.Item2, summary),
                true
            );
        }

        #endregion generate Videos

        /// <summary>
        /// Convenience overload that seeds a fresh Random on each call.
        /// </summary>
        private PatientThreadUser _RandomUser(bool filterCurrent = false)
        {
            return _RandomUser(new Random(), filterCurrent);
        }

        // filterCurrent leaves the signed-in user out of the pick.
        private PatientThreadUser _RandomUser(Random rand, bool filterCurrent)
        {
            // ImmutableArray.Remove drops the first element equal to _currentUser and returns a
            // new array, so _allUsers itself is not changed. If the current user is absent, the
            // same contents are used.
            var users = filterCurrent ? _allUsers.Remove(_currentUser) : _allUsers;
            // Next(Length) picks an index from 0 to Length - 1. With a single user left, that user
            // is always picked. An empty list makes the index lookup throw.
            return users[rand.Next(users.Length)];
        }

        /// <summary>
        /// Gathers the ids each note reports as referenced into a set, so an id shared by several
        /// notes appears once, then passes that set to the set-based overload.
        /// </summary>
        private ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadNote[] notes)
        {
            return _MatchingUsers(notes.SelectMany(x => x.GetReferencedUserIds()).ToImmutableHashSet());
        }

        private ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadSmsLinkNote[] notes)
        {
            // Takes ids only from the notes' user states, not group states. UserStates must be
            // non-null on every note, because .Value throws otherwise; an empty UserStates simply
            // adds no ids.
            var sel = notes.SelectMany(x => x.Message.UserStates.Value).Select(x => x.UserId).ToImmutableHashSet();

            return _MatchingUsers(sel);
        }

        /// <summary>
        /// Works the same way as the general note overload, but for Florey response notes,
        /// deduplicating the referenced ids before the lookup.
        /// </summary>
        private ImmutableArray<PatientThreadUser> _MatchingUsers(params PatientThreadFloreyResponseNote[] notes)
        {
            return _MatchingUsers(notes.SelectMany(x => x.GetReferencedUserIds()).ToImmutableHashSet());
        }
        #endregion POST Methods
    }
}
