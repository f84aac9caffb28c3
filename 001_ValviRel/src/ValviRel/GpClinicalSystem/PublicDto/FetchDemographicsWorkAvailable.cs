/*
 * Adds nothing to SyncWorkDto; the type alone marks demographics work as available.
 */
using valviRel.Shared.DTO;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public class FetchDemographicsWorkAvailable : SyncWorkDto
    {
    }
}
