/*
 * Enumerates the stages an update progress entry can report, starting from None.
 */
namespace valviRel.Updater
{
    public enum ProgressType
    {
        None,
        GatheringInfo,
        UpToDate,
        RemoveInstallers,
        DownloadConfiguration,
        DownloadProgress,
        InstallingChain,
        UpdatingChain
    }
}
