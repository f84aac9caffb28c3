/*
 * Request for a patient's tickets; both the patient identity and the organisation id may be null.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketsForPatientRequest
    {
        public PatientExternalIdentityDto Patient { get; set; }
        public int? OrganisationId { get; set; }
    }
}
