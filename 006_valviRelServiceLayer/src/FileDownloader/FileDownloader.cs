/*
 * Downloads a file in chunks through IChunkedDownloader using two nested retry loops, then writes
 * a success marker file. The outer loop deletes the destination and starts a fresh download up to
 * three times, pausing 30 seconds after an initial web failure. The inner routine retries partial
 * downloads up to ten times, waiting 15 seconds before each retry. All attempts share the current
 * cancellation token source, which CancelDownloads replaces so that later downloads start
 * uncancelled. Delays and file operations go through ISystemCalls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Serilog;

namespace valviRel.ServiceLayer.FileDownloader
{
    public class FileDownloader : IDisposable, IFileDownloader
    {
        /// <summary>
        /// Not readonly because CancelDownloads swaps it atomically; each outer routine reads the
        /// token once, when it starts.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly TimeSpan _delayWaitForServer = TimeSpan.FromSeconds(30);
        private readonly TimeSpan _retryDelay = TimeSpan.FromSeconds(15);
        
        private readonly ISystemCalls _systemCalls;
        private readonly IChunkedDownloader _chunkedDownloader;
        
        private readonly long _chunkSize = 1024 * 1024 / 2; // 512KB
        private const int _completeDownloadRetryLimit = 3;
        private const int _partialDownloadRetryLimit = 10;

        /// <summary>
        /// Tells the outer loop how to react. Success returns at once, FailWithWait pauses before
        /// the next attempt, and Fail and RetryLimitReached each use up one attempt with no pause.
        /// </summary>
        private enum RetryStatus
        {
            Success,
            FailWithWait,
            Fail,
            RetryLimitReached
        }

        public FileDownloader(ISystemCalls systemCalls, IChunkedDownloader chunkedDownloader)
        {
            _systemCalls = systemCalls;
            _chunkedDownloader = chunkedDownloader;
        }
        
        public async Task<WrappedResult<string>> DownloadFile(string url, string filePath, string successPath, Action<FileProgress> onProgressChanged)
        {
            var chunkedOptions = new ChunkedDownloadOptions(url, filePath, 8, true, _chunkSize);

            var result = await _BeginRetryRoutine(chunkedOptions, onProgressChanged);

            if (!result)
                return WrappedResult.Fail<string>("Failed to download file");

            // The marker holds "Success" and the local time. If the marker cannot be written, the
            // whole call fails even though the file itself was downloaded. On success the result
            // carries the download path, not the marker path.
            return PerformSafe.Action
                (
                    () => _systemCalls.FileWriteAllText(successPath, $"Success\n{DateTime.Now}"), 
                    "Error writing download success file"
                )
                 ? WrappedResult.Create(filePath)
                 : WrappedResult.Fail<string>("Could not write success file");
        }

        /// <summary>
        /// Returns true on the first attempt that succeeds. Returns false after 3 counted attempts,
        /// whichever failure status each one ended with, or once CancelDownloads has cancelled it.
        /// </summary>
        private async Task<bool> _BeginRetryRoutine(ChunkedDownloadOptions chunkedOptions, Action<FileProgress> onProgressChanged)
        {
            int outerRetry = 0;
            // Captured once. If CancelDownloads swaps the source during the loop, this loop still
            // holds the old, now-cancelled token and stops at its next check.
            var cancellationToken = _cancellationTokenSource.Token;

            while (outerRetry < _completeDownloadRetryLimit && !cancellationToken.IsCancellationRequested)
            {
                // Each outer attempt starts from an empty destination, so a failed or partial file
                // from the previous attempt is not reused.
                _systemCalls.FileDeleteSafe(chunkedOptions.DestinationFile);
                
                // RetryStatus.Fail is passed as the fallback value, so a failing task counts as
                // one ordinary failed attempt.
                var result = await PerformSafe.PerformTask 
                (
                    async () =>
                        {
                            RetryableChunkedDownload chunkedDownload = await _chunkedDownloader.DownloadChunked(chunkedOptions, onProgressChanged, cancellationToken);
                            return await _BeginInnerRetryRoutine(chunkedDownload);
                        },
                    RetryStatus.Fail,
                    "Could not perform Download Chunked with retry"
                );

                switch (result)
                {
                    case RetryStatus.Success:
                        return true;
                    case RetryStatus.FailWithWait:
                        outerRetry++;
                        // The pause also runs after the third failure, before the loop condition
                        // ends the routine.
                        await _systemCalls.TaskDelay(_delayWaitForServer);
                        break;
                    case RetryStatus.Fail:
                    case RetryStatus.RetryLimitReached:
                        outerRetry++;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return false;
        }

        /// <summary>
        /// Recursive, with retryCount starting at 0. Each partial result leads to a delayed Retry
        /// and another call with the count raised by one. With a limit of 10, ten retries run, and
        /// the partial result that arrives at count 10 returns RetryLimitReached.
        /// </summary>
        private async Task<RetryStatus> _BeginInnerRetryRoutine(RetryableChunkedDownload retryableChunkedDownload, int retryCount = 0)
        {
            var chunkedDownload = retryableChunkedDownload.Result;
            
            switch (chunkedDownload)
            {
                case ChunkedDownloadResult.Success:
                    return RetryStatus.Success;
                case ChunkedDownloadResult.FailedFileCreate:
                    Log.Warning("Download failed creating file");
                    return RetryStatus.Fail;
                case ChunkedDownloadResult.FailedFileWrite:
                    Log.Information("Download failed writing to file");
                    return RetryStatus.Fail;
                case ChunkedDownloadResult.FailedChecksum:
                    Log.Information("Download failed checksum");
                    return RetryStatus.Fail;
                case ChunkedDownloadResult.FailedInitalWeb:
                    Log.Information("Download failed from initial web check");
                    // Only this outcome asks the outer loop to wait for the server; every other
                    // failure restarts immediately.
                    return RetryStatus.FailWithWait;
                case ChunkedDownloadResult.FailedServerPartialUnsupported:
                    Log.Error("Server does not support partial download");
                    return RetryStatus.Fail;
                case ChunkedDownloadResult.PartialDownload:
                {
                    if (retryCount >= _partialDownloadRetryLimit)
                    {
                        Log.Information("Partial download retry limit reached");
                        return RetryStatus.RetryLimitReached;
                    }

                    Log.Information("Partial download. Retry attempt {RetryNumber}", retryCount);
                    await _systemCalls.TaskDelay(_retryDelay);

                    // The retry goes through the downloader returned with the partial result, and
                    // its outcome is classified again by this same method.
                    var retryDownload = await retryableChunkedDownload.RetryableDownloader.Retry();

                    return await _BeginInnerRetryRoutine(retryDownload, retryCount + 1);
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Swap first, then cancel the old source. In-flight routines hold the old token and stop,
        /// while downloads started afterwards receive the fresh, uncancelled token.
        /// </summary>
        public void CancelDownloads()
        {
            var cts = new CancellationTokenSource();
            var prevCts = Interlocked.Exchange(ref _cancellationTokenSource, cts);
            prevCts.CancelAndDispose();
        }

        public void Dispose()
        {
            // Unlike CancelDownloads, no replacement source is created here.
            _cancellationTokenSource.CancelAndDispose();
        }
    }
}
