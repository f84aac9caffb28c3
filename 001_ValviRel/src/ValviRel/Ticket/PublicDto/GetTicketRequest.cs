/*
 * Single-ticket lookup: validation requires TicketIdentity, while the organisation id and patient
 * identity may be left null.
 */
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketRequest
    {
        public int? OrganisationId { get; set; }
        [Required]
        public TicketIdentity TicketIdentity { get; set; }
        public PatientExternalIdentityDto Patient { get; set; }
    }
}
