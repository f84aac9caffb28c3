/*
 * Abstract base for requests that match a ticket by identity and latest token in an optional
 * organisation. Its two subclasses name the patient either by external identity or by a required
 * token.
 */
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public abstract class PatientThreadMatchTicket
    {
        public int? OrganisationId { get; set; }
        public TicketIdentity TicketIdentity { get; set; }
        public string LatestToken { get; set; }
    }

    public class PatientThreadMatchTicketWithExternalIdentity : PatientThreadMatchTicket
    {
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    }

    public class PatientThreadMatchTicketWithToken : PatientThreadMatchTicket
    {
        [Required]
        public string PatientToken { get; set; }
    }
}
