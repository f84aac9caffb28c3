/*
 * Lists the outcomes GetVersionAction can choose for the updater's next step.
 */
namespace valviRel.Updater.Services
{
    public enum VersionStateAction
    {
        NonePossible,
        DeleteDirectories,
        DownloadLatestInstaller,
        RunInstallerFirstTime,
        RunInstallerUpdate,
        UpToDate
    }
}
