/*
 * Builds generated sample patient threads in an in-memory store, covering notes, SMS, video notes,
 * NHS App messages and external e-mail conversations. _GenerateInitialThreads loads every patient
 * from the provider, registers them through UpdatePatient, then gets or creates each patient's
 * ticket model and, depending on the two enable flags, emits items through the _OnNext and
 * _GenerateInitial helpers. Afterwards it makes sure a thread keyed by a null patient exists and
 * adds three incoming e-mails with no matched patient to it. The item factories share
 * _organisationId, _allUsers and the user group map, give each item a fresh GUID and default its
 * time to now.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.MediaConnect;
using valviRel.Shared.Patient;
using valviRel.Shared.ValueObjects;
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Desktop.Shared.PatientThread;
using valviRel.Domain;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.DTO.ExternalEmail.ExternalEmailMessages;
using valviRel.Shared.DTO.Ticketing;
using Valvirel.Ticket.PublicDto.ExternalEmail;
using Assignee = valviRel.Shared.DTO.ExternalEmail.Assignee;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Builds one incoming external e-mail with no patient, adds it as a new conversation on
        /// the null-patient thread and publishes the conversation update. The conversation id is
        /// random in 0–999 and the sender index in 0–2, so two calls may repeat a conversation id
        /// or sender, but each call gets its own GUID case reference.
        /// </summary>
        private void _GenerateSolveLinMessagesWithUnmatchedPatient(Random rand)
        {
            var caseRef = _GenId;
            var conversationId = rand.Next(1000).ToString();
            var index = rand.Next(3).ToString();
            var subject = $"an unmatched patient and conversation Id {conversationId}";
            var now = DateTimeOffset.UtcNow;
            var sender = new ExternalEmailContact
            {
                DisplayName = $"Hospital Doctor {index}",
                Email = $"hospital.doctor.{index}@nhs.net",
                OrganisationName = $"valviRel Hospital",
                Notes = "Some notes here"
            };

            // Every member of the to-assign group gets an unread state, so the message starts
            // unread for the whole group.
            var incomingMessage = new ExternalEmailMessageItem
            {
                Type = ExternalEmailMessageType.Incoming,
                Incoming = new ExternalEmailIncomingMessage
                {
                    EmailConversationId = conversationId,
                    Attachments = ImmutableArray<ExternalEmailAttachment>.Empty,
                    MessageBody = new MessageBody { MainMessage = "Hi,\n\nThis is a query regarding an unmatched patient.\nPlease would you check who this should match to.\n\nThanks\n\nHospital Doctor" },
                    WriteToRecordState = new ExternalEmailWriteToRecordState { HasWrittenToRecord = false },
                    Id = _GenId,
                    Sender = sender,
                    UserStates = _solveLinUserGroupMap[_solveLinToAssignGroupName].Members.ToImmutableArray(x => new ExternalEmailUserState
                    {
                        HasRead = false,
                        ReadAt = null,
                        UserId = x.ValviRelId
                    }),
                    Recipient = null,
                    ReceivedTime = now.AddMinutes(-5),
                    OtherRecipients = ImmutableArray<ExternalEmailContact>.Empty
                }
            };

            // Makes sure the thread keyed by a null patient exists before the update below writes
            // a conversation into it.
            _GetOrAddTicketModelByExternalId(null);

            var ticketModel = _storePatientTickets.UpdateThreadForPatient(null, _AddEmailItemsToTicketModel(caseRef, subject, conversationId, _CreateToAssignUserGroupAssignee(), Array.Empty<ConversationEvent>(), incomingMessage));

            // Single finds the conversation just added by its case reference; it throws if none or
            // more than one match, so this relies on caseRef being a fresh GUID.
            _OnNextConversationUpdate(incomingMessage, ticketModel.EmailConversations.Conversations.Value.Single(x => x.CaseReference == caseRef));
        }

        /// <summary>
        /// The conversation is assigned to the to-assign group itself, with no user.
        /// </summary>
        private Assignee _CreateToAssignUserGroupAssignee()
        {
            return new Assignee
            {
                AssigneeType = valviRel.Shared.DTO.ExternalEmail.AssigneeType.UserGroup,
                AssignedUser = null,
                AssignedUserGroup = _solveLinUserGroupMap[_solveLinToAssignGroupName].Group
            };
        }
        /// <summary>
        /// A new GUID string on every read, so caseRef and the message Id in the e-mail generator
        /// are different values.
        /// </summary>
        private static string _GenId => Guid.NewGuid().ToString();

        /// <summary>
        /// A null external identity gives null details, which is how the unmatched thread ends up
        /// with no patient.
        /// </summary>
        private PatientThreadPatientDetails _CreateMinimalPatientRecord(PatientExternalIdentityDto externalId)
        {
            if (externalId == null)
            {
                return null;
            }
            return new PatientThreadPatientDetails
            {
                ValviRelId = _GenId,
                PatientExternalIdentity = externalId
            };
        }

        /// <summary>
        /// Asks each stored model for the ticket and takes the first that has it; the result is
        /// null when no model holds the ticket or its current state has no patient.
        /// </summary>
        private PatientExternalIdentityDto _TryGetTicketPatient(TicketIdentity identity)
        {
            return _storePatientTickets.GetAllModels()
                .Select(x => x.TryGetTicketState(identity))
                .FirstOrDefault(x => x != null)
                ?.Current
                .Patient
                ?.PatientExternalIdentity;
        }

        /// <summary>
        /// GetOrAdd on the mapped patient id; the factory only runs to build a model and receives
        /// any existing patient record, which may be null. A null external id seeds a triage note
        /// ticket, any other id an SMS ticket, and with _enableGenerateThreadItems off the ticket
        /// list is empty. The e-mail conversation collection always starts empty.
        /// </summary>
        private PatientThreadTicketModel _GetOrAddTicketModelByExternalId(PatientExternalIdentityDto externalId)
        {
            return _storePatientTickets.GetOrAdd(_MapPatientId(externalId), existingPatient =>
            {
                // An existing record wins; otherwise a minimal one with a fresh id is made, which
                // is null for a null external id.
                var patient = existingPatient ?? _CreateMinimalPatientRecord(externalId);
                // The sender is only used by the SMS branch.
                var sender = _RandomUser(false);
                ImmutableArray<TicketState> ticketState;
                if (externalId == null)
                {
                    var triageNote = _GenerateTriageNote(null);
                    // The triage note supplies both the ticket summary and the ticket's single
                    // item.
                    ticketState = _enableGenerateThreadItems
                        ? new[]
                        {
                            TicketState.Create(new PatientThreadTicketDetails
                            {
                                Patient = patient,
                                TicketSummary = triageNote.ticketUpdate.TicketSummary,
                                Items = ImmutableArray.Create(triageNote.ticketUpdate.PatientThreadTriageRequestNote.ToTransport()),
                                IsFullyLoaded = true
                            })
                        }.ToImmutableArray()
                        : ImmutableArray<TicketState>.Empty;
                }
                else
                {
                    var sms = _GenerateSms(patient, sender, "This is the initial message\nHorrah!");
                    // The SMS id becomes the ticket identity, and the ticket summary is stamped
                    // with the SMS creation time.
                    ticketState = _enableGenerateThreadItems
                        ? new[]
                        {
                            TicketState.Create(new PatientThreadTicketDetails
                            {
                                Patient = patient,
                                TicketSummary = _CreateTicketSummary(new TicketIdentity { Type = TicketIdentityType.Sms, Id = sms.Id }, null, false, null, sms.CreatedAt),
                                Items = ImmutableArray.Create(sms.ToTransport()),
                                IsFullyLoaded = true
                            })
                        }.ToImmutableArray()
                        : ImmutableArray<TicketState>.Empty;
                }

                return new PatientThreadTicketModel(
                    patient,
                    ticketState,
                    ExternalEmailConversationCollection.Empty);
            });
        }

        /// <summary>
        /// Blocks on the patient search's Result, so the whole seeding runs synchronously.
        /// </summary>
        private void _GenerateInitialThreads(IPatientProvider patientProvider)
        {
            var rand = new Random();

            var allPatients = patientProvider.SearchPatients(new SearchParamsQuery("all")).Result.ToImmutableArray(p =>
                PatientThreadHelpers.BuildUpdatedPatientThreadPatient(p.PatientIdentity.ToPatientExternalIdentityDto(), p));

            // Patients are registered before any thread is generated for them.
            UpdatePatient(new UpdatePatientsRequest
            {
                OrganisationId = _organisationId,
                Patients = allPatients
            });

            allPatients.ForEach(p =>
            {
                // Generate threads for each patient
                var thread = _GetOrAddTicketModelByExternalId(p.PatientExternalIdentity);
                // Uses the patient stored in the model, which may be an existing record rather
                // than the freshly built p.
                var patient = thread.Patient;

                if (_enableGenerateThreadItems)
                {
                    // Five notes per patient; indexes 0, 2 and 4 are assigned to the tagged user,
                    // so three notes are assigned and two are not.
                    Enumerable
                        .Range(0, 5)
                        .ForEach(nx =>
                        {
                            var fromUser = _RandomUser(rand, true);
                            var tagged = _RandomUser(rand, false);
                            var item = _CreatePatientNote(patient, fromUser, tagged);
                            var patientIdentity = _MapPatientId(thread);
                            var identity = new TicketIdentity { Type = TicketIdentityType.Note, Id = item.Id };
                            var assign = nx % 2 == 0 ? _CreateUserAssignee(tagged) : null;
                            var ticketSummary = _CreateTicketSummary(identity, assign);
                            _OnNextThreadItem(patientIdentity, identity, item.ToUpdate(patient, _MatchingUsers(item), _MatchingUserGroups(item), ticketSummary));
                        });

                    // Two of each video note kind, 36 hours and 2 hours ago; the two NHS App
                    // messages share the 2 hour time.
                    _GenerateInitialVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-36));
                    _GenerateInitialVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-2));
                    _GenerateInitialEmailVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-36));
                    _GenerateInitialEmailVideoNote(thread, DateTimeOffset.UtcNow.AddHours(-2));
                    _GenerateInitialNhsAppMessage(thread, DateTimeOffset.UtcNow.AddHours(-2));
                    _GenerateInitialNhsAppMessage(thread, DateTimeOffset.UtcNow.AddHours(-2));
                }

                if (_enableGenerateEmailItems)
                {
                    // E-mail conversations are generated from the search result p, not from the
                    // stored thread.
                    _GenerateInitialEmailCollection(p, rand);
                }
            });

            // Ensures the null-patient thread exists even when the provider returned no patients.
            _GetOrAddTicketModelByExternalId(null);

            // Three calls give three separate unmatched conversations.
            _GenerateSolveLinMessagesWithUnmatchedPatient(rand);
            _GenerateSolveLinMessagesWithUnmatchedPatient(rand);
            _GenerateSolveLinMessagesWithUnmatchedPatient(rand);
        }

        /// <summary>
        /// Ticket assignees point at a user by id, while the int overload below builds an e-mail
        /// assignee.
        /// </summary>
        private static PatientThreadAssignee _CreateUserAssignee(PatientThreadUser tagged)
        {
            return PatientThreadAssignee.ForUser(tagged.ValviRelId);
        }

        // E-mail conversations name their assignee by the user's place in the user list.
        private Assignee _CreateUserAssignee(int userIndex)
        {
            // userIndex must be a valid position in _allUsers.
            return new Assignee
            {
                AssigneeType = valviRel.Shared.DTO.ExternalEmail.AssigneeType.User,
                AssignedUser = _allUsers[userIndex],
                AssignedUserGroup = null
            };
        }

        private static PatientThreadAssignee _CreateUserGroupAssignee(PatientThreadUserGroup tagged)
        {
            return PatientThreadAssignee.ForUserGroup(tagged.Id);
        }

        /// <summary>
        /// The number is "07" plus nine random digits 0–9, eleven digits in all; digits
        /// 1,2,3,4,5,6,7,8,9 give "07123456789". A new Random is made on every call.
        /// </summary>
        private PatientThreadSMS _GenerateSms(PatientThreadPatientDetails patient, PatientThreadUser sender, string body, string status = "Delivered", DateTimeOffset? createdAt = null)
        {
            var random = new Random();
            var mobile = Enumerable
                .Range(0, 9)
                .Select(x => random.Next(0, 10))
                .Select(x => x.ToString())
                .ToJoinedString();
            return _CreateSms(patient, sender, body, "07" + mobile, status, createdAt);
        }

        /// <summary>
        /// The sanitised number is awaited by blocking on Result. DeliveryStatusUpdatedAt is null
        /// only for "Queued", so the default "Delivered" is stamped with now.
        /// </summary>
        private PatientThreadSMS _CreateSms(PatientThreadPatientDetails patient, PatientThreadUser sender, string body, string mobileNumber, string status, DateTimeOffset? createdAt = null)
        {
            return new PatientThreadSMS
            {
                Id = Guid.NewGuid().ToString(),
                OrganisationId = _organisationId,
                PatientValviRelId = patient.ValviRelId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                Message = new PatientThreadContentSMS
                {
                    SentByUserId = sender.ValviRelId,
                    MessageBody = body,
                    MobileNumber = MobileNumberHelper.SanitiseUkMobileNumber(mobileNumber).Result,
                    DeliveryStatus = status,
                    DeliveryStatusUpdatedAt = status != "Queued" ? DateTimeOffset.UtcNow.AsNullable() : null,
                }
            };
        }

        /// <summary>
        /// Mirrors the SMS factory, but the e-mail address is stored exactly as given, with no
        /// sanitising.
        /// </summary>
        private PatientThreadEmail _CreatePatientEmail(PatientThreadPatientDetails patient, PatientThreadUser sender, string body, string emailAddress, string status, DateTimeOffset? createdAt = null)
        {
            return new PatientThreadEmail
            {
                Id = Guid.NewGuid().ToString(),
                OrganisationId = _organisationId,
                PatientValviRelId = patient.ValviRelId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                Message = new PatientThreadContentEmail
                {
                    SentByUserId = sender.ValviRelId,
                    MessageBody = body,
                    EmailAddress = emailAddress,
                    DeliveryStatus = status,
                    DeliveryStatusUpdatedAt = status != "Queued" ? DateTimeOffset.UtcNow.AsNullable() : null,
                }
            };
        }

        /// <summary>
        /// Like the SMS and e-mail factories but with no contact field, since the message carries
        /// only sender, body and status.
        /// </summary>
        private PatientThreadNhsAppMessage _CreateNhsAppMessage(PatientThreadPatientDetails patient, PatientThreadUser sender, string body, string status, DateTimeOffset? createdAt = null)
        {
            return new PatientThreadNhsAppMessage
            {
                Id = Guid.NewGuid().ToString(),
                OrganisationId = _organisationId,
                PatientValviRelId = patient.ValviRelId,
                CreatedAt = createdAt ?? DateTimeOffset.UtcNow,
                Message = new PatientThreadContentNhsAppMessage
                {
                    SentByUserId = sender.ValviRelId,
                    MessageBody = body,
                    DeliveryStatus = status,
                    DeliveryStatusUpdatedAt = status != "Queued" ? DateTimeOffset.UtcNow.AsNullable() : null,
                }
            };
        }
    }
}
