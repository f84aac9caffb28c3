/*
 * Contracts for starting a chunked download with progress reporting and cancellation, and for
 * retrying one; both return a RetryableChunkedDownload.
 */
using Valvirel.Library.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.FileDownloader
{
    public interface IChunkedDownloader
    {
        Task<RetryableChunkedDownload> DownloadChunked(ChunkedDownloadOptions options,
            System.Action<FileProgress> onProgressChanged, CancellationToken cancellationToken);
    }

    public interface IRetryableDownloader
    {
        Task<RetryableChunkedDownload> Retry();
    }
}
