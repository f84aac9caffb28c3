/*
 * Immutable report of one install progress step: its kind, the file download progress and an error
 * text, each set once by the constructor.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services
{
    public class InstallProgress
    {
        public InstallProgress(InstallProgressType type, FileProgress downloadProgress, string error)
        {
            Type = type;
            DownloadProgress = downloadProgress;
            Error = error;
        }

        public InstallProgressType Type { get; }
        public FileProgress DownloadProgress { get; }
        public string Error { get; }
    }
}
