/*
 * Immutable snapshot of download progress. Only the byte count is always present; total size,
 * percent done and estimated time left are nullable and may be missing.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class FileProgress
    {
        public FileProgress(long? totalFileSize, long totalBytesDownloaded, double? progressPercent, TimeSpan? estimatedRemaining)
        {
            TotalFileSize = totalFileSize;
            TotalBytesDownloaded = totalBytesDownloaded;
            ProgressPercent = progressPercent;
            EstimatedRemaining = estimatedRemaining;
        }

        public long? TotalFileSize { get; }
        public long TotalBytesDownloaded { get; }
        public double? ProgressPercent { get; }
        public TimeSpan? EstimatedRemaining { get; }
    }
}
