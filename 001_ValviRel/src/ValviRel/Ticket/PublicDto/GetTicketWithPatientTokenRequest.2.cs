/*
 * Requests one ticket for a patient given by token; the ticket identity and token are required,
 * the organisation optional.
 */
using System.ComponentModel.DataAnnotations;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketWithPatientTokenRequest
    {
        public int? OrganisationId { get; set; }

        [Required]
        public TicketIdentity TicketIdentity { get; set; }

        [Required]
        public string PatientToken { get; set; }
    }
}
