/*
 * Carries the same fields as the note-typing message: an optional organisation id, the patient and
 * the ticket identity.
 */
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Desktop.PublicDto
{
    public class ThreadActiveSend
    {
        public int? OrganisationId { get; set; }

        public PatientThreadPatientId Patient { get; set; }

        public TicketIdentity TicketIdentity { get; set; }
    }
}
