/*
 * A base that carries a nullable organisation id, extended with the patient identities whose
 * demographics should be checked.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    public class SyncWorkDto
    {
        public int? ValviRelOrgId { get; set; }
    }

    public class PatientDemographicsSyncWork: SyncWorkDto
    {
       public ImmutableArray<PatientExternalIdentityDto>? PatientDemographicsToCheck { get; set; }
    }
}
