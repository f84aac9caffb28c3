/*
 * Patient note tag requests: one identifies the patient by external identity, the other by a
 * token, which validation requires along with OrganisationId. A null PatientThreadItemIds stays
 * distinct from an empty list.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientNoteTags
    {
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
        public int? OrganisationId { get; set; }
        public ImmutableArray<string>? PatientThreadItemIds { get; set; }
    }

    public class PatientNoteTagsWithTokenRequest
    {
        [Required] public int? OrganisationId { get; set; }
        [Required] public string PatientToken { get; set; }
        public ImmutableArray<string>? PatientThreadItemIds { get; set; }
    }
}
