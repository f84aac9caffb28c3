/*
 * Request to add a note to the ticket named by TicketIdentity, for one patient and organisation,
 * with its segments.
 */
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto {
    public class PatientTicketNoteCreate {
        public int? OrganisationId    { get; set; }
        public valviRel.Shared.DTO.PatientExternalIdentityDto? PatientId { get; set; }
        public TicketIdentity? TicketIdentity { get; set; }
        public NoteSegments? Segments { get; set; }
    }
}
