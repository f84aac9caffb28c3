/*
 * Downloads one URL to a local file, either as concurrent HTTP range requests or as one streamed
 * GET, and checks the finished file against the server's Content-MD5 header. StartDownload builds
 * an instance, runs _DownloadFile, and returns the result together with a retry handle when the
 * result is PartialDownload. _DownloadFile reads the length and checksum from a first response,
 * presizes the file, and then splits it into ranges that are fetched in parallel. If a range reply
 * has no Content-Range, it clears its state and downloads the whole file instead. Each range's
 * status is kept in _trackedChunks, which drives progress reports, the verdict in _OnFinish and
 * which ranges a retry fetches again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.FileDownloader
{
    public class ChunkedDownloaderAsync
    {
        /// <summary>
        /// Holds the status of each byte range handed out so far and is written from concurrent
        /// chunk tasks; progress, _OnFinish's verdict and retry selection all read it.
        /// </summary>
        private readonly ConcurrentDictionary<ByteRange, ChunkStatus> _trackedChunks =
            new ConcurrentDictionary<ByteRange, ChunkStatus>();

        private readonly Action<FileProgress> _onProgressChanged;
        private readonly IWebSystemCalls _webSystemCalls;
        private readonly ISystemCalls _systemCalls;
        private readonly CancellationToken _cancellationToken;
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly string _url;
        private readonly string _destinationFile;
        private readonly int _maxThreads;
        private readonly long _chunkSize;
        /// <summary>
        /// _DownloadFile sets this and _checksum once from the first response; retries reuse them
        /// and do not fetch headers again.
        /// </summary>
        private long _fileLength;
        private string _checksum;
        /// <summary>
        /// This is cleared when the server ignores ranges, which makes _DownloadFileRetry download
        /// the whole file instead of single ranges.
        /// </summary>
        private bool _canUsePartialDownload;

        /// <summary>
        /// The constructor is private, so every download starts here. It runs the first attempt to
        /// the end, and the retry handle is null unless the result is PartialDownload.
        /// </summary>
        public static async Task<RetryableChunkedDownload> StartDownload(
            ChunkedDownloadOptions chunkedDownloadOptions,
            Action<FileProgress> onProgressChanged,
            IWebSystemCalls webSystemCalls,
            ISystemCalls systemCalls,
            CancellationToken cancellationToken)
        {
            var chunkedDownloader = new ChunkedDownloaderAsync(
                    chunkedDownloadOptions, onProgressChanged, webSystemCalls, systemCalls, cancellationToken);

            var downloadResult = await chunkedDownloader._DownloadFile();

            return new RetryableChunkedDownload(downloadResult, chunkedDownloader._GetRetryableDownloader(downloadResult));
        }

        private ChunkedDownloaderAsync(
            ChunkedDownloadOptions chunkedDownloadOptions,
            Action<FileProgress> onProgressChanged,
            IWebSystemCalls webSystemCalls,
            ISystemCalls systemCalls,
            CancellationToken cancellationToken)
        {
            _onProgressChanged = onProgressChanged;
            _webSystemCalls = webSystemCalls;
            _systemCalls = systemCalls;
            _cancellationToken = cancellationToken;
            _url = chunkedDownloadOptions.Url;
            _destinationFile = chunkedDownloadOptions.DestinationFile;
            _maxThreads = chunkedDownloadOptions.MaxThreads;
            _chunkSize = chunkedDownloadOptions.ChunkSize;
        }

        private async Task<ChunkedDownloadResult> _DownloadFile()
        {
            // The first response is used only for its headers and is disposed before any body is
            // downloaded.
            using (var httpResponse = await _GetIntialResponse())
            {
                if (!httpResponse.IsSuccessStatusCode)
                {
                    return ChunkedDownloadResult.FailedInitalWeb;
                }

                var httpResponseHeaders = httpResponse.Content.Headers;
                var fileLength = httpResponseHeaders.ContentLength;
                httpResponseHeaders.TryGetValues("Content-MD5", out var checksumValues);
                var checksum = checksumValues?.FirstOrDefault();
                // Both headers are required: the length sizes the file and the chunks, and the
                // checksum is the only check on the finished file.
                if (fileLength == null || checksum.IsNullOrEmpty())
                {
                    Log.Error("Content length or checksum header is missing");
                    return ChunkedDownloadResult.FailedInitalWeb;
                }

                // Ranges are used only when the server advertises byte ranges and chunking is on,
                // that is, when ChunkSize is above 0.
                var acceptsRange = httpResponse.Headers.AcceptRanges.Contains("bytes");
                _canUsePartialDownload = acceptsRange && _chunkSize > 0;
                _checksum = checksum;
                _fileLength = fileLength.Value;
            }

            try
            {
                // FileMode.Create truncates any existing file, and SetLength presizes it so chunk
                // writers can seek to any offset in any order.
                using (var stream = new FileStream(_destinationFile, FileMode.Create, FileAccess.Write, FileShare.Write))
                {
                    stream.SetLength(_fileLength);
                }
            }
            catch (Exception e)
            {
                Log.Information(e, $"Error creating file: {_destinationFile}");
                return ChunkedDownloadResult.FailedFileCreate;
            }

            if (_canUsePartialDownload)
            {
                var result = await _StartProcessChunks(_fileLength);

                // Only a server that ignores ranges triggers the fallback; failed writes and
                // partial downloads go straight back to the caller.
                if (result != ChunkedDownloadResult.FailedServerPartialUnsupported)
                {
                    return result;
                }

                // The chunk entries are dropped so that the single whole-file entry below is the
                // only one counted by _OnFinish and by progress.
                _trackedChunks.Clear();
                _canUsePartialDownload = false;
            }

            var bytesRange = new ByteRange(0, _fileLength);
            _trackedChunks[bytesRange] = ChunkStatus.NotProcessed;

            return await _StartProcessEntireFile(bytesRange);
        }

        private async Task<ChunkedDownloadResult> _DownloadFileRetry()
        {
            if (!_canUsePartialDownload)
            {
                // In whole-file mode the map holds only the one range that starts at 0, so this
                // sum comes from that range alone.
                var sum = _trackedChunks.Keys.Sum(e => e.TotalRange);
                return await _StartProcessEntireFile(new ByteRange(0, sum));
            }

            return await _StartProcessRetry();
        }

        private async Task<ChunkedDownloadResult> _StartProcessChunks(long fileLength)
        {
            // The stopwatch is started only here, so a download that never uses ranges reports no
            // time-remaining estimate.
            _stopwatch.Start();

            // A linked source lets one chunk cancel its siblings without cancelling the caller's
            // token, while the caller's token still stops all of them.
            using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken))
            {
                // Ranges are produced lazily, so each one is entered as NotProcessed just before
                // its task receives it.
                await _SplitFileIntoChunks(fileLength)
                    .ForEachAsync(async br => { await _ProcessChunk(br, tokenSource); }, _maxThreads);

                return _OnFinish();
            }
        }

        private IEnumerable<ByteRange> _SplitFileIntoChunks(long fileLength)
        {
            // With the 1048576 default and a 2500000-byte file, this yields 0–1048576 and
            // 1048576–2097152. Because 2097152 + 1048576 overshoots, it then yields a final
            // 2097152–2500000 and stops. A zero-length file yields nothing.
            for (long i = 0, chunk = _chunkSize; i < fileLength; i += chunk)
            {
                if (i < fileLength && i + chunk > fileLength)
                {
                    var finalChunk = new ByteRange(i, fileLength);
                    _trackedChunks[finalChunk] = ChunkStatus.NotProcessed;
                    yield return finalChunk;
                    break;
                }

                var byteRange = new ByteRange(i, i + chunk);
                _trackedChunks[byteRange] = ChunkStatus.NotProcessed;
                yield return byteRange;
            }
        }

        private async Task _ProcessChunk(ByteRange bytesRange, CancellationTokenSource tokenSource)
        {
            // The status overwrites the NotProcessed entry for this exact range, so each range key
            // appears only once.
            var result = await _PerformPartialDownload(bytesRange, tokenSource.Token);
            _trackedChunks[bytesRange] = result;

            // A write failure or a reply without Content-Range makes the other chunks pointless,
            // so the linked token is cancelled and the remaining chunks return NotProcessed.
            if (result == ChunkStatus.FailedFileWrite || result == ChunkStatus.FailedMissingRange)
            {
                PerformSafe.Action(
                    tokenSource.Cancel, "Cancel partial download - server not supported", LogEventLevel.Error);
            }

            _TriggerProgressChanged();
        }

        /// <summary>
        /// These are the per-range outcomes. _OnFinish ranks them, and a retry picks up only
        /// FailedGeneral ranges.
        /// </summary>
        private enum ChunkStatus
        {
            NotProcessed,
            FailedFileWrite,
            FailedMissingRange,
            FailedGeneral,
            Success
        }

        private async Task<ChunkStatus> _PerformPartialDownload(ByteRange bytesRange, CancellationToken token)
        {
            // A chunk reached after a sibling cancelled the linked token skips its request and
            // stays NotProcessed.
            if (token.IsCancellationRequested)
            {
                return ChunkStatus.NotProcessed;
            }

            try
            {
                using (var response = await _webSystemCalls
                    .DownloadPartialContent(_url, bytesRange.From, bytesRange.To, token))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Information("Error downloading chunk - {StatusCode}", response.StatusCode);
                        return ChunkStatus.FailedGeneral;
                    }

                    // A success reply without Content-Range is treated as the server ignoring
                    // ranges, which sends _DownloadFile to the whole-file path.
                    if (response.Content.Headers.ContentRange?.From == null)
                    {
                        return ChunkStatus.FailedMissingRange;
                    }

                    var from = response.Content.Headers.ContentRange.From.Value;

                    // Each chunk opens its own stream with FileShare.ReadWrite so that concurrent
                    // chunks can write to the same file at different offsets.
                    using (var webStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(
                        _destinationFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, true))
                    {
                        // The write offset is taken from the server's Content-Range, not from the
                        // requested start.
                        fileStream.Position = from;
                        await webStream.CopyToAsync(fileStream, 81920, token);
                    }

                    return ChunkStatus.Success;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Information(e, $"Error writing to file: {_destinationFile}");
                return ChunkStatus.FailedFileWrite;
            }
            catch (IOException e)
            {
                Log.Information(e, $"Error writing to file: {_destinationFile}");
                return ChunkStatus.FailedFileWrite;
            }
            catch (Exception e)
            {
                Log.Information(e, "Error downloading chunk");
                return ChunkStatus.FailedGeneral;
            }
        }

        /// <summary>
        /// Fetches the whole body in one request and records the outcome under the single range
        /// passed in, which stands for the whole file.
        /// </summary>
        private async Task<ChunkedDownloadResult> _StartProcessEntireFile(ByteRange bytesRange)
        {
            var chunkUpdate = await _PerformCompleteDownload();
            _trackedChunks[bytesRange] = chunkUpdate;
            _TriggerProgressChanged();
            return _OnFinish();
        }

        private async Task<ChunkStatus> _PerformCompleteDownload()
        {
            try
            {
                using (var response = await _webSystemCalls.DownloadContent(_url, _cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Information("Error downloading file - {StatusCode}", response.StatusCode);
                        return ChunkStatus.FailedGeneral;
                    }

                    using (var webStream = await response.Content.ReadAsStreamAsync())
                    {
                        long totalBytesRead = 0;
                        var buffer = new byte[8192];
                        var isMoreToRead = true;
                        // OpenOrCreate keeps the file that _DownloadFile presized and writes over
                        // it from offset 0.
                        using (var fileStream = new FileStream(_destinationFile, FileMode.OpenOrCreate,
                            FileAccess.ReadWrite, FileShare.ReadWrite, 8192, true))
                        {
                            while (isMoreToRead)
                            {
                                var bytesRead = await webStream.ReadAsync(
                                    buffer, 0, buffer.Length, _cancellationToken);

                                if (bytesRead == 0)
                                {
                                    isMoreToRead = false;
                                }
                                else
                                {
                                    await fileStream.WriteAsync(buffer, 0, bytesRead, _cancellationToken);
                                    totalBytesRead += bytesRead;
                                }

                                // Progress is reported after every read, including the final
                                // zero-byte read, and uses the running byte count rather than the
                                // tracked ranges.
                                _TriggerFileProgress(totalBytesRead);
                            }
                        }
                    }
                }

                return ChunkStatus.Success;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Information(e, $"Error writing to file: {_destinationFile}");
                return ChunkStatus.FailedFileWrite;
            }
            catch (IOException e)
            {
                Log.Information(e, $"Error writing to file: {_destinationFile}");
                return ChunkStatus.FailedFileWrite;
            }
            catch (Exception e)
            {
                Log.Information(e, "Error downloading chunk");
                return ChunkStatus.FailedGeneral;
            }
        }

        private async Task<ChunkedDownloadResult> _StartProcessRetry()
        {
            using (var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken))
            {
                await _FindRetryChunks()
                    .ForEachAsync(async br => { await _ProcessChunk(br, tokenSource); }, _maxThreads);

                return _OnFinish();
            }
        }

        private IEnumerable<ByteRange> _FindRetryChunks()
        {
            // Only FailedGeneral ranges are retried; NotProcessed, FailedFileWrite and
            // FailedMissingRange entries keep their status. ConcurrentDictionary allows the writes
            // below while it is being enumerated.
            var retryRangeChunks = _trackedChunks.Where(x => x.Value == ChunkStatus.FailedGeneral);

            foreach (var byteRange in retryRangeChunks)
            {
                var key = byteRange.Key;
                // Each range is reset before it is yielded, so a range the retry never reaches
                // still counts as unfinished in _OnFinish.
                _trackedChunks[key] = ChunkStatus.NotProcessed;

                yield return key;
            }
        }

        private async Task<HttpResponseMessage> _GetIntialResponse()
        {
            using (var httpResponse = await _webSystemCalls.GetHeadersAsync(_url, _cancellationToken))
            {
                // A 404 on the header request is repeated as a GET that completes once the headers
                // arrive, so no body is read here.
                if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    return await _webSystemCalls.GetAsync(
                        _url, HttpCompletionOption.ResponseHeadersRead, _cancellationToken);
                }

                return httpResponse;
            }
        }

        private ChunkedDownloadResult _OnFinish()
        {
            // Only which statuses occur matters, not how often, so the values are collapsed into a
            // set.
            var result = _trackedChunks.Values.ToImmutableHashSet();

            // The checks run in priority order. FailedServerPartialUnsupported must come before
            // the other failures so that _DownloadFile can still fall back to a whole-file
            // download.
            if (result.Contains(ChunkStatus.FailedMissingRange))
            {
                return ChunkedDownloadResult.FailedServerPartialUnsupported;
            }

            if (result.Contains(ChunkStatus.FailedFileWrite))
            {
                return ChunkedDownloadResult.FailedFileWrite;
            }

            if (result.Contains(ChunkStatus.NotProcessed) || result.Contains(ChunkStatus.FailedGeneral))
            {
                return ChunkedDownloadResult.PartialDownload;
            }

            // Even when every entry is Success, the successful ranges must add up to the file
            // length before the file is read back.
            var sumSegments = _GetSumSegments();

            if (!sumSegments.Equals(_fileLength))
            {
                return ChunkedDownloadResult.PartialDownload;
            }

            byte[] fileBytes;

            try
            {
                fileBytes = _systemCalls.FileReadAllBytes(_destinationFile);
            }
            catch (Exception e)
            {
                Log.Information(e, "Error Getting file bytes");

                return ChunkedDownloadResult.FailedChecksum;
            }

            // The file is read fully into memory, hashed, and compared as a string with the value
            // of the Content-MD5 header.
            var downloadChecksum = HashingHelpers.GetChecksumSafe(fileBytes);

            if (!Equals(downloadChecksum, _checksum))
            {
                return ChunkedDownloadResult.FailedChecksum;
            }

            return ChunkedDownloadResult.Success;
        }

        private void _TriggerProgressChanged()
        {
            var sumSegments = _GetSumSegments();
            _TriggerFileProgress(sumSegments);
        }

        private void _TriggerFileProgress(long bytesRead)
        {
            // For example, 524288 of 2097152 bytes gives 25, rounded to two decimals.
            var downloadProgress = Math.Round(bytesRead / (double)_fileLength * 100, 2);
            var timeRemaining = _GetTimeRemaining(bytesRead);
            _onProgressChanged?.Invoke(new FileProgress(_fileLength, bytesRead, downloadProgress, timeRemaining));
        }

        private TimeSpan? _GetTimeRemaining(long bytesRead)
        {
            // There is no estimate before any bytes arrive or while the stopwatch has not run.
            if (bytesRead <= 0 || _stopwatch.Elapsed.Ticks == 0)
            {
                return null;
            }

            // The rate is averaged over all elapsed time. For example, 10000000 bytes in 4 s is
            // 2500000 B/s, so with 15000000 bytes left the estimate is 6 s.
            var bytesPerSecond = bytesRead / _stopwatch.Elapsed.TotalSeconds;
            var timeRemaining = (_fileLength - bytesRead) / bytesPerSecond;

            // Values that TimeSpan.FromSeconds cannot hold, and negative values from counting more
            // bytes than the file length, give null.
            if (timeRemaining < 0 || timeRemaining >= TimeSpan.MaxValue.TotalSeconds)
            {
                return null;
            }

            return TimeSpan.FromSeconds(timeRemaining);
        }

        private long _GetSumSegments()
        {
            // Only ranges marked Success count toward the bytes done.
            return _trackedChunks
                .Select(x => x)
                .Where(x => x.Value == ChunkStatus.Success)
                .Select(kvp => kvp.Key)
                .Sum(range => range.TotalRange);
        }

        private IRetryableDownloader _GetRetryableDownloader(ChunkedDownloadResult downloadResult)
        {
            // Only a partial download gets a retry handle; success and hard failures return null.
            if (downloadResult != ChunkedDownloadResult.PartialDownload)
            {
                return null;
            }

            // retry is declared first so that the lambda can capture it and return the same
            // downloader with every retry result, reusing this instance's tracked ranges.
            RetryDownloader retry = null;

            retry = new RetryDownloader(async () => new RetryableChunkedDownload(await _DownloadFileRetry(), retry));

            return retry;
        }

        /// <summary>
        /// Adapts the retry delegate to IRetryableDownloader; each Retry call runs another pass
        /// over the same downloader state.
        /// </summary>
        private class RetryDownloader : IRetryableDownloader
        {
            private readonly Func<Task<RetryableChunkedDownload>> _getRetry;

            public RetryDownloader(Func<Task<RetryableChunkedDownload>> getRetry)
            {
                _getRetry = getRetry;
            }

            public Task<RetryableChunkedDownload> Retry()
            {
                return _getRetry.Invoke();
            }
        }
    }
}
