/*
 * Looks up patient details for a list of external identities. The organisation is fixed in the
 * constructor, and the required list is set afterwards.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientsDetailsByExternalIdsRequest
    {
        public PatientsDetailsByExternalIdsRequest(int? organisationId)
        {
            OrganisationId = organisationId;
        }

        public int? OrganisationId { get; }
        [Required]
        public ImmutableArray<PatientExternalIdentityDto>? PatientsToLookup { get; set; }
    }
}
