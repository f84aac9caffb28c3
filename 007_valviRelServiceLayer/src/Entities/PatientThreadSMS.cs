/*
 * Represents an SMS in a patient thread; its content holds the sender, body, delivery state,
 * schedule, number and medical-record write status. The write status is changed by copying: both
 * the item and the content rebuild themselves with only the status replaced.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadSMS : PatientThreadItem<PatientThreadContentSMS>
    {
        public PatientThreadSMS(string serverId, DateTimeOffset createdAt, PatientThreadContentSMS message, bool isFromScribeConsultation = false)
            : base(serverId, createdAt, message, isFromScribeConsultation)
        {
        }

        /// <summary>
        /// A scheduled SMS sorts by when it is due to go out rather than when it was created; one
        /// created at 09:00 and scheduled for 17:00 has a display order date of 17:00.
        /// </summary>
        public override DateTimeOffset DisplayOrderDate => Message.DeliveryScheduledFor ?? CreatedAt;

        /// <summary>
        /// Returns null when there is no SentBy user.
        /// </summary>
        public override string GetSenderDisplay() => Message.SentBy?.Name;

        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary() => ImmutableArray.Create<NoteSegment>(new NoteTextSegment(Message.MessageBody));

        /// <summary>
        /// The scribe-consultation flag is carried over to the copy.
        /// </summary>
        public PatientThreadSMS WithWriteToRecordStatus(PatientThreadContentMessage.MedicalRecordWriteStatus status)
        {
            return new PatientThreadSMS(
                ServerId,
                CreatedAt,
                Message.WithWriteToRecordStatus(status),
                isFromScribeConsultation: IsFromScribeConsultation
            );
        }
    }

    public class PatientThreadContentSMS : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.SMS;

        public PatientThreadContentSMS(PatientThreadUser sentBy, string messageBody, MessageDeliveryStatus deliveryStatus, DateTimeOffset? deliveryStatusUpdatedAt, DateTimeOffset? deliveryScheduledFor, string mobileNumber, MedicalRecordWriteStatus writeStatus)
            : base(sentBy, messageBody, deliveryStatus, deliveryStatusUpdatedAt, deliveryScheduledFor, writeStatus)
        {
            MobileNumber = mobileNumber;
        }

        public string MobileNumber { get; }

        /// <summary>
        /// Every other field is passed through unchanged, and the original content object is left
        /// as it was.
        /// </summary>
        public PatientThreadContentSMS WithWriteToRecordStatus(PatientThreadContentMessage.MedicalRecordWriteStatus status)
        {
            return new PatientThreadContentSMS(
                SentBy,
                MessageBody,
                DeliveryStatus,
                DeliveryStatusUpdatedAt,
                DeliveryScheduledFor,
                MobileNumber,
                status
            );
        }
    }
}
