using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.FileDownloader;
using valviRel.ServiceLayer.Logging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Serilog.Events;
using Xunit;

namespace valviRel.Tests
{
    public class ServiceLayer006Tests
    {
        // The logger starts at Information unless verbose is asked for, and its switch
        // changes the level of the created logger at run time.
        [Fact]
        public void LoggingProvider_LevelSwitchControlsTheCreatedLogger()
        {
            var context = new FixedContextProvider(ApplicationContext.CreateChain(new Version(1, 2), null, "machine"));
            var provider = new LoggingProvider(null, context, new SystemCalls(), new ApiConstants());

            var (logger, levelSwitch) = provider.CreateLogger(initialLogVerbose: false);
            Assert.Equal(LogEventLevel.Information, levelSwitch.MinimumLevel);
            Assert.False(logger.IsEnabled(LogEventLevel.Debug));

            levelSwitch.MinimumLevel = LogEventLevel.Verbose;
            Assert.True(logger.IsEnabled(LogEventLevel.Debug));
            Assert.Equal(LogEventLevel.Verbose, provider.CreateLogger(initialLogVerbose: true).Item2.MinimumLevel);
        }

        // Each route goes to the server its prefix names; a route no server claims goes to the web server.
        [Fact]
        public void ApiConstants_RoutesResolveToTheirServersUrl()
        {
            IApiConstants constants = new DistinctServerConstants();

            Assert.Equal("https://account", constants.GetServerUrlFromRoute(constants.AccountApiLogin));
            Assert.Equal("https://account", constants.GetServerUrlFromRoute(constants.WorkspacesApi + "/5"));
            Assert.Equal("https://patientmessaging", constants.GetServerUrlFromRoute(constants.PatientTriagePatientDetailsController));
            Assert.Equal("https://ticket", constants.GetServerUrlFromRoute(constants.PatientThreadTicket));
            Assert.Equal("https://recordview", constants.GetServerUrlFromRoute(constants.RecordViewWork));
            Assert.Equal("https://web", constants.GetServerUrlFromRoute(constants.DesktopVersionData));
        }

        // An event tracked with the default scope reaches every listener; a name-based event
        // (AppInsightsOnly) leaves out the RudderStack listener.
        [Fact]
        public void DesktopAnalytics_ScopeChoosesTheListeners()
        {
            var appInsights = new RecordingListener();
            var rudderStack = new RecordingRudderStackListener();
            DesktopAnalytics.Register(appInsights);
            DesktopAnalytics.Register(rudderStack);
            try
            {
                DesktopAnalytics.Tracker.TrackEvent(new NamedEvent());
                DesktopAnalytics.Tracker.TrackEvent("Major", "Minor");
            }
            finally
            {
                DesktopAnalytics.DeRegisterAllListeners();
            }

            Assert.Equal(2, appInsights.Count);
            Assert.Equal(1, rudderStack.Count);
        }

        // A close request sent to the chain's pipe reaches the chain's close observable.
        [Fact]
        public async Task InterChain_CloseSentToChainPipe_IsObservedByThatChain()
        {
            var service = new InterChainProcessService(new SystemCalls());
            try
            {
                var closed = service.ObservableChainClose().FirstAsync().ToTask();
                var pid = System.Diagnostics.Process.GetCurrentProcess().Id;

                var sent = false;
                for (var attempt = 0; attempt < 20 && !sent; attempt++)
                {
                    sent = service.SendCloseChain(pid, 500);
                }

                Assert.True(sent);
                Assert.Same(closed, await Task.WhenAny(closed, Task.Delay(5000)));
            }
            finally
            {
                service.Dispose();
            }
        }

        // Only load failures of a broken install start the launcher, and only once.
        [Fact]
        public void UnhandledException_OnlyBrokenInstallFailuresRaiseTheLauncherOnce()
        {
            var raised = false;
            Assert.False(UnhandledExceptionHelper.StartLauncherIfBrokenInstall(new InvalidOperationException("boom"), ref raised));
            Assert.False(raised);

            // A FileLoadException counts only together with its manifest mismatch text.
            Assert.False(UnhandledExceptionHelper.ExceptionIsFromBrokenInstallSafe(
                new FileLoadException("Could not load file or assembly 'A'")));
            Assert.True(UnhandledExceptionHelper.ExceptionIsFromBrokenInstallSafe(
                new InvalidOperationException("wrapper", new MissingMethodException("Method not found: 'Void A.B()'."))));

            var broken = new FileLoadException("Could not load file or assembly 'A, Version=2.0.0.0'. " +
                                               "The located assembly's manifest definition does not match the assembly reference.");
            // No launcher stands beside the test assembly, so the start fails, but the flag is set.
            Assert.False(UnhandledExceptionHelper.StartLauncherIfBrokenInstall(broken, ref raised));
            Assert.True(raised);
        }

        // The ramp spreads machines over the release period in three sections.
        [Fact]
        public void UpgradeRamp_PlacesMachineFractionsInTheirSection()
        {
            var releasedAt = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
            var period = TimeSpan.FromHours(48);

            Assert.Equal(releasedAt.AddHours(12), InstallUpgradeRampCalculator.GetUpgradeFromTime(releasedAt, period, 0.05));
            Assert.Equal(releasedAt.AddHours(30), InstallUpgradeRampCalculator.GetUpgradeFromTime(releasedAt, period, 0.3));
            Assert.Equal(releasedAt.AddHours(48), InstallUpgradeRampCalculator.GetUpgradeFromTime(releasedAt, period, 1.0));
            Assert.Equal("a".GetFraction0To1FromHashCode(), "a".GetFraction0To1FromHashCode());
        }

        // A chunk that fails is fetched again on retry, and only that chunk.
        [Fact]
        public async Task ChunkedDownload_FailedChunkIsResumedOnRetry()
        {
            var content = _Content(3000);
            using (var server = new RangeServer(content, _Md5(content), failFirstRequestFrom: 1024))
            {
                var target = Path.GetTempFileName();
                var download = await _StartDownload(server.Url, target);

                Assert.Equal(ChunkedDownloadResult.PartialDownload, download.Result);
                var rangeRequestsBeforeRetry = server.RangeRequests;

                var retried = await download.RetryableDownloader.Retry();

                Assert.Equal(ChunkedDownloadResult.Success, retried.Result);
                Assert.Equal(rangeRequestsBeforeRetry + 1, server.RangeRequests);
                Assert.Equal(content, File.ReadAllBytes(target));
                File.Delete(target);
            }
        }

        // Content that does not match the server's checksum fails and is not retried.
        [Fact]
        public async Task ChunkedDownload_ChecksumMismatchFailsWithoutRetry()
        {
            var content = _Content(3000);
            using (var server = new RangeServer(content, _Md5(_Content(10)), failFirstRequestFrom: -1))
            {
                var target = Path.GetTempFileName();
                var download = await _StartDownload(server.Url, target);

                Assert.Equal(ChunkedDownloadResult.FailedChecksum, download.Result);
                Assert.Null(download.RetryableDownloader);
                File.Delete(target);
            }
        }

        // A whole-file download that the server answers with an error is kept for a
        // retry, not saved as the file.
        [Fact]
        public async Task ChunkedDownload_WholeFileErrorStatusIsRetried()
        {
            var content = _Content(3000);
            using (var server = new RangeServer(content, _Md5(content), failFirstRequestFrom: 0, acceptRanges: false))
            {
                var target = Path.GetTempFileName();
                var download = await _StartDownload(server.Url, target);

                Assert.Equal(ChunkedDownloadResult.PartialDownload, download.Result);
                Assert.Equal(ChunkedDownloadResult.Success, (await download.RetryableDownloader.Retry()).Result);
                Assert.Equal(content, File.ReadAllBytes(target));
                File.Delete(target);
            }
        }

        // When the new files cannot be moved into place, the old copy set aside for
        // the swap stays for recovery.
        [Fact]
        public void MsiExtract_WhenTheNewFilesCannotMoveIn_KeepsTheOldCopy()
        {
            var calls = new MsiFiles { FailMoveFrom = "C:\\dl\\Extract_" };
            calls.Files.Add("C:\\app\\Chain\\old.exe");

            Assert.False(MsiExtractor.ExtractMsiToDirectory(calls, "C:\\dl\\setup.msi", "C:\\app\\Chain", "Chain", _ => { }, _ => { }));
            Assert.Contains(calls.Files, f => f.StartsWith("C:\\app\\Chain_") && f.EndsWith("\\old.exe"));
        }

        private static Task<RetryableChunkedDownload> _StartDownload(string url, string target)
        {
            var downloader = new ChunkedDownloader(
                new WebSystemCalls(new FixedContextProvider(null), FixedWebSystemCallsSettings.Instance), new SystemCalls());
            return downloader.DownloadChunked(
                new ChunkedDownloadOptions(url, target, 1, true, 1024), _ => { }, CancellationToken.None);
        }

        private static byte[] _Content(int length)
        {
            var bytes = new byte[length];
            new Random(7).NextBytes(bytes);
            return bytes;
        }

        private static string _Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(bytes));
            }
        }

        /// <summary>Files held by full path; a directory is any prefix that ends at a separator.</summary>
        private class MsiFiles : IMsiExtractorSystemCalls
        {
            public readonly System.Collections.Generic.HashSet<string> Files = new System.Collections.Generic.HashSet<string>();
            public string FailMoveFrom;

            public bool DirectoryExists(string directoryPath) => DirectoryGetFilesDeep(directoryPath).Length > 0;
            public string DirectoryFromFilePath(string filePath) => filePath.Substring(0, filePath.LastIndexOf('\\'));
            public string PathCombine(params string[] paths) => string.Join("\\", paths);
            public bool FileMoveSafe(string source, string target) => Files.Remove(source) && Files.Add(target);
            public string[] DirectoryGetDirectoriesDeep(string path) => DirectoryGetFilesDeep(path).Select(DirectoryFromFilePath).Distinct().ToArray();
            public string[] DirectoryGetFilesDeep(string directory) => Files.Where(f => f.StartsWith(directory + "\\")).ToArray();
            public bool DirectoryDeleteSafe(string directory) => Files.RemoveWhere(f => f.StartsWith(directory + "\\")) >= 0;
            public DateTime DateTimeNow => new DateTime(2024, 1, 1);
            public string[] GetFilePathsFromMsi(string msiPath) => new[] { "Chain\\app.exe" };
            public bool ExtractFromMsi(string sourceMsiPath, string targetDirectory) => Files.Add(targetDirectory + "\\Chain\\app.exe");

            public bool DirectoryMoveSafe(string existingPath, string updatedPath)
            {
                if (existingPath.StartsWith(FailMoveFrom) || DirectoryExists(updatedPath))
                {
                    return false;
                }

                foreach (var file in DirectoryGetFilesDeep(existingPath))
                {
                    FileMoveSafe(file, updatedPath + file.Substring(existingPath.Length));
                }

                return true;
            }
        }

        /// <summary>The program's routes, with a distinct URL for each server.</summary>
        private class DistinctServerConstants : ApiConstants, IApiConstants
        {
            string IApiConstants.WebServerUrl => "https://web";
            string IApiConstants.AccountServerUrl => "https://account";
            string IApiConstants.AppointmentServerUrl => "https://appointment";
            string IApiConstants.ClinicianMessagingServerUrl => "https://clinicianmessaging";
            string IApiConstants.DesktopServerUrl => "https://desktop";
            string IApiConstants.GpClinicalSystemServerUrl => "https://gpclinicalsystem";
            string IApiConstants.PatientMessagingServerUrl => "https://patientmessaging";
            string IApiConstants.PortalServerUrl => "https://portal";
            string IApiConstants.RecordViewServerUrl => "https://recordview";
            string IApiConstants.TicketServerUrl => "https://ticket";
        }

        private class NamedEvent : IAnalyticsEvent
        {
            public string GetName() => "Opened";
        }

        private class RecordingListener : IAnalyticsListener
        {
            public int Count { get; private set; }
            public void TrackEvent(string eventName, AnalyticsProperties properties = null) => Count++;
        }

        private class RecordingRudderStackListener : RecordingListener, IRudderStackAnalyticsService
        {
            public void Initialise() { }
            public void FlushLocalEvents() { }
            public void Reset() { }
        }

        private class FixedContextProvider : IApplicationContextProvider
        {
            private readonly IApplicationContext _context;
            public FixedContextProvider(IApplicationContext context) => _context = context;
            public IApplicationContext GetContext() => _context;
        }

        /// <summary>
        /// A loopback file server: HEAD gives length, Content-MD5 and byte ranges; a ranged GET
        /// answers 206 with Content-Range. The first request for one range start can be failed.
        /// </summary>
        private class RangeServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly byte[] _content;
            private readonly string _md5;
            private readonly bool _acceptRanges;
            private long _failFrom;
            private int _rangeRequests;

            public RangeServer(byte[] content, string md5, long failFirstRequestFrom, bool acceptRanges = true)
            {
                _acceptRanges = acceptRanges;
                _content = content;
                _md5 = md5;
                _failFrom = failFirstRequestFrom;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/file.msi";
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                Task.Run(_Serve);
            }

            public string Url { get; }
            public int RangeRequests => _rangeRequests;

            private async Task _Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var response = context.Response;
                    var range = context.Request.Headers["Range"];
                    if (range == null)
                    {
                        // A whole-file GET counts as a request from byte 0.
                        if (context.Request.HttpMethod != "HEAD" && Interlocked.CompareExchange(ref _failFrom, -1, 0) == 0)
                        {
                            response.StatusCode = 500;
                            response.Close();
                            continue;
                        }

                        if (_acceptRanges)
                        {
                            response.AddHeader("Accept-Ranges", "bytes");
                        }

                        response.AddHeader("Content-MD5", _md5);
                        response.ContentLength64 = _content.Length;
                        if (context.Request.HttpMethod != "HEAD")
                        {
                            response.OutputStream.Write(_content, 0, _content.Length);
                        }

                        response.Close();
                        continue;
                    }

                    Interlocked.Increment(ref _rangeRequests);
                    var bounds = range.Substring("bytes=".Length).Split('-');
                    var from = long.Parse(bounds[0]);
                    var to = Math.Min(long.Parse(bounds[1]), _content.Length - 1);
                    if (from == Interlocked.CompareExchange(ref _failFrom, -1, from))
                    {
                        response.StatusCode = 500;
                        response.Close();
                        continue;
                    }

                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {from}-{to}/{_content.Length}");
                    response.ContentLength64 = to - from + 1;
                    response.OutputStream.Write(_content, (int) from, (int) (to - from + 1));
                    response.Close();
                }
            }

            public void Dispose() => _listener.Close();
        }
    }
}
