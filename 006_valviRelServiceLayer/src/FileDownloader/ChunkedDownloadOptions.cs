/*
 * Holds the settings for one download; turning chunking off sets the chunk size to 0, which makes
 * ChunkedDownloaderAsync skip range requests.
 */
using System;

namespace valviRel.ServiceLayer.FileDownloader
{
    public class ChunkedDownloadOptions
    {
        public ChunkedDownloadOptions(
            string url, string destinationFile, int maxThreads = 8, bool useChunks = true, long chunkSize = 1048576)
        {
            Url = url;
            DestinationFile = destinationFile;
            // Math.Max keeps the larger value, so this is never below the core count: 8 on a
            // 16-core machine gives 16.
            MaxThreads = Math.Max(maxThreads, Environment.ProcessorCount);
            ChunkSize = useChunks ? chunkSize : 0;
        }

        public string Url { get; }
        public string DestinationFile { get; }
        public int MaxThreads { get; }
        public long ChunkSize { get; }
    }
}
