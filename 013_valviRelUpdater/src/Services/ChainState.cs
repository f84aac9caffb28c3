/*
 * Snapshot of whether the chain is running and of its installed path. A null or empty path both
 * count as not installed.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services
{
    public class ChainState
    {
        public ChainState(bool isRunning, string installedFilePath)
        {
            IsRunning = isRunning;
            InstalledFilePath = installedFilePath;
        }

        public bool IsRunning { get; }
        public string InstalledFilePath { get; }
        public bool IsInstalled => !InstalledFilePath.IsNullOrEmpty();
    }
}
