/*
 * Thread item type that binds PatientThreadItem to generic note content.
 */
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadGenericNote: PatientThreadItem<PatientThreadGenericNoteContent> { }
}
