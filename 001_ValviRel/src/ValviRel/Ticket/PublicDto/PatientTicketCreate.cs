/*
 * Request to create a ticket for one patient in an organisation, with note segments and an
 * assignee; every field is nullable.
 */
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto {
    public class PatientTicketCreate {
        public int? OrganisationId    { get; set; }
        public valviRel.Shared.DTO.PatientExternalIdentityDto? PatientId { get; set; }
        public NoteSegments? Segments { get; set; }
        public PatientThreadAssignee? Assignee { get; set; }
    }
}
