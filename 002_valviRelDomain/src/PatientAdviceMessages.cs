/*
 * Holds a sequence of scheduled patient messages built from a multi-message template, plus the
 * chosen template and an assignee, all as immutable values. The factories map each template
 * message to a ScheduledMessage with a fresh id and an initial send time, and ScheduledMessage's
 * With methods return edited copies. GetValidation gathers checks on the whole set together with
 * each message's own validation, turned into set-level types, and always ends with a Valid entry.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class PatientAdviceMessages
    {
        /// <summary>
        /// User-facing texts reused by GetValidation for unfinished messages and for documents
        /// still uploading.
        /// </summary>
        public const string UnfinishedMessageError = "Please complete all of your messages first";
        public const string UploadingDocumentError = "Uploading document";

        /// <summary>
        /// No messages, no selected template and no assignee.
        /// </summary>
        public static PatientAdviceMessages Empty { get; } = new PatientAdviceMessages(
            ImmutableArray<ScheduledMessage>.Empty, null, null);

        public static PatientAdviceMessages CreateNoneSelectedWithCustomTemplateMessage(
            ISystemContext systemContext,
            DateTime now,
            DateTime? outOfHoursDelayResult)
        {
            // Uses the custom template's messages, but the result records no selected template, so
            // the NoMessages check in GetValidation, which needs one, does not fire for it.
            var messageTemplate = MultiMessageTemplate.CustomTemplate;
            var messages = _MapTemplateMessages(messageTemplate, systemContext, now, outOfHoursDelayResult);

            return new PatientAdviceMessages(
                messages,
                selectedMessageTemplate: null,
                assignee: null);
        }

        public static PatientAdviceMessages CreateFromTemplate(
            MultiMessageTemplate template,
            ISystemContext systemContext,
            DateTime now,
            DateTime? outOfHoursDelayResult)
        {
            var messages = _MapTemplateMessages(template, systemContext, now, outOfHoursDelayResult);

            return new PatientAdviceMessages(
                messages,
                selectedMessageTemplate: template,
                assignee: null);
        }

        public PatientAdviceMessages WithAssignee(Assignee assignee) =>
            new PatientAdviceMessages(ScheduledMessages, SelectedMessageTemplate, assignee);

        public PatientAdviceMessages(
            ImmutableArray<ScheduledMessage> scheduledMessages,
            MultiMessageTemplate selectedMessageTemplate,
            Assignee assignee)
        {
            ScheduledMessages = scheduledMessages;
            SelectedMessageTemplate = selectedMessageTemplate;
            Assignee = assignee;
        }

        public ImmutableArray<ScheduledMessage> ScheduledMessages { get; }
        public MultiMessageTemplate SelectedMessageTemplate { get; }
        public Assignee Assignee { get; }

        /// <summary>
        /// Assignees are compared by their ids, messages pairwise in order by their own
        /// AreSameContent, and then the selected template by content.
        /// </summary>
        public bool AreSameContent(PatientAdviceMessages other) =>
            other != null && _AreAssigneesTheSame(other.Assignee) &&
            ScheduledMessages.SequenceEqualsByFunction(other.ScheduledMessages,
                (a, b) => a.AreSameContent(b)) &&
            _AreSelectedMultiTemplateSame(other.SelectedMessageTemplate);

        public MessageValidations<MessagesValidity> GetValidation(OrganisationIdentity organisation,
            IPatientDemographics patientDemographics, PatientAdviceMessageDelivery delivery,
            int messageCharacterLimit, int pathwayMessageLimit)
        {
            MessagesValidity CreateValidity(MessagesValidityType validity, string message) =>
                new MessagesValidity(validity, message);

            var messageValidations = new MessageValidations<MessagesValidity>(null, null);

            // An empty list is only a problem when a template was chosen; with no template, an
            // empty set raises nothing here.
            if (ScheduledMessages.Length == 0 && SelectedMessageTemplate != null)
                messageValidations.Add(CreateValidity(MessagesValidityType.NoMessages, "No messages to send"));

            // The excess over the pathway limit: for example, 5 messages with a limit of 3 gives 2
            // and the text "2 messages over", while exactly 1 over gives "1 message over".
            var overMessageLimit = ScheduledMessages.Length - pathwayMessageLimit;
            if (overMessageLimit > 0)
            {
                var pluralOverMessageLimit = overMessageLimit == 1 ? "message" : "messages";
                messageValidations.Add(CreateValidity(MessagesValidityType.TooManyMessages,
                    $"{overMessageLimit} {pluralOverMessageLimit} over"));
            }

            // Flags any message the user has not edited whose last template is missing or has an
            // empty body.
            if (ScheduledMessages.Any(message =>
                message.Message.MessageEditState == MessageEditState.UnmodifiedByUser &&
                (message.Message.LastMessageTemplate == null || message.Message.LastMessageTemplate.Body.IsNullOrEmpty())
            ))
                messageValidations.Add(CreateValidity(MessagesValidityType.HasUnmodifiedMessage, null));

            // Keeps each message's position so errors can name it; messages whose only results are
            // Valid are skipped.
            var messagesValidity = ScheduledMessages.SelectWithIndexes(x =>
                    x.Message.GetValidation(organisation, patientDemographics, delivery, messageCharacterLimit)
                        .Validations)
                .Where(x => x.Item.Any(z => z.Validity != MessageValidityType.Valid))
                .ToImmutableArray();
            foreach (var messageValidity in messagesValidity)
            {
                foreach (var validity in messageValidity.Item.Where(x =>
                    x.Validity != MessageValidityType.Valid))
                {
                    switch (validity.Validity)
                    {
                        case MessageValidityType.TooManyLetters:
                            // With a single message the text names no position; otherwise it uses
                            // the 1-based position, so the message at index 2 is described by the
                            // number 3 plus its suffix.
                            var ordinal = ScheduledMessages.Length == 1
                                ? "Your message is too long to send via SMS"
                                : $"Your {_StringifyMessageIndex(messageValidity.Index + 1)} message is too long to send via SMS";
                            messageValidations.Add(CreateValidity(MessagesValidityType.HasInvalidMessage, ordinal));
                            break;
                        case MessageValidityType.DocumentUploadInProgress:
                            messageValidations.Add(CreateValidity(MessagesValidityType.DocumentUploadInProgress,
                                UploadingDocumentError));
                            break;
                        // Any other per-message result is reported as unfinished, but under the
                        // HasInvalidMessage type.
                        default:
                            messageValidations.Add(
                                CreateValidity(MessagesValidityType.HasInvalidMessage, UnfinishedMessageError));
                            break;
                    }
                }
            }

            // A date of birth is required only when at least one message lets the patient respond.
            if (patientDemographics.DateOfBirth == null)
                if (ScheduledMessages.Any(x => x.Message.ShouldAllowPatientResponse))
                    messageValidations.Add(CreateValidity(
                        MessagesValidityType.PatientMissingDateOfBirth,
                        "This patient does not have a recorded date of birth. Please set the date of birth in the patient's record to send this message."));

            // Sorted by template order, then each neighbouring pair is checked by
            // _CheckSortedMessages; zero or one message always passes, since there are no pairs.
            // For example, orders 1 and 2 with send times 10:00 and 09:00 fail and add
            // ScheduledMessagesOutOfOrder.
            var sortedMessages =
                ScheduledMessages.OrderBy(x => x.MessageTemplate.Order).ToImmutableArray();
            if (!sortedMessages.Zip(sortedMessages.Skip(1), _CheckSortedMessages)
                .All(x => x))
                messageValidations.Add(CreateValidity(MessagesValidityType.ScheduledMessagesOutOfOrder, "Messages not in order"));

            // Added unconditionally after any errors, so the result always contains a Valid entry.
            messageValidations.Add(CreateValidity(MessagesValidityType.Valid, null));
            return messageValidations;
        }

        /// <summary>
        /// A pair passes when the earlier-ordered message has no send time; if it has one, the
        /// later message must also have one, at the same or a later time.
        /// </summary>
        private static bool _CheckSortedMessages(ScheduledMessage x, ScheduledMessage y)
        {
            if (x.SendTime != null)
            {
                if (x.SendTime == null || y.SendTime == null) return false;

                return x.SendTime.Value <= y.SendTime.Value;
            }

            return true;
        }

        /// <summary>
        /// Turns a 1-based position into the number followed by the suffix from
        /// DescribeNumberSuffix.
        /// </summary>
        private static string _StringifyMessageIndex(int index) => $"{index}{index.DescribeNumberSuffix()}";

        /// <summary>
        /// Unlike the Florey tail, a null organisation becomes an empty section rather than null.
        /// </summary>
        public string GenerateMessageTail(OrganisationIdentity organisation) =>
            MessageRenderer.RenderSections(new[] {organisation?.Name.TrimSafe() ?? ""});

        /// <summary>
        /// When both are present, they are equal if user id and group id both match; otherwise they
        /// are equal only when both are null.
        /// </summary>
        private bool _AreAssigneesTheSame(Assignee other) =>
            Assignee != null && other != null
                ? Assignee.UserId == other.UserId && Assignee.UserGroupId == other.UserGroupId
                : Assignee == other;

        /// <summary>
        /// One message in the sequence, with its send time, the template it came from and the
        /// chosen schedule kind. Every With method returns a copy that keeps Id, so the message
        /// stays identifiable across edits.
        /// </summary>
        public class ScheduledMessage
        {
            public ScheduledMessage(
                string id,
                PatientAdviceMessage message,
                DateTime? sendTime,
                DateTime? smartDelaySendTime,
                ScheduledMessageTemplate messageTemplate,
                SelectedSchedule selectedSchedule)
            {
                Id = id;
                Message = message;
                SendTime = sendTime;
                SmartDelaySendTime = smartDelaySendTime;
                MessageTemplate = messageTemplate;
                SelectedSchedule = selectedSchedule;
            }

            public string Id { get; }
            public PatientAdviceMessage Message { get; }
            public ScheduledMessageTemplate MessageTemplate { get; }
            public DateTime? SendTime { get; }
            /// <summary>
            /// Set to the same value as SendTime when created from a template; WithSendTime changes
            /// SendTime only and leaves this one as it was.
            /// </summary>
            public DateTime? SmartDelaySendTime { get; }

            public SelectedSchedule SelectedSchedule { get; private set; }

            public ScheduledMessage WithMessageBody(string messageBody) =>
                new ScheduledMessage(Id, Message.WithMessageBody(messageBody), SendTime,
                    SmartDelaySendTime, MessageTemplate, SelectedSchedule);

            public ScheduledMessage WithMessageSignoff(string messageSignoff) =>
                new ScheduledMessage(Id,
                    Message.WithMessageSignoff(messageSignoff),
                    SendTime, SmartDelaySendTime, MessageTemplate, SelectedSchedule);

            public ScheduledMessage WithMessageEditState(MessageEditState messageEditState) =>
                new ScheduledMessage(Id, Message.WithMessageEditState(messageEditState), SendTime,
                    SmartDelaySendTime, MessageTemplate, SelectedSchedule);

            public ScheduledMessage WithNewDoc(DocumentTracker documentTracker) =>
                new ScheduledMessage(Id, Message.WithNewDoc(documentTracker), SendTime,
                    SmartDelaySendTime, MessageTemplate, SelectedSchedule);

            public ScheduledMessage WithShouldAllowPatientResponse(bool shouldAllowPatientResponse) => new ScheduledMessage(
                Id, Message.WithShouldAllowPatientResponse(shouldAllowPatientResponse), SendTime,
                SmartDelaySendTime, MessageTemplate, SelectedSchedule);

            public ScheduledMessage WithAdviceLink(PatientAdviceLink link) => new ScheduledMessage(Id,
                Message.WithAdviceLink(link), SendTime, SmartDelaySendTime, MessageTemplate,
                SelectedSchedule);

            public ScheduledMessage WithSendTime(DateTime? sendTime, SelectedSchedule selectedSchedule) => new ScheduledMessage(Id, Message,
                sendTime, SmartDelaySendTime, MessageTemplate, selectedSchedule);

            public ScheduledMessage WithMessageTemplate(ScheduledMessageTemplate messageTemplate) =>
                new ScheduledMessage(Id, Message, SendTime, SmartDelaySendTime, messageTemplate,
                    SelectedSchedule);

            /// <summary>
            /// Compares id, send time, message content and template content; SmartDelaySendTime and
            /// SelectedSchedule are not compared.
            /// </summary>
            public bool AreSameContent(ScheduledMessage other) =>
                other != null && Id == other.Id && SendTime == other.SendTime
                              && Message.AreSameContent(other.Message)
                              && MessageTemplate.AreSameContent(other.MessageTemplate);
        }

        /// <summary>
        /// Each template message is mapped in order, with its index passed to GetInitialSendTime,
        /// and a null out-of-hours delay falls back to now. A message with a send time gets the
        /// Custom schedule and one without gets Now. Each message gets a new GUID string as its id.
        /// </summary>
        private static ImmutableArray<ScheduledMessage> _MapTemplateMessages(
            MultiMessageTemplate template,
            ISystemContext systemContext, DateTime now,
            DateTime? outOfHoursDelayResult)
        {
            var messages = template.MessageTemplates.ToImmutableArray((mt, index) =>
            {
                var sendTime = mt.GetInitialSendTime(now, outOfHoursDelayResult ?? now, index);
                var selectedSchedule = sendTime != null ? SelectedSchedule.Custom : SelectedSchedule.Now;

                return new ScheduledMessage(
                    id: Guid.NewGuid().ToString(),
                    message: PatientAdviceStatus.CreatePatientAdviceMessageFromTemplate(systemContext, mt,
                        template.Id.TryParseInt()),
                    sendTime: sendTime,
                    smartDelaySendTime: sendTime,
                    messageTemplate: mt,
                    selectedSchedule: selectedSchedule
                );
            });

            return messages;
        }

        /// <summary>
        /// With no selected template, only a null other matches; otherwise the template's own
        /// AreSameContent decides.
        /// </summary>
        private bool _AreSelectedMultiTemplateSame(MultiMessageTemplate other) =>
            SelectedMessageTemplate != null
                ? SelectedMessageTemplate.AreSameContent(other)
                : other == null;
    }
}
