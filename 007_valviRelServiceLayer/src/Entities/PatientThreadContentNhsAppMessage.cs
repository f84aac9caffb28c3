/*
 * Holds NHS App message content: it adds no fields to the base and only fixes its content type as
 * NhsAppMessage. WithWriteToRecordStatus copies the sender, body, delivery status and both times
 * into a new instance with the given write status, leaving the original untouched.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadContentNhsAppMessage : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.NhsAppMessage;

        public PatientThreadContentNhsAppMessage(
            PatientThreadUser sentBy,
            string messageBody,
            MessageDeliveryStatus deliveryStatus,
            DateTimeOffset? deliveryStatusUpdatedAt,
            DateTimeOffset? deliveryScheduledFor,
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
        }

        public PatientThreadContentNhsAppMessage WithWriteToRecordStatus(MedicalRecordWriteStatus status)
        {
            return new PatientThreadContentNhsAppMessage(
                SentBy,
                MessageBody,
                DeliveryStatus,
                DeliveryStatusUpdatedAt,
                DeliveryScheduledFor,
                status
            );
        }
    }
}
