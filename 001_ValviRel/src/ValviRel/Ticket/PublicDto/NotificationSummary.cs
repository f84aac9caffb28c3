/*
 * Immutable summary of a note notification: the note id, its content type enum and a free-form
 * ExtendedType string, all set at construction.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class NotificationSummary
    {
        public NotificationSummary(string noteId, PatientThreadContentType type, string extendedType)
        {
            NoteId = noteId;
            Type = type;
            ExtendedType = extendedType;
        }

        public string NoteId { get; }
        public PatientThreadContentType Type { get; }

        public string ExtendedType { get; }
    }
}
