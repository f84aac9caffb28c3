/*
 * Base for thread message payloads, each subclass fixing its own content Type.
 */
namespace Valvirel.Ticket.PublicDto
{
    public abstract class PatientThreadContent
    {
        public abstract PatientThreadContentType Type { get; }
    }
}
