/*
 * A write-to-record event that also records whether the write succeeded.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadWriteToRecordAttemptEvent : PatientThreadWriteToRecordEvent
    {
        public bool WriteSuccess { get; set; }
    }
}
