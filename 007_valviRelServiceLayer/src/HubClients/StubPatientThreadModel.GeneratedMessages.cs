/*
 * Generates demo patient-thread traffic and pushes it out: notes, SMS and email messages, failed
 * delivery receipts, triage and appointment-request tickets, and feature-usage counts.
 * _SendGeneratedMessages samples ticket models that have a patient, sends each a message and
 * sometimes SolveLin messages, then a failed delivery receipt and further urgent and threaded
 * traffic. The triage and appointment generators pick one random ticket model and build notes
 * assigned to the group stored under _toAssignGroupName in _userGroupMap. Generated items reach
 * listeners through _OnNextThreadItem, and each one takes its id from _GenId and its organisation
 * from _organisationId.
 */
using Valvirel.Ticket.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {

        /// <summary>
        /// Builds a note whose recipients are the directly tagged users plus every member of each
        /// tagged user group. Groups are looked up by indexer here, whereas _GetUserIdsForUserGroup
        /// checks with TryGetStruct first, so every tagged group id must be a key in _userGroupMap.
        /// </summary>
        private PatientThreadNote _CreatePatientNote(PatientThreadPatientDetails patient,
            PatientThreadUser createdBy,
            NoteSegments segments,
            int dayOffset = 0)
        {
            var allInvolvedUsers = segments
                .UserGroupTags
                .Value
                .Select(t => _userGroupMap[t.UserGroupId])
                .ToImmutableArrayMany(x => x.Members);

            // Distinct gives a user who is tagged directly and also through a group a single
            // state. Only the creator starts as read, and the creator gets a state only when
            // tagged or in a tagged group. Example: tags {A}, group members {A, B}, creator B
            // gives A unread and B read at the current UTC time.
            var states = segments
             .Tags
             .Value
             .Select(x => x.UserId)
             .Concat(allInvolvedUsers.Select(x => x.ValviRelId))
             .Distinct()
             .ToImmutableArray(userId =>
             {
                 var isCreator = userId == createdBy.ValviRelId;
                 return new NoteUserState
                 {
                     UserId = userId,
                     HasRead = isCreator,
                     ReadAt = isCreator ? DateTimeOffset.UtcNow.AsNullable() : null,
                     IsArchived = false,
                     ArchivedAt = null
                 };
             });

            // Each tagged group gets one empty group state, and duplicates are not removed here,
            // unlike the user states above.
            var groupStates = segments
                .UserGroupTags
                .Value
                .ToImmutableArray(x => _CreateEmptyNoteUserGroupState(x.UserGroupId));

            // dayOffset shifts CreatedAt by whole days from now, so a negative value backdates the
            // note. A null patient leaves PatientValviRelId null.
            return new PatientThreadNote
            {
                Id = _GenId,
                OrganisationId = _organisationId,
                CreatedAt = DateTimeOffset.UtcNow.AddDays(dayOffset),
                PatientValviRelId = patient?.ValviRelId,
                Message = new PatientThreadContentNote
                {
                    CreatedByUserId = createdBy.ValviRelId,
                    Segments = segments,
                    UserStates = states,
                    UserGroupStates = groupStates
                }
            };
        }

        private ImmutableArray<string> _GetUserIdsForUserGroup(string userGroupId)
        {
            // An unknown group id yields an empty array rather than failing, because the pattern
            // only matches when TryGetStruct returns a value.
            if (!(_userGroupMap.TryGetStruct(userGroupId) is { } map))
            {
                return ImmutableArray<string>.Empty;
            }

            return map.Members.ToImmutableArray(u => u.ValviRelId);
        }

        private void _SendGeneratedMessages()
        {
            // Ratios are probabilities compared against NextDouble, which returns values in [0,
            // 1). An emailRatio of zero therefore never selects email, so every generated message
            // is an SMS.
            double updateRatio = 20.0 / 100;
            double emailRatio = 0.0 / 100;

            // Passed to _SendThreadedMessages at the end of the run.
            double urgentRatio = 20.0 / 100;
            // Half of the selected tickets also receive generated SolveLin messages.
            double solveLinRatio = 50.0 / 100;

            Random rand = new();
            // The && short-circuits, so tickets without a patient consume no random roll.
            // ToImmutableArray fixes the sample once; a lazy query would draw new random numbers
            // on each of the later ForEach, Any and indexing passes.
            var ticketsWithPatients = _GetAllTicketModels()
                .Where(pt => pt.Patient != null && rand.NextDouble() < updateRatio)
                .ToImmutableArray();

            ticketsWithPatients.ForEach(pt =>
            {
                var patient = pt.Patient;
                // Each external id becomes "Type Value" and the results are comma-joined. When
                // there are no ids, the null-conditional gives null, which interpolates as empty
                // text.
                var externalIds = patient.PatientExternalIdentity.PatientExternalIds?
                    .Select(x => $"{x.Type} {x.Value}")
                    .ToCommaSeperated();

                var patientIdentity = _MapPatientId(pt);

                // The email roll happens before the random sender is chosen. The same sender signs
                // the text and is passed as the sending user.
                var isEmail = rand.NextDouble() < emailRatio;
                var user = _RandomUser();
                if (isEmail)
                {
                    var text = $"Generated email for {externalIds}.\nGo get your meds son.\n{user.Name}.";
                    var message = _CreatePatientEmail(pt.Patient, user, text, "patient@example.com", "Queued");
                    _SendPatientEmails(patientIdentity, pt, user, ImmutableArray.Create(message));
                }
                else
                {
                    var text = $"Generated SMS for {externalIds}.\nGo get your meds son.\n{user.Name}.";
                    var message = _GenerateSms(pt.Patient, user, text);
                    _SendSmsMessages(patientIdentity, pt, user, ImmutableArray.Create(message));
                }

                // This roll is independent of the email roll, so any sampled ticket may receive
                // SolveLin messages whichever channel was used.
                if (rand.NextDouble() < solveLinRatio)
                {
                    _GenerateNewSolveLinMessages(patientIdentity, rand);
                }
            });

            // Only runs when at least one ticket was sampled. rand.Next excludes its upper bound,
            // so the index is always valid. Marking a ticket urgent and sending threaded messages
            // are skipped along with the receipt on an empty sample.
            if (ticketsWithPatients.Any())
            {
                // Send out a failure message (SMS or email)
                var failureMessageTicket = ticketsWithPatients[rand.Next(0, ticketsWithPatients.Length)];
                if (rand.NextDouble() < emailRatio)
                {
                    _GenerateFailedEmailDeliveryReceipt(failureMessageTicket);
                }
                else
                {
                    _GenerateFailedSmsDeliveryReceipt(failureMessageTicket);
                }

                _MarkRandomTicketUrgent();
                _SendThreadedMessages(urgentRatio);
            }
        }

        /// <summary>
        /// Nothing is published while the feature is enabled. Otherwise the post-decrement tests
        /// the old value. Example: a count of 1 tests 1, becomes 0 and publishes 0; the next call
        /// tests 0, resets to 20 and publishes 20. Because the count is passed by ref, the caller's
        /// field keeps the running value between calls.
        /// </summary>
        private void _DecrementFeatureUsageRemaining(FeatureName featureName, ref int featureUsageCount)
        {
            if (_appSettings.IsFeatureEnabled(featureName))
            {
                return;
            }

            if (featureUsageCount-- <= 0)
            {
                featureUsageCount = 20;
            }

            _ticksFeatureUsageRemaining.SafeOnNext(new FeatureUsageRemaining
            {
                OrganisationId = _organisationId,
                Counts = ImmutableArray.Create(new FeatureUsageRemainingCount
                {
                    UnlimitedFeatureName = featureName.ToString(),
                    RemainingUses = featureUsageCount,
                })
            });
        }

        /// <summary>
        /// Returns early with no ticket models or no organisation id. Otherwise it picks one model
        /// and emits a suggested triage ticket and a normal one for its patient.
        /// </summary>
        private void _SendGeneratedPatientTriageRequests()
        {
            var patientThreadTicketModels = _GetAllTicketModels();
            if (patientThreadTicketModels.Length == 0 || !_organisationId.HasValue)
            {
                return;
            }

            var random = new Random();
            var index = random.Next(patientThreadTicketModels.Length);
            var patientThreadModel = patientThreadTicketModels[index];
            var patientDto = patientThreadModel.Patient;
            var patient = _MapPatientId(patientThreadModel);

            _OnNextPatientTriageTicket(patient, patientDto, true);
            _OnNextPatientTriageTicket(patient, patientDto, false);

            // With a patient present, a third ticket is emitted with no patient at all. Its
            // summary is kept so the delayed callback can match it afterwards.
            if (patientDto != null)
            {
                var summary = _OnNextPatientTriageTicket(null, null, false);

                if (_enableAutoMatchingUnmatchedTickets)
                {
                    // Five seconds later the unmatched ticket is matched to the first model that
                    // has a patient. That model may differ from the one chosen above, but First
                    // cannot come up empty because the chosen model itself has a patient.
                    Observable
                        .Timer(TimeSpan.FromSeconds(5))
                        .Subscribe(__ =>
                        {
                            var targetPatientId = patientThreadTicketModels.First(x => x.Patient != null).Patient.PatientExternalIdentity;
                            var updatedExternalId = _CreateStateChangeNote(targetPatientId, null, PatientThreadContentTicketStateChangeNote.TicketState.PatientMatch, summary);

                            _UpdateWithTicketMatchToPatient(summary.Identity, targetPatientId, updatedExternalId);
                        });
                }
            }
        }

        /// <summary>
        /// Returns the summary so callers can refer to the ticket later, as the delayed patient
        /// match does.
        /// </summary>
        private TicketSummary _OnNextPatientTriageTicket(PatientIdentity patient, PatientThreadPatientDetails patientDto, bool isSuggested = false)
        {
            // The final true argument is passed to _OnNextThreadItem for every generated item in
            // this file.
            var (itemUpdate, ticketIdentity) = _GenerateTriageNote(patientDto, isSuggested);

            // If suggested, it should only come down from state change
            _OnNextThreadItem(isSuggested ? null : patient, ticketIdentity, itemUpdate, true);

            return itemUpdate.TicketSummary;
        }

        /// <summary>
        /// The note is assigned to the group stored under _toAssignGroupName, and its members
        /// become the update's users. The ticket identity is of type Note and reuses the note id.
        /// For a suggested note the update carries no patient details, matching the null patient
        /// identity used when it is emitted.
        /// </summary>
        private (PatientThreadItemUpdate ticketUpdate, TicketIdentity) _GenerateTriageNote(PatientThreadPatientDetails patientDto, bool isSuggested = false)
        {
            var userGroupToAssignInfo = _userGroupMap[_toAssignGroupName];

            var note = _CreatePatientTriageRequestNote(patientDto, userGroupToAssignInfo.Group, userGroupToAssignInfo.Members, isSuggested);

            var assignee = _CreateUserGroupAssignee(userGroupToAssignInfo.Group);
            var identity = new TicketIdentity { Type = TicketIdentityType.Note, Id = note.Id };
            var ticketSummary = _CreateTicketSummary(identity, assignee);

            return (note.ToUpdate(isSuggested ? null : patientDto, userGroupToAssignInfo.Members, ImmutableArray.Create(userGroupToAssignInfo.Group), ticketSummary), identity);
        }

        /// <summary>
        /// Uses the same guards and random selection as the triage generator but emits a single
        /// appointment-request ticket for the chosen patient.
        /// </summary>
        private void _SendGeneratedPatientAppointmentRequests()
        {
            var patientThreadTicketModels = _GetAllTicketModels();
            if (patientThreadTicketModels.Length == 0 || !_organisationId.HasValue)
            {
                return;
            }

            var random = new Random();
            var index = random.Next(patientThreadTicketModels.Length);
            var patientThreadModel = patientThreadTicketModels[index];
            var patientDto = patientThreadModel.Patient;
            var patient = _MapPatientId(patientThreadModel);

            _OnNextPatientAppointmentRequestTicket(patient, patientDto);
        }

        private TicketSummary _OnNextPatientAppointmentRequestTicket(PatientIdentity patient, PatientThreadPatientDetails patientDto)
        {
            var (itemUpdate, ticketIdentity) = _GeneratePatientAppointmentRequestNote(patientDto);

            _OnNextThreadItem(patient, ticketIdentity, itemUpdate, true);

            return itemUpdate.TicketSummary;
        }

        /// <summary>
        /// Builds the same group assignment and Note identity as the triage note, but the update
        /// always carries the patient details.
        /// </summary>
        private (PatientThreadItemUpdate, TicketIdentity) _GeneratePatientAppointmentRequestNote(PatientThreadPatientDetails patientDto)
        {
            var userGroupToAssignInfo = _userGroupMap[_toAssignGroupName];

            var note = _CreatePatientThreadPatientAppointmentRequestNote(userGroupToAssignInfo.Group, userGroupToAssignInfo.Members);

            var assignee = _CreateUserGroupAssignee(userGroupToAssignInfo.Group);
            var identity = new TicketIdentity { Type = TicketIdentityType.Note, Id = note.Id };
            var ticketSummary = _CreateTicketSummary(identity, assignee);

            return (note.ToUpdate(patientDto, userGroupToAssignInfo.Members, ImmutableArray.Create(userGroupToAssignInfo.Group), ticketSummary), identity);
        }

        /// <summary>
        /// Emits a failed SMS assigned to the current user, then a link note pointing at that SMS.
        /// Both are pushed under the same ticket identity and summary, so the receipt lands in the
        /// SMS ticket. ticketModel.Patient must be non-null; the only caller passes a sampled
        /// ticket, and every sampled ticket has one.
        /// </summary>
        private void _GenerateFailedSmsDeliveryReceipt(PatientThreadTicketModel ticketModel)
        {
            var patientId = _MapPatientId(ticketModel);
            var user = _currentUser;

            var sms = _GenerateSms(ticketModel.Patient, user, "Some SMS message which fails", "Failed");

            var ticketIdentity = new TicketIdentity { Type = TicketIdentityType.Sms, Id = sms.Id };
            var ticketSummary = _CreateTicketSummary(ticketIdentity, _CreateUserAssignee(user));

            _OnNextThreadItem(
                patientId,
                ticketIdentity,
                sms.ToUpdate(ticketModel.Patient, ImmutableArray.Create(user), ImmutableArray<PatientThreadUserGroup>.Empty, ticketSummary),
                true
            );

            var users = ImmutableArray.Create(user);
            var note = new PatientThreadSmsLinkNote
            {
                Id = _GenId,
                OrganisationId = _organisationId,
                CreatedAt = DateTimeOffset.UtcNow,
                PatientValviRelId = ticketModel.Patient.ValviRelId,
                Message = new PatientThreadContentSmsLinkNote 
                { 
                    LinkedSmsId = sms.Id ,
                    LinkType = PatientThreadContentSmsLinkNote.NoteLinkType.FailedDeliveryReceipt,
                    UserStates = users.ToImmutableArray(u => new NoteUserState
                    {
                        UserId = u.ValviRelId,
                        HasRead = false,
                        ReadAt = null,
                        IsArchived = false,
                        ArchivedAt = null,
                    }),
                    UserGroupStates = default
                }
            };

            _OnNextThreadItem(
                patientId,
                ticketIdentity,
                note.ToUpdate(ticketModel.Patient, users, ImmutableArray<PatientThreadUserGroup>.Empty, ticketSummary),
                true
            );
        }

        /// <summary>
        /// Email counterpart of the SMS receipt, with the same precondition on Patient. Here the
        /// ticket summary is created without the user assignee that the SMS version passes.
        /// </summary>
        private void _GenerateFailedEmailDeliveryReceipt(PatientThreadTicketModel ticketModel)
        {
            var patientId = _MapPatientId(ticketModel);
            var user = _currentUser;

            var email = _CreatePatientEmail(ticketModel.Patient, user, "Some failed email", "doesnotexist@example.com",
                "Failed");

            var ticketIdentity = new TicketIdentity { Type = TicketIdentityType.PatientEmail, Id = email.Id };
            var ticketSummary = _CreateTicketSummary(ticketIdentity);

            _OnNextThreadItem(
                patientId,
                ticketIdentity,
                email.ToUpdate(ticketModel.Patient, ImmutableArray.Create(user), ImmutableArray<PatientThreadUserGroup>.Empty, ticketSummary),
                true
            );

            var users = ImmutableArray.Create(user);
            // Links back to the failed email by id, with the same single unread user state and
            // default group states as the SMS receipt.
            var note = new PatientThreadEmailLinkNote
            {
                Id = _GenId,
                OrganisationId = _organisationId,
                CreatedAt = DateTimeOffset.UtcNow,
                PatientValviRelId = ticketModel.Patient.ValviRelId,
                Message = new PatientThreadContentEmailLinkNote
                {
                    LinkedEmailId = email.Id,
                    LinkType = PatientThreadContentEmailLinkNote.NoteLinkType.FailedDeliveryReceipt,
                    UserStates = users.ToImmutableArray(u => new NoteUserState
                    {
                        UserId = u.ValviRelId,
                        HasRead = false,
                        ReadAt = null,
                        IsArchived = false,
                        ArchivedAt = null,
                    }),
                    UserGroupStates = default
                }
            };

            _OnNextThreadItem(
                patientId,
                ticketIdentity,
                note.ToUpdate(ticketModel.Patient, users, ImmutableArray<PatientThreadUserGroup>.Empty, ticketSummary),
                true
            );
        }
    }
}
