/*
 * Token-based request for a patient's tickets; unlike the identity-based request, it requires the
 * organisation id.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketsForPatientWithTokenRequest
    {
        [Required]
        public int? OrganisationId { get; set; }

        [Required]
        public string PatientToken { get; set; }
    }
}
