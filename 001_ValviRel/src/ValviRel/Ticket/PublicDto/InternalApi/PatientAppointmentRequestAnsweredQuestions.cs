/*
 * Holds the question-and-answer pairs, attachment ids and attachment events attached to a patient
 * appointment request.
 */
using System.Collections.Generic;

namespace Valvirel.Ticket.PublicDto.InternalApi
{
    public class PatientAppointmentRequestAnsweredQuestions
    {
        public IReadOnlyCollection<PatientRequestAnsweredQuestion> Questions { get; set; }
        public IReadOnlyCollection<string> AttachmentIds { get; set; }
        public IReadOnlyCollection<AttachmentEvent> AttachmentEvents { get; set; }
    }

    public class PatientRequestAnsweredQuestion
    {
        public required string Question { get; set; }
        /// <summary>
        /// Nullable, so a question can be recorded without an answer.
        /// </summary>
        public string? Answer { get; set; }
    }

    public class AttachmentEvent
    {
        /// <summary>
        /// Identifies the attachment this event concerns.
        /// </summary>
        public required string AttachmentId { get; set; }
        public int UserId { get; set; }
        public System.DateTimeOffset TimeStampUtc { get; set; }
        public required string Reason { get; set; }
        /// <summary>
        /// A plain flag carried with each event; nothing here removes the attachment.
        /// </summary>
        public bool SoftDeleted { get; set; }
    }
}
