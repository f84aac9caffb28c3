/*
 * A thread item wrapping NHS App message content, built like the email item. It sorts by scheduled
 * delivery time when one is set and by creation time otherwise. It shows the sender's name and
 * summarises as one text segment of the body.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadNhsAppMessage : PatientThreadItem<PatientThreadContentNhsAppMessage>
    {
        public PatientThreadNhsAppMessage(
            string serverId,
            DateTimeOffset createdAt,
            PatientThreadContentNhsAppMessage message,
            bool isFromScribeConsultation = false) : base(serverId, createdAt, message, isFromScribeConsultation)
        {
        }

        /// <summary>
        /// Scheduled messages sort by when they go out, not when they were created. A null
        /// DeliveryScheduledFor falls back to CreatedAt.
        /// </summary>
        public override DateTimeOffset DisplayOrderDate => Message.DeliveryScheduledFor ?? CreatedAt;

        /// <summary>
        /// Null when there is no sender, thanks to the null-conditional.
        /// </summary>
        public override string GetSenderDisplay() => Message.SentBy?.Name;

        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary()
        {
            return ImmutableArray.Create(
                (NoteSegment)new NoteTextSegment(Message.MessageBody)
            );
        }

        /// <summary>
        /// Returns a new item, because the item and its content are immutable. The
        /// scribe-consultation flag is carried over from this item.
        /// </summary>
        public PatientThreadNhsAppMessage WithWriteToRecordStatus(PatientThreadContentMessage.MedicalRecordWriteStatus status)
        {
            return new PatientThreadNhsAppMessage(ServerId, CreatedAt, Message.WithWriteToRecordStatus(status), IsFromScribeConsultation);
        }
    }
}
