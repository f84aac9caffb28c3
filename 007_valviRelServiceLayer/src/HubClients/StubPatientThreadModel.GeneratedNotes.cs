/*
 * Generates simulated patient-thread activity for the stub: an information note, a questionnaire
 * response note, urgent marking of a random conversation ticket, and SMS for a random subset of
 * patients. Each generator builds a thread item and pairs it with a ticket summary. That summary
 * is cloned from stored ticket details, created fresh, or rebuilt from the ticket's summary
 * history. The update then goes to _OnNextThreadItem, _UpdateWithTicketAssignmentAndItem or
 * _SendSmsMessages. Users and groups come from _userGroupMap, _currentUser and
 * _GetUserIdsForUserGroup.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// This class is a stub for the patient thread model used locally whilst an engine is not being used.
    /// </summary>
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Builds one fixed information-themed note, keeps the ticket's existing summary if there
        /// is one, and emits it with notify set.
        /// </summary>
        private void _GenerateGenericNote(
            PatientThreadTicketModel ticketModel,
            Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity)
        {
            // The Markdown ends lines with a backslash before the newline, which markdown treats
            // as a hard line break.
            var patientThreadItem = new PatientThreadGenericNote()
            {
                Id              = _GenId,
                OrganisationId  = _organisationId,
                CreatedAt       = DateTimeOffset.UtcNow,
                PatientValviRelId = ticketModel.Patient.ValviRelId,
                Message         = new PatientThreadGenericNoteContent()
                {
                    Markdown = "Patient has booked a telephone appointment for:\\\n**12:13pm\\\nWednesday 6th August 2022**",
                    Theme = PatientThreadGenericNoteContent.GenericNoteTheme.Information,
                    DisplaySender = "Patient A"
                }
            };

            var patientId       = _MapPatientId(ticketModel);
            var patientExternalIdentity = ticketModel.Patient.PatientExternalIdentity;
            // Clones the existing summary so the update does not share the stored instance; a
            // ticket with no stored details yet gets a fresh summary. The note is sent with no
            // users or groups.
            var currentSummary = _Clone(
                _TryGetExistingTicketDetails(patientExternalIdentity, ticketIdentity)?.TicketSummary
                    ?? _CreateTicketSummary(ticketIdentity)
            );

            _OnNextThreadItem(patientId, ticketIdentity, patientThreadItem.ToUpdate(
                ticketModel.Patient,
                ImmutableArray<PatientThreadUser>.Empty,
                ImmutableArray<PatientThreadUserGroup>.Empty,
                currentSummary
            ), notify: true);
        }

        /// <summary>
        /// Produces a questionnaire response note linked to the given SMS, so sms must not be null.
        /// Photo responses target the patient-responses group and the current user; other responses
        /// target the questionnaire group.
        /// </summary>
        private void _GenerateFlorey(
            PatientThreadTicketModel ticketModel,
            bool isEmpty,
            bool isPatientResponseWithPhoto,
            PatientThreadSMS sms,
            Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity
        )
        {
            var patientId = _MapPatientId(ticketModel);
            var patientExternalIdentity = ticketModel.Patient.PatientExternalIdentity;
            // The map lookup yields a nullable pair of the group and its core users.
            var maybeWantedUserGroup = isPatientResponseWithPhoto
                ? _userGroupMap.TryGetStruct(_patientResponsesGroupName)
                : _userGroupMap.TryGetStruct(_floreyGroupName);

            // If the wanted group is not in the map, nothing is built or emitted.
            if (maybeWantedUserGroup == null)
            {
                return;
            }

            var (userGroup, coreUsers) = maybeWantedUserGroup.Value;
            var noteId = _GenId;
            var userGroups = ImmutableArray.Create(userGroup);
            var users = coreUsers;

            // For a photo response the current user is added to the group's users, deduplicated by
            // ValviRelId so a user already in the group is listed once.
            users = isPatientResponseWithPhoto
                ? users.Add(_currentUser).DistinctByFieldSafe(x => x.ValviRelId).ToImmutableArray()
                : users;

            // Starts with one group state for the wanted group; for a photo response the current
            // user's id is also recorded as in the group at note creation.
            var noteList = ImmutableArray.Create(
                isPatientResponseWithPhoto
                    ? _CreateEmptyNoteUserGroupState(userGroup.Id, _currentUser.ValviRelId)
                    : _CreateEmptyNoteUserGroupState(userGroup.Id)
            );

            var existingTicketDetails = _TryGetExistingTicketDetails(patientExternalIdentity, ticketIdentity);
            TicketSummary ticketSummary;

            // A ticket with no stored summary, or one whose summary has no assignee, gets a new
            // open, non-urgent summary. That summary is assigned to the current user for photo
            // responses and otherwise to the wanted group.
            if (existingTicketDetails?.TicketSummary?.Assignee == null)
            {
                ticketSummary = new TicketSummary()
                {
                    Assignee = isPatientResponseWithPhoto
                        ? PatientThreadAssignee.ForUser(_currentUser.ValviRelId)
                        : _CreateUserGroupAssignee(userGroup),
                    IsDone          = false,
                    IsUrgent        = false,
                    Identity        = ticketIdentity,
                    LastUpdated     = DateTimeOffset.Now,
                    LatestToken     = "token"
                };
            }
            else
            {
                // An assigned ticket keeps its summary, cloned and reopened. The users and groups
                // it references are merged in, using the element types' default equality rather
                // than the ValviRelId comparison used above.
                ticketSummary = _Clone(existingTicketDetails.TicketSummary);
                ticketSummary.IsDone = false;

                var usersAndUserGroups = _GetReferenceUsersAndUserGroups(ticketSummary);
                users = users.AddRange(usersAndUserGroups.Users).Distinct().ToImmutableArray();
                userGroups = userGroups.AddRange(usersAndUserGroups.UserGroups).Distinct().ToImmutableArray();

                // When the ticket is assigned to a different group, that group also gets a state.
                // For example, wanted group G1 and assignee G2 give states for G1 and G2, while
                // assignee G1 leaves only G1.
                if (ticketSummary.Assignee?.UserGroupId != null && ticketSummary.Assignee.UserGroupId != userGroup.Id)
                {
                    noteList = noteList.Add(_CreateEmptyNoteUserGroupState(ticketSummary.Assignee.UserGroupId));
                }
            }

            // Trailing arguments are SNOMED concept ids, and each becomes a history
            // write-to-record item carrying the answer text.
            var conditionAnswers = ImmutableExtensions.FilterNotNullImmutableArray(
                new PatientThreadFloreyResponses.FloreyResponse[]
                {
                    CreateFloreyQuestionAnswerPair("DoB", "01-Jan-2000", false),
                    CreateFloreyQuestionAnswerPair("Confirmed Asthma Status", "Yes", false),
                    CreateFloreyQuestionAnswerPair("Day Symptoms", "Never", false, "370208006"),
                    CreateFloreyQuestionAnswerPair("Night Symptoms", "Never", false, "170635006"),
                    CreateFloreyQuestionAnswerPair("Limits Activities", "Never", false, "170638008"),
                    CreateFloreyQuestionAnswerPair("Additional Comments", "I'm not really struggling at all", false),
                    CreateFloreyQuestionAnswerPair("Smoking Status", "Current Smoker", false, "77176002", "225323000"),
                });
            // Markdown is attached only when the current tick count is even, so roughly half of
            // the notes carry it and the rest get null.
            var answerMarkdown = DateTime.Now.Ticks % 2 == 0
                ? _BuildMarkdownFromAnswers(conditionAnswers)
                : null;

            // The second entry has an empty question and is the one answer carrying an attachment.
            var attachmentAnswers = ImmutableExtensions.FilterNotNullImmutableArray(
                new PatientThreadFloreyResponses.FloreyResponse[]
                {
                    CreateFloreyQuestionAnswerPair("DoB", "01-Jan-2000", false),
                    CreateFloreyQuestionAnswerPair("", "Sure thing doc. Here's that image.", true),
                });

            // When isEmpty is set, Responses is empty whatever the photo flag. Each user in the
            // merged list gets one unread state.
            var floreyResponseNote = new PatientThreadFloreyResponseNote()
            {
                Id              = noteId,
                OrganisationId  = _organisationId,
                CreatedAt       = DateTimeOffset.UtcNow,
                PatientValviRelId = ticketModel.Patient.ValviRelId,
                Message         = new PatientThreadFloreyResponses()
                {
                    WriteToRecordState     = null,
                    LinkedSmsId            = sms.Id,
                    LinkedEmailId          = null,
                    LinkedNhsAppMessageId  = null,
                    FloreyName             = isPatientResponseWithPhoto ? "Patient Response" : "Asthma Questionnaire",
                    Codes                  = ImmutableArray.Create(PatientThreadFloreyResponses.PatientThreadFloreyCode.CreateComment("161527007")),
                    Responses              = isEmpty
                        ? ImmutableArray<PatientThreadFloreyResponses.FloreyResponse>.Empty
                        : isPatientResponseWithPhoto ? attachmentAnswers : conditionAnswers,
                    PatientThreadMarkdown  = answerMarkdown,
                    UserStates             = users.ToImmutableArray(u => new NoteUserState()
                    {
                        UserId     = u.ValviRelId,
                        HasRead    = false,
                    }),
                    UserGroupStates        = noteList,
                }
            };

            // Emits the note with the merged users and groups so the receiver can resolve every id
            // the note and summary refer to.
            _OnNextThreadItem(patientId, ticketIdentity, floreyResponseNote.ToUpdate(
                ticketModel.Patient,
                users,
                userGroups,
                ticketSummary
            ), notify: true);

            // Builds a response whose answer has one attachment with a fixed id when isAttachment
            // is set, and null attachments otherwise. With no codes passed,
            // FloreyWriteToRecordItems is an empty array.
            PatientThreadFloreyResponses.FloreyResponse CreateFloreyQuestionAnswerPair(
                string question,
                string answer,
                bool isAttachment,
                params string[] snomedCodes)
            {
                var response = new PatientThreadFloreyResponses.FloreyResponse()
                {
                    Question = question
                };
                var floreyAnswer = new PatientThreadFloreyResponses.FloreyAnswer()
                {
                    DisplayAnswer = answer
                };

                floreyAnswer.FloreyPatientAttachments = isAttachment
                    ? ImmutableArray.Create(new PatientThreadFloreyResponses.FloreyPatientAttachment()
                    {
                        AttachmentId = "some id"
                    }).AsNullable()
                    : null;
                floreyAnswer.FloreyWriteToRecordItems = snomedCodes.ToImmutableArray(sc =>
                    PatientThreadFloreyResponses.FloreyWriteToRecordData.Create(
                        answer,
                        new SnomedCode() { ConceptId = sc },
                        null,
                        PatientThreadFloreyResponses.FloreyResponseCodeWriteToRecordType.History));

                response.Answer = floreyAnswer;
                return response;
            }
        }

        /// <summary>
        /// Renders each answer as a newline, the bold question, a colon and the display answer,
        /// with a backslash before every newline but the first. For example, DoB/01-Jan-2000 then
        /// Smoking Status/Current Smoker gives "\n**DoB**: 01-Jan-2000\\\n**Smoking Status**:
        /// Current Smoker". An empty array gives an empty string, and every answer needs a non-null
        /// Answer.
        /// </summary>
        string _BuildMarkdownFromAnswers(ImmutableArray<PatientThreadFloreyResponses.FloreyResponse> conditionAnswers)
        {
            var sb = new StringBuilder();

            foreach (var answer in conditionAnswers)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\\");
                }
                sb.Append("\n**" + answer.Question + "**: " + answer.Answer.DisplayAnswer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Picks one conversation ticket uniformly from every ticket model and marks it urgent. The
        /// current assignee is kept, done is forced to false, and a state-change note with the
        /// Urgent state goes with the update.
        /// </summary>
        private void _MarkRandomTicketUrgent()
        {
            var allUrgentableItems = _GetAllTicketModels()
                .SelectMany(x => x.Tickets.Where(y => y.TicketSummary.Identity.Type == TicketIdentityType.Conversation))
                .ToImmutableArray();

            // No conversation tickets means no change.
            if (allUrgentableItems.IsEmpty)
            {
                return;
            }

            var randomIndex = (new Random()).Next(allUrgentableItems.Length);
            var ticketThatIsChosen = allUrgentableItems[randomIndex];
            // A ticket without patient details passes a null patient id to the lookups below.
            var patientId = ticketThatIsChosen.Patient?.PatientExternalIdentity;
            var ticketIdentity = ticketThatIsChosen.TicketSummary.Identity;
            var ticketAssignee = _GetAssigneeForTicket(patientId, ticketIdentity);

            // Leaving isDone and lastUpdated null, and setting only urgency, is what this summary
            // asks for.
            TicketSummary ticketSummary = _CreateTicketSummary(
                ticketIdentity, 
                ticketAssignee, 
                isDone: null, 
                isUrgent: true,
                lastUpdated: null);
            var update = _CreateStateChangeNote(
                patientId,
                ticketAssignee,
                PatientThreadContentTicketStateChangeNote.TicketState.Urgent,
                ticketSummary);
            _UpdateWithTicketAssignmentAndItem(
                ticketIdentity,
                patientId,
                ticketAssignee,
                isDone: false,
                isUrgent: true,
                update: update
            );
        }

        /// <summary>
        /// Each ticket model with a patient is kept with probability ratio, since NextDouble lies
        /// in [0, 1). A ratio of 0 keeps none, 1 or more keeps all, and 0.25 keeps about a quarter.
        /// Every ticket of a kept model then receives one queued SMS from a random user.
        /// </summary>
        private void _SendThreadedMessages(double ratio)
        {
            var rand = new Random();
            var subset = _GetAllTicketModels()
                .Where(pt => pt.Patient != null && (rand.NextDouble() < ratio));
            // Materialising fixes the random selection; enumerating the lazy query again would
            // draw new random numbers and could pick a different subset.
            var subsetArray = subset.ToImmutableArray();
            subsetArray.ForEach(ticketsModel =>
            {
                ticketsModel.Tickets.ForEach(ticketDetails =>
                {
                    var user = _RandomUser();
                    var patientDetails = ticketDetails.Patient;
                    var patientId = PatientIdentityMapper.MapToPatientId(patientDetails.PatientExternalIdentity);
                    // Each external id is written as its type and value, and the pairs are joined
                    // with commas. With no id list, the null-conditional chain yields null, which
                    // the message text shows as empty.
                    var ids = patientDetails.PatientExternalIdentity.PatientExternalIds?.Select(x => $"{x.Type} {x.Value}")
                        .ToCommaSeperated();
                    var text = $"Generated Threaded SMS for {ids}.\nHere are some more meds.\n{user.Name}.";
                    var sms = _GenerateSms(patientDetails, user, text, "Queued");

                    _SendSmsMessages(patientId, ticketsModel, user, ImmutableArray.Create(sms),
                        ticketIdentity: ticketDetails.TicketSummary?.Identity);
                });
            });
        }

        /// <summary>
        /// Creates an unarchived group state whose membership snapshot is the group's current user
        /// ids plus any extra ids, with duplicates removed.
        /// </summary>
        private NoteUserGroupState _CreateEmptyNoteUserGroupState(string userGroupId, params string[] extraUserIds)
        {
            return new NoteUserGroupState()
            {
                UserGroupId                = userGroupId,
                IsArchived                 = false,
                ArchivedAt                 = null,
                UserIdsInGroupAtNoteCreate = _GetUserIdsForUserGroup(userGroupId)
                    .AddRange(extraUserIds)
                    .DistinctSafe()
                    .ToImmutableArray()
            };
        }

        /// <summary>
        /// Returns null for an unknown ticket. Otherwise it returns the most recent summary in the
        /// history that sets IsUrgent, or null if none does.
        /// </summary>
        private bool? _GetUrgentStateOfTicket(
            PatientExternalIdentityDto patientId,
            Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity)
        {
            var ticketState = _GetOrAddTicketModelByExternalId(patientId).TryGetTicketState(ticketIdentity);
            if (ticketState == null)
            {
                return null;
            }

            return ticketState.SummaryHistory
                .Select(x => x.IsUrgent)
                .LastOrDefault(x => x.HasValue);
        }

        /// <summary>
        /// Returns null for an unknown ticket. Otherwise it returns the latest non-null assignee in
        /// the summary history, so later summaries without an assignee do not clear it.
        /// </summary>
        private PatientThreadAssignee _GetAssigneeForTicket(
            PatientExternalIdentityDto patientId,
            Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity)
        {
            var ticketState = _GetOrAddTicketModelByExternalId(patientId).TryGetTicketState(ticketIdentity);
            if (ticketState == null)
            {
                return null;
            }

            return ticketState.SummaryHistory
                .Select(x => x.Assignee)
                .LastOrDefault(x => x != null);
        }
    }
}
