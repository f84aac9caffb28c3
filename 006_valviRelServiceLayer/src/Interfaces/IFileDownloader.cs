/*
 * Downloads a URL to a file path with progress callbacks, and can cancel downloads that are in
 * progress.
 */
using Valvirel.Library.Extensions;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IFileDownloader
    {
        Task<WrappedResult<string>> DownloadFile(string url, string filePath, string successPath, System.Action<FileProgress> onProgressChanged);

        void CancelDownloads();
    }
}
