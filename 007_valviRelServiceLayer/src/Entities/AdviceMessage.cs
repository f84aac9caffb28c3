/*
 * Holds one advice message as a plain data object. The constructor takes every part of the
 * message: the generated header, body, generated links, sign-off, tail and title. It also takes
 * the message's validation results, attachments, patient information link, send timing, schedule
 * and ordering, and stores each in a property. Every property is read-only after construction
 * except SelectedSchedule, which callers can replace later.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.Patient;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class AdviceMessage
    {
        /// <summary>
        /// Assigns each argument unchanged. No argument is checked, so null strings or a default
        /// ImmutableArray are stored exactly as passed.
        /// </summary>
        public AdviceMessage(
            string id,
            MessageValidations<MessageValidity> validations,
            string messageGeneratedHeader,
            string messageBody,
            string messageGeneratedLinks,
            string messageSignoff,
            string messageTail,
            string title,
            bool shouldAllowPatientResponse,
            DateTime? sendDateTime,
            DateTime? smartDelaySendTime,
            int order,
            PatientInformationLink link,
            SelectedSchedule selectedSchedule,
            ImmutableArray<Attachment> attachments)
        {
            Id = id;
            Validations = validations;
            MessageGeneratedHeader = messageGeneratedHeader;
            MessageBody = messageBody;
            MessageGeneratedLinks = messageGeneratedLinks;
            MessageSignoff = messageSignoff;
            MessageTail = messageTail;
            Title = title;
            ShouldAllowPatientResponse = shouldAllowPatientResponse;
            SendDateTime = sendDateTime;
            SmartDelaySendTime = smartDelaySendTime;
            Order = order;
            Link = link;
            SelectedSchedule = selectedSchedule;
            Attachments = attachments;
        }

        public string Id { get; }
        public MessageValidations<MessageValidity> Validations { get; }
        public string MessageGeneratedHeader { get; }
        public string MessageBody { get; }
        public string MessageGeneratedLinks { get; }
        public string MessageSignoff { get; }
        public string MessageTail { get; }
        public string Title { get; }
        public ImmutableArray<Attachment> Attachments { get; }
        public PatientInformationLink Link { get; }
        public bool ShouldAllowPatientResponse { get; }
        /// <summary>
        /// Both send times are nullable and are stored independently; nothing in this class relates
        /// one to the other.
        /// </summary>
        public DateTime? SendDateTime { get; }
        public DateTime? SmartDelaySendTime { get; }
        /// <summary>
        /// This is the only settable property, so the schedule can be swapped on an existing
        /// instance while every other part stays fixed.
        /// </summary>
        public SelectedSchedule SelectedSchedule { get; set; }
        /// <summary>
        /// The caller supplies this position value; nothing here enforces its range or uniqueness.
        /// </summary>
        public int Order { get; }
    }
}
