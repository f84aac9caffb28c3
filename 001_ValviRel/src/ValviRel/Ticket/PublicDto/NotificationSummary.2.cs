/*
 * Read-only summary of one notification: the note id, its content type and a free-text extended
 * type, all fixed at construction.
 */
using Valvirel.Ticket.PublicDto;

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
