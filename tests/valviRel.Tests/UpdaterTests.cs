using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.FileDownloader;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Updater;
using valviRel.Updater.FirstInstall;
using valviRel.Updater.Services;
using Valvirel.Library.Extensions;
using Xunit;

namespace valviRel.Tests
{
    // The updater's check, download and install decisions, and its first-install wizard.
    public class UpdaterTests
    {
        private const int _installLimit = 2;
        private static readonly ISystemCalls _systemCalls = new SystemCalls();

        // The installed version here is this test assembly's file version.
        private static VersionPath _Installed() =>
            VersionPath.FromFilePath(_systemCalls, typeof(UpdaterTests).Assembly.Location, "test");

        // The server's latest chain version, read by the updater's API client from the CDN and
        // turned into the tracker's buffered version as the updater service does.
        private static PreviousActionTracker _TrackerFromServer(string json, VersionCount installAttempts = null)
        {
            using (var server = new JsonServer(json))
            {
                var context = new UpdaterApplicationContextProvider(_systemCalls, new Version(1, 0));
                var web = new WebSystemCalls(context, FixedWebSystemCallsSettings.Instance);
                var client = new UpdaterApiClient(context, new LoopbackConstants(server.Url), _systemCalls, web,
                    new NoCookies(), new FileDownloader(_systemCalls, new ChunkedDownloader(web, _systemCalls)));
                var response = client.GetChainVersionWithResponse().Result;
                Assert.True(response.Success, response.Error);
                var dto = response.Result;
                var tracker = new PreviousActionTracker(false, installAttempts, TimeSpan.FromMinutes(5),
                    () => new ChainVersionData(dto.Version?.TryParseVersion(), dto.Url, dto.ReleasedAt, dto.UpgradeRampPeriodHours));
                tracker.GetVersionBuffered();
                return tracker;
            }
        }

        private static VersionStateAction _Decide(PreviousActionTracker tracker) =>
            new VersionStateData(_Installed(), tracker.GetVersionBuffered(), null, Array.Empty<string>())
                .GetVersionAction(tracker, _installLimit, _systemCalls);

        [Fact]
        public void VersionState_FromTheServersVersion_UpToDateUpdateOrRampNotYetDue()
        {
            var installed = _Installed().Version;
            var newer = new Version(installed.Major, installed.Minor + 1, 0, 0);
            var longAgo = DateTimeOffset.Now.AddDays(-30).ToString("o");
            var now = DateTimeOffset.Now.ToString("o");

            Assert.Equal(VersionStateAction.UpToDate,
                _Decide(_TrackerFromServer($"{{\"Version\":\"{installed}\",\"Url\":\"https://cdn/chain.msi\"}}")));
            Assert.Equal(VersionStateAction.DownloadLatestInstaller,
                _Decide(_TrackerFromServer($"{{\"Version\":\"{newer}\",\"Url\":\"https://cdn/chain.msi\",\"ReleasedAt\":\"{longAgo}\",\"UpgradeRampPeriodHours\":48}}")));
            // Released just now over a ramp of more than a year: this machine's turn has not come.
            Assert.Equal(VersionStateAction.NonePossible,
                _Decide(_TrackerFromServer($"{{\"Version\":\"{newer}\",\"Url\":\"https://cdn/chain.msi\",\"ReleasedAt\":\"{now}\",\"UpgradeRampPeriodHours\":10000}}")));
        }

        // A failed download or install counts against the version; once the limit is spent the
        // routine stops trying that version again.
        [Fact]
        public void PreviousActionTracker_StopsRepeatingAFailedDownloadOrInstall()
        {
            var installed = _Installed().Version;
            var newer = new Version(installed.Major, installed.Minor + 1, 0, 0);
            var json = $"{{\"Version\":\"{newer}\",\"Url\":\"https://cdn/chain.msi\"}}";

            var tracker = _TrackerFromServer(json);
            for (var attempt = 1; attempt < VersionStateData.DownloadAttemptLimit; attempt++)
            {
                tracker.IncrementDownloadAttemptFor(newer);
                Assert.Equal(VersionStateAction.DownloadLatestInstaller, _Decide(tracker));
            }
            tracker.IncrementDownloadAttemptFor(newer);
            Assert.Equal(VersionStateAction.NonePossible, _Decide(tracker));

            var machineId = _systemCalls.GetMachineIdentifierSafe();
            var installTracker = _TrackerFromServer(json, new VersionCount(newer, _installLimit - 1, machineId));
            Assert.Equal(VersionStateAction.DownloadLatestInstaller, _Decide(installTracker));
            installTracker.IncrementInstallAttemptFor(newer, machineId);
            Assert.Equal(VersionStateAction.NonePossible, _Decide(installTracker));
            Assert.True(new VersionStateData(_Installed(), installTracker.GetVersionBuffered(), null, Array.Empty<string>())
                .CanSuggestForceUpgrade(installTracker, machineId, _installLimit));
        }

        // The install screen follows the install's progress: downloading, a failure it can retry,
        // then installing and done.
        [Fact]
        public void InstallViewModel_MovesThroughTheInstallSteps()
        {
            var progress = new Subject<InstallProgress>();
            var nextCount = 0;
            var model = new InstallViewModel(new ImmediateSchedulers(), "Valvirel Desktop", false, () => progress, () => nextCount++);
            model.StartInstall();

            progress.OnNext(new InstallProgress(InstallProgressType.Downloading, new FileProgress(100, 50, 50, TimeSpan.FromSeconds(125)), null));
            Assert.Equal("Valvirel Desktop: Download", model.DisplayText);
            Assert.Equal("50% complete", model.ProgressText);
            Assert.Equal("Estimated time remaining: 2m 5s", model.EstimatedText);

            progress.OnNext(new InstallProgress(InstallProgressType.FailedInstallRetry, null, "Unknown Install Error"));
            Assert.True(model.InErrorState);
            Assert.Equal("Unknown Install Error", model.ErrorText);
            Assert.False(model.ShowSkipStep);

            progress.OnNext(new InstallProgress(InstallProgressType.Installing, null, null));
            Assert.False(model.InErrorState);
            Assert.True(model.ProgressIsIndeterminate);
            Assert.Equal(0, nextCount);

            progress.OnNext(new InstallProgress(InstallProgressType.Complete, null, null));
            Assert.Equal(1, nextCount);
        }

        [Fact]
        public void FirstInstallWizard_WelcomeInstallFinish()
        {
            var service = new ScriptedUpdaterService(new InstallState(true, true), InstallProgressType.Complete);
            var window = _Wizard(service);

            Assert.IsType<WelcomeViewModel>(window.CurrentViewModel);
            ((WelcomeViewModel) window.CurrentViewModel).ContinueButton.Execute(null);

            Assert.Equal(1, service.ChainInstalls);
            var finish = Assert.IsType<FinishViewModel>(window.CurrentViewModel);
            Assert.Equal(2, finish.SuccessHeadings.Count);
            Assert.Null(finish.ErrorText);
            Assert.False(window.ShowCloseButton);
        }

        // A retryable failure keeps the install screen with its error; a final failure moves on,
        // and the finish screen reports that the desktop app did not install.
        [Fact]
        public void FirstInstallWizard_InstallFailure()
        {
            var service = new ScriptedUpdaterService(new InstallState(false, false), InstallProgressType.FailedInstallRetry, InstallProgressType.FailedInstallComplete);
            var window = _Wizard(service);
            ((WelcomeViewModel) window.CurrentViewModel).ContinueButton.Execute(null);

            var install = Assert.IsType<InstallViewModel>(window.CurrentViewModel);
            Assert.True(install.InErrorState);

            install.RetryCommand.Execute(null);

            Assert.Equal(2, service.ChainInstalls);
            var finish = Assert.IsType<FinishViewModel>(window.CurrentViewModel);
            Assert.StartsWith("We were unable to install Valvirel Desktop", finish.ErrorText);
            Assert.True(finish.ShowSupportLink);
        }

        private static MainWindowViewModel _Wizard(IUpdaterService service) =>
            new MainWindowViewModel(new ImmediateSchedulers(), _systemCalls, service,
                new UriOpenerService(_systemCalls, new ApiConstants(), null), new ApiConstants(),
                shouldLaunchInstallerUi: true, forceRunInit: false, forceUpgradeToLatest: false, hideWindow: () => { });

        /// <summary>Each chain install answers with the next scripted progress type.</summary>
        private class ScriptedUpdaterService : IUpdaterService
        {
            private readonly InstallState _state;
            private readonly Queue<InstallProgressType> _results;

            public ScriptedUpdaterService(InstallState state, params InstallProgressType[] results)
            {
                _state = state;
                _results = new Queue<InstallProgressType>(results);
            }

            public int ChainInstalls { get; private set; }

            public IObservable<InstallProgress> PerformChainInstall(bool forceUpgradeToLatest)
            {
                ChainInstalls++;
                var type = _results.Dequeue();
                return Observable.Return(new InstallProgress(type, null, type == InstallProgressType.Complete ? null : "Unknown Install Error"));
            }

            public bool ShouldInstallMachineUpdater() => false;
            public InstallState GetInstallState() => _state;
            public Task CreateCloseChainProcessesTask(CancellationToken token) => Task.CompletedTask;
            public bool CanStartChain() => false;
            public bool LaunchChain() => false;
            public bool ChainRequiresForceUpgrade() => false;
            public IObservable<InstallProgress> PerformMachineUpdaterInstall() => throw new NotSupportedException();
            public IObservable<BackgroundRoutineProgress> PerformBackgroundRoutine(Func<bool> fnIsCancelled, bool runChainInitial) => Observable.Never<BackgroundRoutineProgress>();
            public bool StartOnLaunchRegKeyExists(string applicationFilePath, bool isLocal) => false;
            public void TryAddStartOnLaunchRegKey(string applicationFilePath, bool isLocal) { }
        }

        private class ImmediateSchedulers : IDesktopSchedulerProvider
        {
            public IScheduler ThreadPool => ImmediateScheduler.Instance;
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler WithDelayHandling(IScheduler scheduler) => scheduler;
        }

        private class NoCookies : ICookieStore
        {
            public void SaveCookies(IEnumerable<Cookie> cookies) { }
            public IEnumerable<Cookie> LoadCookies() => Enumerable.Empty<Cookie>();
        }

        /// <summary>The CDN at a loopback address of this machine.</summary>
        private class LoopbackConstants : ApiConstants, IApiConstants
        {
            private readonly string _cdnUrl;
            public LoopbackConstants(string cdnUrl) => _cdnUrl = cdnUrl;
            string IApiConstants.CdnUrl => _cdnUrl;
        }

        /// <summary>A loopback server answering every GET with the same JSON body.</summary>
        private sealed class JsonServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public JsonServer(string json)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}";
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                var body = Encoding.UTF8.GetBytes(json);
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        context.Response.ContentType = "application/json";
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
            }

            public string Url { get; }

            public void Dispose() => _listener.Close();
        }
    }
}
