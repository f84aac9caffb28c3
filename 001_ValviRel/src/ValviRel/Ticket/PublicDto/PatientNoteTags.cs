/*
 * Names a patient by external identity within an optional organisation, with an optional list of
 * thread item ids.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientNoteTags
    {
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
        public int? OrganisationId { get; set; }
        public ImmutableArray<string>? PatientThreadItemIds { get; set; }
    }
}
