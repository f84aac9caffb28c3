/*
 * Names the chain, updater and launcher processes, executables and directories. The chain and
 * updater process names are their executable names without the ".exe" extension, e.g.
 * "valviRel.Host".
 */
namespace valviRel.Shared.Constants
{
    public static class ValvirelSystemConstants
    {
        public const string ChainExe = "valviRel.Host.exe";
        public const string UpdaterExe = "valviRel.Updater.exe";

        public const string ChainProcessName = "valviRel.Host";
        public const string UpdaterProcessName = "valviRel.Updater";
        public const string LauncherProcessName = "valviRel.Launcher";

        public const string ChainDirectoryName = "valviRel";
        public const string UpdaterDirectoryName = "valviRel Updater";
        public const string UpdaterDownloadDirectoryName = "valviRel Updater Download";
    }
}
