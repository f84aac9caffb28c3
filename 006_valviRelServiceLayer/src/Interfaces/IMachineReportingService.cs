/*
 * Reports machine state for a given chain VersionPath.
 */
using valviRel.ServiceLayer.Services;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IMachineReportingService
    {
        void ReportMachineState(VersionPath chainVersionPath);
    }
}
