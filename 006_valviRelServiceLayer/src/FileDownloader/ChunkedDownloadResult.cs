namespace valviRel.ServiceLayer.FileDownloader
{
    /// <summary>
    /// The outcome of one chunked download attempt; only PartialDownload can be retried.
    /// </summary>
    public enum ChunkedDownloadResult
    {
        Success,
        PartialDownload,
        FailedInitalWeb,
        FailedFileCreate,
        FailedFileWrite,
        FailedChecksum,
        FailedServerPartialUnsupported
    }
}
