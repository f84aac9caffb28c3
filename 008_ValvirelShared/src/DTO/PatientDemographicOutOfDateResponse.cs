/*
 * Returns demographic sync results for one organisation. Each update carries a patient identity
 * plus an optional new mobile number, a message cancellation type and a clinical system. Both the
 * organisation id and the list are nullable, so Required rejects them when missing.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    public class PatientDemographicSyncWorkResult
    {
        [Required]
        public int? ValviRelOrgId { get; set; }
        [Required]
        public ImmutableArray<PatientDemographicUpdate>? PatientDemographicUpdates { get; set; }
    }

    public class PatientDemographicUpdate
    {
        [Required]
        public PatientExternalIdentityDto PatientIdentity { get; set; }
        public string MobileNumber { get; set; }
        public CancelMessagesType? CancelMessagesType { get; set; }
        public PrincipalSystemConnectionType? ClinicalSystem { get; set; }
    }
}
