/*
 * Requests one patient's tickets, named by external identity, within an optional organisation.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketsForPatientRequest
    {
        public int? OrganisationId { get; set; }
        public PatientExternalIdentityDto Patient { get; set; }
    }
}
