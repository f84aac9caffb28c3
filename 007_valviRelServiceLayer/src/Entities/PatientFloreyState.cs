/*
 * Holds a fixed snapshot of the state around a Florey. It carries the validations, consent, the
 * chosen template, the message text, scheduling options, delay state, code descriptions, the
 * enrolment check result and the assignee. The constructor sets every value once, and get-only
 * properties expose them. The button status is the exception: it is private and handed out only
 * through GetButtonStatus, which first writes the caller's app origin onto it.
 */
using System;
using System.Collections.Immutable;
using valviRel.Desktop.Shared.MessageValidation;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientFloreyState
    {
        /// <summary>
        /// Reached only through GetButtonStatus, so the Origin it carries is whatever the most
        /// recent call wrote.
        /// </summary>
        private readonly AdviceButtonStatus _buttonStatus;

        /// <summary>
        /// Stores each argument as given with no checks, so null strings or a null template pass
        /// straight through to the properties.
        /// </summary>
        public PatientFloreyState(
            AdviceButtonStatus buttonStatus,
            MessageValidations<MessageValidity> validations,
            CommunicationConsent communicationConsent,
            FloreyTemplate selectedFloreyTemplate,
            string messageGeneratedHeader,
            string messageBody,
            string messageSignoff,
            string messageGeneratedLinks,
            string messageTail,
            bool canScheduleFlorey,
            ImmutableArray<DateTime> scheduleTimes,
            DelayState delayState,
            ImmutableArray<string> codeDescriptions,
            SelectedSchedule selectedSchedule,
            FloreyCanEnrolResult floreyCanEnrolResult,
            Assignee assignee
        )
        {
            _buttonStatus = buttonStatus;
            Validations = validations;
            CommunicationConsent = communicationConsent;
            SelectedFloreyTemplate = selectedFloreyTemplate;
            MessageGeneratedHeader = messageGeneratedHeader;
            MessageBody = messageBody;
            MessageGeneratedLinks = messageGeneratedLinks;
            MessageSignoff = messageSignoff;
            MessageTail = messageTail;
            CanScheduleFlorey = canScheduleFlorey;
            ScheduleTimes = scheduleTimes;
            SelectedSchedule = selectedSchedule;
            DelayState = delayState;
            CodeDescriptions = codeDescriptions;
            FloreyCanEnrolResult = floreyCanEnrolResult;
            Assignee = assignee;
        }

        /// <summary>
        /// Writes appOrigin onto the stored status and returns that same object, so the result is
        /// tagged with this caller's origin. A later call with another origin retags the object
        /// that earlier callers hold.
        /// </summary>
        public AdviceButtonStatus GetButtonStatus(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _buttonStatus.Origin = appOrigin;
            return _buttonStatus;
        }
        public MessageValidations<MessageValidity> Validations { get; }
        public CommunicationConsent CommunicationConsent { get; }
        public FloreyTemplate SelectedFloreyTemplate { get; }
        /// <summary>
        /// The message text is kept in parts: generated header, body, sign-off, generated links and
        /// tail. This class never joins them.
        /// </summary>
        public string MessageGeneratedHeader { get; }
        public string MessageBody { get; }
        public string MessageSignoff { get; }
        public string MessageGeneratedLinks { get; }
        public string MessageTail { get; }
        public FloreyCanEnrolResult FloreyCanEnrolResult { get; }
        /// <summary>
        /// CanScheduleFlorey and ScheduleTimes are stored independently; nothing here ties the
        /// presence of times to whether scheduling is allowed.
        /// </summary>
        public bool CanScheduleFlorey { get; }
        public ImmutableArray<DateTime> ScheduleTimes { get; }
        public DelayState DelayState { get; }
        public SelectedSchedule SelectedSchedule { get; }
        public ImmutableArray<string> CodeDescriptions { get; }
        public Assignee Assignee { get; }
    }
}
