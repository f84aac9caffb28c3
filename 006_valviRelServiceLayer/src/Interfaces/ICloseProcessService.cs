/*
 * Closes updater or chain processes, either from a given ImmutableArray of ProcessInfo or by
 * process name, and reports success as a bool.
 */
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface ICloseProcessService
    {
        bool CloseUpdaterProcesses(ImmutableArray<ProcessInfo> processes);

        bool CloseAllUpdaterProcesses(string updaterProcessName);

        bool CloseAllChainProcesses(string chainProcessName);

        bool CloseChainProcesses(ImmutableArray<ProcessInfo> processes);
    }
}
