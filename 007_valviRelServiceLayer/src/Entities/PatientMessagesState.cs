/*
 * Holds a fixed snapshot of the state around sending patient messages. It carries validations,
 * consent, the selected template, any scheduled messages, tail text, the assignee, code
 * descriptions, the out-of-hours delay result and the organisation name. Values are set at
 * construction. The button status is private and handed out only through GetButtonStatus, which
 * tags it with the caller's app origin first, as PatientFloreyState does.
 */
using System.Collections.Immutable;
using valviRel.Desktop.Shared.MessageValidation;
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientMessagesState
    {
        private readonly AdviceButtonStatus _buttonStatus;

        public PatientMessagesState(
            AdviceButtonStatus buttonStatus,
            MessageValidations<MessagesValidity> validations,
            CommunicationConsent communicationConsent,
            MessageTemplate selectedMessageTemplate,
            ImmutableArray<AdviceMessage> scheduledMessages,
            string messageTail,
            Assignee assignee,
            ImmutableArray<string> codeDescriptions,
            OutOfHoursDelayResult outOfHoursDelayResult,
            string organisationName
        )
        {
            _buttonStatus = buttonStatus;
            Validations = validations;
            CommunicationConsent = communicationConsent;
            SelectedMessageTemplate = selectedMessageTemplate;
            ScheduledMessages = scheduledMessages;
            MessageTail = messageTail;
            Assignee = assignee;
            CodeDescriptions = codeDescriptions;
            OutOfHoursDelayResult = outOfHoursDelayResult;
            OrganisationName = organisationName;
        }

        /// <summary>
        /// Sets Origin on the one stored status object and returns it, so the result carries the
        /// origin of the latest call.
        /// </summary>
        public AdviceButtonStatus GetButtonStatus(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _buttonStatus.Origin = appOrigin;
            return _buttonStatus;
        }

        public MessageValidations<MessagesValidity> Validations { get; }
        public CommunicationConsent CommunicationConsent { get; }
        public MessageTemplate SelectedMessageTemplate { get; }
        /// <summary>
        /// Messages already scheduled, in the order the caller supplied them.
        /// </summary>
        public ImmutableArray<AdviceMessage> ScheduledMessages { get; }
        public string MessageTail { get; }
        public Assignee Assignee { get; }
        public ImmutableArray<string> CodeDescriptions { get; }
        public OutOfHoursDelayResult OutOfHoursDelayResult { get; }
        public string OrganisationName { get; }
    }
}
