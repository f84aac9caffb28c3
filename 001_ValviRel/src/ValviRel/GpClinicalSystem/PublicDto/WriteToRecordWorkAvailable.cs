/*
 * Adds nothing to SyncWorkDto; the type alone marks write-to-record work as available.
 */
using valviRel.Shared.DTO;

namespace valviRel.GpClinicalSystem.PublicDto
{
    public class WriteToRecordWorkAvailable : SyncWorkDto
    {
    }
}
