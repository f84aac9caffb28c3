/*
 * Declares two asynchronous notifications telling a desktop client that GP clinical system work is
 * ready: writing to a record or fetching demographics.
 */
using System.Threading.Tasks;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public interface IGpClinicalSystemPracticeHubDesktop
    {
        Task NotifyWriteToRecordWorkAvailable(WriteToRecordWorkAvailable writeToRecordWork);
        Task NotifyFetchDemographicsWorkAvailable(FetchDemographicsWorkAvailable fetchDemographicsWork);
    }
}
