/*
 * Pairs a download's result with a handle that can run the download again; ChunkedDownloaderAsync
 * passes a null handle unless the result is PartialDownload.
 */
namespace valviRel.ServiceLayer.FileDownloader
{
    public class RetryableChunkedDownload
    {
        public RetryableChunkedDownload(ChunkedDownloadResult initialResult, IRetryableDownloader retryableDownloader)
        {
            Result = initialResult;
            RetryableDownloader = retryableDownloader;
        }

        public ChunkedDownloadResult Result { get; }
        public IRetryableDownloader RetryableDownloader { get; }
    }
}
