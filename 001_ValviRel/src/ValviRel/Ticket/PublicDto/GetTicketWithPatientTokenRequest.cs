/*
 * Ticket lookup by patient token; validation requires both TicketIdentity and PatientToken, while
 * OrganisationId stays optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketWithPatientTokenRequest
    {
        public int? OrganisationId { get; set; }
        [Required]
        public TicketIdentity TicketIdentity { get; set; }
        [Required]
        public string PatientToken {get;set;}
    }
}
