/*
 * Holds email content for a patient thread: it adds the recipient address to the shared message
 * fields and reports its content type as PatientEmail. Every value is read-only, so
 * WithWriteToRecordStatus builds a copy rather than editing in place.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadContentEmail : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientEmail;

        public PatientThreadContentEmail(
            PatientThreadUser sentBy,
            string messageBody,
            MessageDeliveryStatus deliveryStatus,
            DateTimeOffset? deliveryStatusUpdatedAt,
            DateTimeOffset? deliveryScheduledFor,
            string emailAddress,
            MedicalRecordWriteStatus writeStatus)
            : base(
                sentBy,
                messageBody,
                deliveryStatus,
                deliveryStatusUpdatedAt,
                deliveryScheduledFor,
                writeStatus
            )
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; }

        /// <summary>
        /// Copies every field, EmailAddress included, and swaps only the write status; the original
        /// stays unchanged.
        /// </summary>
        public PatientThreadContentEmail WithWriteToRecordStatus(MedicalRecordWriteStatus status)
        {
            return new PatientThreadContentEmail(
                SentBy,
                MessageBody,
                DeliveryStatus,
                DeliveryStatusUpdatedAt,
                DeliveryScheduledFor,
                EmailAddress,
                status
            );
        }
    }
}
