/*
 * Abstract base for sent-message content in a patient thread. It holds the sender, the body, the
 * delivery status and when it last changed, an optional scheduled send time and the record write
 * status. Subclasses fix their content type and rebuild themselves to change the write status,
 * because all fields are read-only.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public abstract class PatientThreadContentMessage : PatientThreadContent
    {
        /// <summary>
        /// Unknown is 0, so a default-initialised value reads as Unknown rather than as a real
        /// delivery state.
        /// </summary>
        public enum MessageDeliveryStatus
        {
            Unknown = 0,
            Scheduled = 1,
            Sending = 2,
            Cancelled = 3,
            Sent = 4,
            Delivered = 5,
            Failed = 6
        }

        /// <summary>
        /// As with delivery status, 0 is Unknown, so only an explicit value marks Success or
        /// Failed.
        /// </summary>
        public enum MedicalRecordWriteStatus
        {
            Unknown = 0,
            Success = 1,
            Failed = 2
        }

        protected PatientThreadContentMessage(
            PatientThreadUser sentBy,
            string messageBody,
            MessageDeliveryStatus deliveryStatus,
            DateTimeOffset? deliveryStatusUpdatedAt,
            DateTimeOffset? deliveryScheduledFor,
            MedicalRecordWriteStatus writeStatus)
        {
            this.SentBy = sentBy;
            this.MessageBody = messageBody;
            this.DeliveryStatus = deliveryStatus;
            this.DeliveryStatusUpdatedAt = deliveryStatusUpdatedAt;
            this.DeliveryScheduledFor = deliveryScheduledFor;
            this.WriteStatus = writeStatus;
        }

        /// <summary>
        /// Depends only on a send time being present, whatever DeliveryStatus says; status
        /// Scheduled with no time gives false.
        /// </summary>
        public bool IsScheduled() => DeliveryScheduledFor.HasValue;
        public PatientThreadUser SentBy { get; }
        public string MessageBody { get; }
        public MessageDeliveryStatus DeliveryStatus { get; }
        public DateTimeOffset? DeliveryStatusUpdatedAt { get; }
        public DateTimeOffset? DeliveryScheduledFor { get; }
        public MedicalRecordWriteStatus WriteStatus { get; }
    }
}
