/*
 * A unit of demographics-fetch work: the organisation, a request id and the patient's external
 * identity.
 */
using valviRel.Shared.DTO;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public class FetchDemographicsWork
    {
        public int? OrganisationId { get; set; }

        // Request guid
        public string RequestId { get; set; }

        public PatientExternalIdentityDto Patient { get; set; }
    }
}
