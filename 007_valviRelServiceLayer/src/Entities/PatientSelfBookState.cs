/*
 * Captures a patient self-booking message as it is being composed. It holds validation results and
 * consent, and the message split into body, generated links, sign-off and tail. It also holds slot
 * and clinician choices, send times and an optional availability window. Every value except the
 * button status is a read-only property set once in the constructor. The button status is held
 * privately and is reached only through GetButtonStatus, which stamps the caller's app origin on
 * it before returning it.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;

#pragma warning disable 809

namespace valviRel.ServiceLayer.Entities
{
    public class PatientSelfBookState
    {
        /// <summary>
        /// This one object is handed to every caller of GetButtonStatus, and each call overwrites
        /// its Origin, so the last caller's origin wins.
        /// </summary>
        private readonly AdviceButtonStatus _buttonStatus;

        public PatientSelfBookState(
            AdviceButtonStatus buttonStatus,
            MessageValidations<MessageValidity> validations,
            CommunicationConsent communicationConsent,
            string messageBody,
            string messageGeneratedLinks,
            string messageSignOff,
            string messageTail,
            bool isTelephone,
            string selectedSlotType,
            int linkExpiryInDays,
            bool? isSpecificClinicianEnabled,
            DateTime? sendTime,
            DateTime? smartDelaySendTime,
            SelectedSchedule selectedSchedule,
            string selectedTargetOdsName,
            ImmutableArray<ImmutableArray<string>>? selectedClinicianName,
            (DateTimeOffset, DateTimeOffset)? availabilityRestriction)
        {
            _buttonStatus = buttonStatus;
            
            this.Validations = validations;
            this.CommunicationConsent = communicationConsent;
            this.MessageBody = messageBody;
            this.MessageGeneratedLinks = messageGeneratedLinks;
            this.MessageSignOff = messageSignOff;
            this.MessageTail = messageTail;
            this.IsTelephone = isTelephone;
            this.SelectedSlotType = selectedSlotType;
            this.LinkExpiryInDays = linkExpiryInDays;
            this.IsSpecificClinicianEnabled = isSpecificClinicianEnabled;
            this.SendTime = sendTime;
            this.SmartDelaySendTime = smartDelaySendTime;
            this.SelectedSchedule = selectedSchedule;
            this.SelectedTargetOdsName = selectedTargetOdsName;
            // Stored as ClinicianNames; the nullable wrapper keeps "no names supplied" (null)
            // apart from an empty outer array.
            this.ClinicianNames = selectedClinicianName;
            this.AvailabilityRestriction = availabilityRestriction;
        }

        /// <summary>
        /// Sets Origin on the stored status and returns that same object, so references returned by
        /// earlier calls also see the new origin.
        /// </summary>
        public AdviceButtonStatus GetButtonStatus(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _buttonStatus.Origin = appOrigin;
            return _buttonStatus;
        }

        public MessageValidations<MessageValidity> Validations { get; }
        public CommunicationConsent CommunicationConsent { get; }
        public string MessageBody { get; }
        public string MessageGeneratedLinks { get; }
        public string MessageSignOff { get; }
        public string MessageTail { get; }
        public bool IsTelephone { get; }
        public string SelectedSlotType { get; }
        public int LinkExpiryInDays { get; }
        public bool? IsSpecificClinicianEnabled { get; }
        /// <summary>
        /// The tuple elements are named from and to here, while the constructor takes an unnamed
        /// tuple; the names apply only when the property is read.
        /// </summary>
        public (DateTimeOffset from, DateTimeOffset to)? AvailabilityRestriction { get; }
        public DateTime? SendTime { get; }
        public DateTime? SmartDelaySendTime { get; }
        public SelectedSchedule SelectedSchedule { get; }
        public string SelectedTargetOdsName { get; }
        public ImmutableArray<ImmutableArray<string>>? ClinicianNames { get; }
    }
}
