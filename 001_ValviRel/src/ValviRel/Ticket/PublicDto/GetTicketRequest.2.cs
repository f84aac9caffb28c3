/*
 * Requests one ticket by its required identity, with an optional organisation id and patient
 * external identity.
 */
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketRequest
    {
        public int? OrganisationId { get; set; }
        public PatientExternalIdentityDto Patient { get; set; }

        [Required]
        public TicketIdentity TicketIdentity { get; set; }
    }
}
