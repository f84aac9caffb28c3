/*
 * A thread item wrapping email content. It sorts by scheduled delivery time when one is set and by
 * creation time otherwise. It shows the sender's name, and it summarises as a single text segment
 * holding the message body.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadEmail : PatientThreadItem<PatientThreadContentEmail>
    {
        public PatientThreadEmail(
            string serverId,
            DateTimeOffset createdAt,
            PatientThreadContentEmail message,
            bool isFromScribeConsultation = false) : base(serverId, createdAt, message, isFromScribeConsultation)
        {
        }

        /// <summary>
        /// Example: created at 09:00 and scheduled for 14:00, the item sorts at 14:00; with no
        /// schedule it sorts at 09:00.
        /// </summary>
        public override DateTimeOffset DisplayOrderDate => Message.DeliveryScheduledFor ?? CreatedAt;

        /// <summary>
        /// The null-conditional gives null when there is no sender instead of throwing.
        /// </summary>
        public override string GetSenderDisplay() => Message.SentBy?.Name;

        /// <summary>
        /// The body becomes one text segment, with no splitting or trimming here.
        /// </summary>
        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary()
        {
            return ImmutableArray.Create(
                (NoteSegment)new NoteTextSegment(Message.MessageBody)
            );
        }

        /// <summary>
        /// Returns a new item with updated content. The scribe-consultation flag is carried over.
        /// </summary>
        public PatientThreadEmail WithWriteToRecordStatus(PatientThreadContentMessage.MedicalRecordWriteStatus status)
        {
            return new PatientThreadEmail(ServerId, CreatedAt, Message.WithWriteToRecordStatus(status), IsFromScribeConsultation);
        }
    }
}
