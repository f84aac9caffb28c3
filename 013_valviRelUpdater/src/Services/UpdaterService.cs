/*
 * Installs, updates and launches the chain application and installs the machine-level updater.
 * Public install and background methods wrap a synchronous routine in an observable from
 * ObservableHelpers.Create on the thread-pool scheduler, and the routine pushes progress through
 * OnNext. The background loop runs until cancelled. On each pass it rebuilds version state from
 * three sources: the installed chain path, the server version buffered by a PreviousActionTracker,
 * and the download folders on disk. It runs each distinct version action once, then starts or
 * closes the chain from the linked-process state, and sleeps for PollFrequency. Downloads land in
 * per-version folders under a per-user parent and a program-files parent, and a success marker
 * file makes a folder valid. Install attempts are counted per version and machine and persisted
 * through ILocalPersistenceShared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Constants;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using VersionPath = valviRel.ServiceLayer.Services.VersionPath;

namespace valviRel.Updater.Services
{
    public class UpdaterService : IUpdaterService
    {
        /// <summary>
        /// Highest number of install attempts for one downloaded version on one machine. It is
        /// passed to the version-state checks and is also the default limit in _RunChainInstaller.
        /// </summary>
        private const int _installAttemptLimit = 2;

        /// <summary>
        /// Run key that holds the start-on-launch value. It is opened under CurrentUser when
        /// isLocal is true, otherwise under LocalMachine.
        /// </summary>
        private const string _HKCU_MicrosoftWindowsCurrentVersionRun_RegKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Value name inside the Run key. The same text is also the folder name under program files
        /// in _GetUpdaterDownloadParentDirectoryMachine.
        /// </summary>
        private const string _updaterStartUp_RegKey = "valviRel Updater";

        /// <summary>
        /// Installer file that a download folder must contain, matched by suffix, before the scan
        /// treats the folder as a download at all.
        /// </summary>
        private const string _downloadFileName = "valvirel.installer.local.msi";
        /// <summary>
        /// Marker file passed to the download call. Its presence is what makes a folder count as a
        /// valid download, and deleting it in _MarkDownloadInvalid demotes the folder to invalid.
        /// </summary>
        private const string _downloadSuccessFileName = "DownloadComplete.txt";
        /// <summary>
        /// Folder name appended to both the local app data parent and the program-files parent.
        /// </summary>
        private const string _updaterDownloadDirectory = "valviRel Updater Download";

        /// <summary>
        /// The chain's process name is this file name with ".exe" removed.
        /// </summary>
        private const string _chainExeName = "valviRel.Host.exe";

        /// <summary>
        /// Caches the server's validity answer for each installed version, so _IsChainVersionValid
        /// calls the API at most once per version for this instance. Unknown answers are not
        /// stored.
        /// </summary>
        private readonly ConcurrentDictionary<Version, bool> _cacheChainVersionValid = new ConcurrentDictionary<Version, bool>();
        private readonly IScheduler _threadPoolScheduler;
        private readonly ICloseProcessService _closeProcessService;
        private readonly IAppSettings _appSettings;
        private readonly IApiClientShared _apiClient;
        private readonly ILocalPersistenceShared _localPersistence;
        private readonly ISystemCalls _systemCalls;
        private readonly IUpdaterInstallHelper _updaterInstallerHelper;
        private readonly IMachineReportingService _machineReportingService;
        private readonly IShortcutService _shortcutService;

        /// <summary>
        /// Only stores the dependencies. No work or validation happens here.
        /// </summary>
        public UpdaterService(IScheduler threadPoolScheduler,
            ICloseProcessService closeProcessService,
            IAppSettings appSettings,
            IApiClientShared apiClient,
            ILocalPersistenceShared localPersistence,
            ISystemCalls systemCalls,
            IUpdaterInstallHelper updaterInstallerHelper,
            IMachineReportingService machineReportingService,
            IShortcutService shortcutService)
        {
            _threadPoolScheduler = threadPoolScheduler;
            _closeProcessService = closeProcessService;
            _appSettings = appSettings;
            _apiClient = apiClient;
            _localPersistence = localPersistence;
            _systemCalls = systemCalls;
            _updaterInstallerHelper = updaterInstallerHelper;
            _machineReportingService = machineReportingService;
            _shortcutService = shortcutService;
        }

        /// <summary>
        /// True only when no chain process is running for the current user and an installed chain
        /// file path can be found.
        /// </summary>
        public bool CanStartChain()
        {
            var isChainRunning = _ChainIsRunning();
            if (isChainRunning)
            {
                return false;
            }

            return _GetInstallChainFilePath() != null;
        }

        /// <summary>
        /// Launches the installed chain with no arguments. Returns false when it is not installed,
        /// when the file is missing, or when StartProcessSafe returns null.
        /// </summary>
        public bool LaunchChain()
        {
            var chainPath = _GetInstallChainFilePath();
            if (chainPath == null)
            {
                return false;
            }

            return _StartProcess(chainPath, null);
        }

        /// <summary>
        /// Closes every chain process about every 50 ms until the token is cancelled. The token is
        /// also given to Task.Run, so cancelling before the task starts leaves it in the canceled
        /// state.
        /// </summary>
        public Task CreateCloseChainProcessesTask(CancellationToken token)
        {
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    _CloseAllChainProcesses();
                    await _systemCalls.TaskDelay(TimeSpan.FromMilliseconds(50));
                }
            }, token);
        }

        /// <summary>
        /// True only when the updater is not yet installed at machine level and the current user
        /// can start an elevated process.
        /// </summary>
        public bool ShouldInstallMachineUpdater()
        {
            var pathData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls);
            if (pathData.IsInstalledAtMachineLevel)
            {
                // Already installed, do not need to install again
                return false;
            }

            // Can only safely start admin process from a user with admin, check this.
            var canRunAsAdmin = _systemCalls.CanRunAsAdmin();
            return canRunAsAdmin;
        }

        /// <summary>
        /// Snapshot of two flags: whether an installed chain path is found, and whether the updater
        /// sits at machine level.
        /// </summary>
        public InstallState GetInstallState()
        {
            var chainInstallPath = _GetInstallChainFilePath();
            var pathData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls);
            return new InstallState(chainInstallPath != null, pathData.IsInstalledAtMachineLevel);
        }

        /// <summary>
        /// Builds a fresh tracker with runChainInitial false and reads the current version state.
        /// VersionStateData.CanSuggestForceUpgrade then decides, using the machine id and the
        /// attempt limit.
        /// </summary>
        public bool ChainRequiresForceUpgrade()
        {
            var tracker = _CreateTracker(false);

            var versionStateData = _GetVersionStateData(tracker);
            var machineId = _GetMachineIdentifierSafe();

            return versionStateData.CanSuggestForceUpgrade(tracker, machineId, _installAttemptLimit);
        }

        /// <summary>
        /// The observable completes when _PerformBackgroundRoutine returns, which happens only
        /// after fnIsCancelled reports true.
        /// </summary>
        public IObservable<BackgroundRoutineProgress> PerformBackgroundRoutine(Func<bool> fnIsCancelled, bool runChainInitial)
        {
            return ObservableHelpers.Create<BackgroundRoutineProgress>(_threadPoolScheduler, obs =>
            {
                _PerformBackgroundRoutine(fnIsCancelled, runChainInitial, obs.OnNext);
            }, autoRaiseComplete: true);
        }

        /// <summary>
        /// When forceUpgradeToLatest is true, a newer installer is downloaded and installed even if
        /// a chain is already installed.
        /// </summary>
        public IObservable<InstallProgress> PerformChainInstall(bool forceUpgradeToLatest)
        {
            return _PerformWithProgress(act => _PerformChainDownloadAndInstall(act, forceUpgradeToLatest));
        }

        public IObservable<InstallProgress> PerformMachineUpdaterInstall()
        {
            return _PerformWithProgress(_PerformMachineUpdaterDownloadAndInstall);
        }

        /// <summary>
        /// True only when the stored Run value equals applicationFilePath exactly. A missing key or
        /// value yields null and so false. Exceptions make PerformWithDefault return false.
        /// </summary>
        public bool StartOnLaunchRegKeyExists(string applicationFilePath, bool isLocal)
        {
            return PerformSafe.PerformWithDefault(() =>
                {
                    var regKey = _HKCU_MicrosoftWindowsCurrentVersionRun_RegKey;
                    var hkcu = isLocal ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
                    var result = hkcu.OpenSubKey(regKey)?.GetValue(_updaterStartUp_RegKey) as string;
                    return applicationFilePath.Equals(result);
                },
                false, "Updater StartOnLaunchRegKeyExists");
        }

        /// <summary>
        /// Does nothing for blank paths or when the same value is already present. Otherwise it
        /// opens the Run key for writing, creates the key if it is absent, and sets the value.
        /// Errors are swallowed by PerformSafe.ActionNoLog.
        /// </summary>
        public void TryAddStartOnLaunchRegKey(string applicationFilePath, bool isLocal)
        {
            if (applicationFilePath.IsNullEmptyOrWhiteSpace())
            {
                return;
            }

            var exists = StartOnLaunchRegKeyExists(applicationFilePath, isLocal);
            if (exists)
            {
                return;
            }

            PerformSafe.ActionNoLog(() =>
            {
                var regKey = _HKCU_MicrosoftWindowsCurrentVersionRun_RegKey;
                var hkcu = isLocal ? Microsoft.Win32.Registry.CurrentUser : Microsoft.Win32.Registry.LocalMachine;
                var key = hkcu.OpenSubKey(regKey, true) ?? hkcu.CreateSubKey(regKey, true);
                key.SetValue(_updaterStartUp_RegKey, applicationFilePath);
            });
        }

        /// <summary>
        /// Reports Begin first. It then ends in one of three ways: Complete when already installed
        /// and not forced; Downloading events followed by a FailedDownload; or Installing followed
        /// by Complete or FailedInstallRetry.
        /// </summary>
        private void _PerformChainDownloadAndInstall(Action<InstallProgress> onProgressChanged, bool forceUpgradeToLatest)
        {
            onProgressChanged(_Begin());

            var tracker = _CreateTracker(false);
            var versionData = _GetVersionStateData(tracker);

            // Without force, any installed chain ends the flow here, whatever its version.
            if (!forceUpgradeToLatest && versionData.InstalledChainPath != null /*is installed*/)
            {
                onProgressChanged(_Complete()); // Is already installed
                return;
            }

            // A download is needed when no valid download exists, or when forcing and the server
            // version is newer than the local download. Example: local download 2.1, web 2.3,
            // force → download. If the web version is null, the local download is installed as it
            // is.
            if (versionData.LatestDownloadInstallerPath == null
                || (forceUpgradeToLatest
                    && versionData.LatestWebVersion != null
                    && (versionData.LatestDownloadInstallerPath.Version < versionData.LatestWebVersion)))
            {
                onProgressChanged(_InitialFileProgress());

                var downloadResult = _DownloadLatestChainInstaller(tracker, fp => { onProgressChanged(_FromDownloadProgress(fp)); });
                if (!downloadResult.Success)
                {
                    onProgressChanged(_FailedDownload(downloadResult.Error));
                    return;
                }
            }

            // Version state is rebuilt so the folder just written is found by a fresh disk scan.
            tracker = _CreateTracker(false); // Reset this
            versionData = _GetVersionStateData(tracker);

            var versionDownload = versionData.LatestDownloadInstallerPath?.Version;
            // A successful download that still yields no valid folder ends as a download failure
            // rather than trying to install nothing.
            if (versionDownload == null)
            {
                Serilog.Log.Error("Could not find download just completed");
                onProgressChanged(_FailedDownload("Could not find Valvirel Desktop download"));
                return;
            }

            var versionInstall = versionData.InstalledChainPath?.Version;
            // Example: installed 2.3 and downloaded 2.3 → Complete without running the installer.
            // Installed 2.1 and downloaded 2.3 → install.
            if (versionInstall != null && versionInstall >= versionDownload)
            {
                onProgressChanged(_Complete()); // Is already installed
                return;
            }

            onProgressChanged(_InstallBegin());

            // A null attempt limit removes the per-version cap on this user-started path.
            // forceUpgradeToLatest is also passed on as the switch that forces MSI extraction over
            // the existing install.
            var installResult = _RunChainInstaller(tracker, versionData, forceUpgradeToLatest, null);
            if (!installResult.Item2.Success)
            {
                onProgressChanged(_FailedInstallRetry(installResult.Item2.Error));
                return;
            }

            onProgressChanged(_Complete());
        }

        /// <summary>
        /// Skips the work when the updater is already installed at machine level. Otherwise it
        /// fetches updater version data, downloads from MachineUrl and runs a machine install.
        /// StartProcessType then maps to the final event: Success → Complete, FailedUAC → retryable
        /// failure, anything else → FailedInstallComplete.
        /// </summary>
        private void _PerformMachineUpdaterDownloadAndInstall(Action<InstallProgress> onProgressChanged)
        {
            onProgressChanged(_Begin());

            var pathData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls);
            if (pathData.IsInstalledAtMachineLevel)
            {
                onProgressChanged(_Complete()); // Is already installed
                return;
            }

            var responseTask = Task.Run(() => ApiClientResponseHandlerShared.GetUpdaterVersionDataWithResponse(_apiClient));
            // Blocks this routine until the API response arrives. A failed response ends the flow
            // before any download progress is sent.
            var updaterVersionResponse = responseTask.Result;

            if (!updaterVersionResponse.Success)
            {
                // Currently we cannot tell the difference between an API fail or a 400 or something significant.
                // We must limit API calls though, so once we've got to this point we'll just assume something is wrong.

                onProgressChanged(_FailedDownload("Could not contact Server to get Application Version"));
                return;
            }

            onProgressChanged(_InitialFileProgress());

            // Download progress is forwarded as Downloading events. The Result of a successful
            // download is what PerformUpdaterInstall receives.
            var downloadTask = Task.Run(()=> _updaterInstallerHelper.PerformUpdaterDownload(updaterVersionResponse.Result.MachineUrl,  InstallLocation.Machine, (fp => { onProgressChanged(_FromDownloadProgress(fp)); })));
            var downloadResult = downloadTask.Result;
            if (!downloadResult.Success)
            {
                onProgressChanged(_FailedDownload(downloadResult.Error));
                return;
            }

            onProgressChanged(_InstallBegin());

            var installTask = Task.Run(() => _updaterInstallerHelper.PerformUpdaterInstall(InstallLocation.Machine, downloadResult.Result));
            var installResult = installTask.Result;
            switch (installResult)
            {
                case StartProcessType.Success:
                    onProgressChanged(_Complete());
                    break;
                case StartProcessType.FailedUAC:
                    onProgressChanged(_FailedInstallRetry("This step requires admin permissions, please ensure you click 'yes' when prompted by a pop-up asking your permission to run an Valvirel program.\n\nIf you cannot give this permission, or don't see this dialog, please skip this step."));
                    break;
                case StartProcessType.FailedUnknown:
                // FailedUnknown and any unrecognised value share the non-retry failure type.
                default:
                    onProgressChanged(_FailedInstallComplete("Unknown Install Error"));
                    break;
            }
        }

        /// <summary>
        /// Each factory fills only the part of InstallProgress that its type uses: file progress
        /// for Downloading, an error text for the failure types.
        /// </summary>
        private static InstallProgress _Begin()
        {
            return new InstallProgress(InstallProgressType.Begin, null, null);
        }


        /// <summary>
        /// A zero-progress Downloading event, sent before the download starts so listeners move
        /// into the Downloading state before the first chunk is reported.
        /// </summary>
        private static InstallProgress _InitialFileProgress()
        {
            var progress = new FileProgress(null, 0, 0, null);
            return _FromDownloadProgress(progress);
        }

        private static InstallProgress _FromDownloadProgress(FileProgress fp)
        {
            return new InstallProgress(InstallProgressType.Downloading, fp, null);
        }

        private static InstallProgress _FailedDownload(string error)
        {
            return new InstallProgress(InstallProgressType.FailedDownload, null, error);
        }

        private static InstallProgress _InstallBegin()
        {
            return new InstallProgress(InstallProgressType.Installing, null, null);
        }

        private static InstallProgress _FailedInstallRetry(string error)
        {
            return new InstallProgress(InstallProgressType.FailedInstallRetry, null, error);
        }

        private static InstallProgress _FailedInstallComplete(string error)
        {
            return new InstallProgress(InstallProgressType.FailedInstallComplete, null, error);
        }

        private static InstallProgress _Complete()
        {
            return new InstallProgress(InstallProgressType.Complete, null, null);
        }

        /// <summary>
        /// The first event describes the system before any action runs. Each later pass works in
        /// order: run pending version actions, rebuild state from the previous state, emit it,
        /// start or close the chain, then sleep. The previous state carries forward so that known
        /// process ids can be reused.
        /// </summary>
        private void _PerformBackgroundRoutine(Func<bool> fnIsCancelled, bool runChainInitial, Action<BackgroundRoutineProgress> onNextProgressEvent)
        {
            var tracker = _CreateTracker(runChainInitial);

            // Starting from SystemStateData.Empty means the first pass has no known process ids,
            // so both id lookups search by name.
            var previousSystem = SystemStateData.Empty;
            _InvokeProgressChange(onNextProgressEvent, BackgroundRoutineProgress.FromSystemState(_GetSystemStateData(previousSystem, tracker)));

            while (!fnIsCancelled())
            {
                _PerformNextActions(onNextProgressEvent, tracker);

                var nextSystem = _GetSystemStateData(previousSystem, tracker);
                _InvokeProgressChange(onNextProgressEvent, BackgroundRoutineProgress.FromSystemState(nextSystem));

                _ProcessPostVersionAction(nextSystem.LinkedProcessState, nextSystem.ChainState, tracker);

                // Cancellation is checked only between passes. Stopping can therefore take up to
                // one poll interval plus the time the actions take.
                _systemCalls.ThreadSleep((int)_appSettings.PollFrequency.TotalMilliseconds);

                previousSystem = nextSystem;
            }
        }

        /// <summary>
        /// Turns a routine that takes a progress callback into an observable. Completion is raised
        /// after the routine returns.
        /// </summary>
        private IObservable<InstallProgress> _PerformWithProgress(Action<Action<InstallProgress>> fnPerform)
        {
            return ObservableHelpers.Create<InstallProgress>(_threadPoolScheduler, obs =>
            {
                fnPerform(obs.OnNext);
            }, autoRaiseComplete: true);
        }

        /// <summary>
        /// The tracker is seeded with the persisted latest install attempt, so the attempt limit
        /// carries over between runs. The server version is supplied through a callback, which the
        /// tracker uses together with PollWebVersionFrequency.
        /// </summary>
        private PreviousActionTracker _CreateTracker(bool runChainInitial)
        {
            var initialInstallCount = _localPersistence.GetLatestAttemptedChainInstall();

            var tracker = new PreviousActionTracker(runChainInitial, initialInstallCount, _appSettings.PollWebVersionFrequency, () =>
            {
                var serverChainVersionData = _GetServerChainVersion().Result;
                // A missing server result becomes a null ChainVersionData instead of an exception.
                if (serverChainVersionData == null)
                {
                    return null;
                }
                // A missing or unparseable version string gives a null version, but the URL,
                // release time and ramp period are still returned.
                var version = serverChainVersionData.Version?.TryParseVersion();
                return new ChainVersionData(version, serverChainVersionData.Url, serverChainVersionData.ReleasedAt, serverChainVersionData.UpgradeRampPeriodHours);
            });
            return tracker;
        }

        /// <summary>
        /// In run-initial mode the chain is started first, and a successful start skips the
        /// linked-process handling for this pass. _TryStartChain returns false when the chain was
        /// already running, so in that case the switch below still runs. An unknown state throws
        /// and ends the background routine.
        /// </summary>
        private void _ProcessPostVersionAction(LinkedProcessState linkedProcessState, ChainState chainState, PreviousActionTracker tracker)
        {
            var runChainInitial = tracker.RunChainInitial;
            if (runChainInitial)
            {
                var chainRunningOrStarted = _TryStartChain(chainState, tracker);
                if (chainRunningOrStarted)
                {
                    return;
                }
            }

            switch (linkedProcessState)
            {
                case LinkedProcessState.On:
                    {
                        break;
                    }
                case LinkedProcessState.SwitchedOn:
                    {
                        // HasAutoOpenedChain is set only when this routine actually launched the
                        // chain. A chain that was already running when the linked process switched
                        // on is therefore not closed on switch-off, unless the flag was set
                        // earlier.
                        var didStartChain = _TryStartChain(chainState, tracker);
                        if (didStartChain)
                        {
                            tracker.HasAutoOpenedChain = true;
                        }

                        break;
                    }
                case LinkedProcessState.SwitchedOff:
                    {
                        _CloseChainIfAutoOpened(tracker);
                        break;
                    }
                case LinkedProcessState.Off:
                    {
                        _CloseChainIfAutoOpened(tracker);
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
            }
        }

        /// <summary>
        /// Returns true only when it launched the chain. An already running chain is marked running
        /// on the tracker but returns false, and a missing install returns false. The result of
        /// _StartProcess is not used: the tracker is marked running after any launch attempt.
        /// </summary>
        private bool _TryStartChain(ChainState chainState, PreviousActionTracker tracker)
        {
            var isChainRunningOrStarted = chainState.IsRunning;
            if (isChainRunningOrStarted)
            {
                tracker.MarkChainRunning();
                return false;
            }

            var isChainInstalled = chainState.IsInstalled;
            if (!isChainInstalled)
            {
                return false;
            }

            _StartProcess(chainState.InstalledFilePath, null);
            tracker.MarkChainRunning();

            return true;
        }

        /// <summary>
        /// Repeatedly asks the version state for the next action and performs it. State is rebuilt
        /// after each action, so for example a download can be followed by an install in the same
        /// pass. The validator ends the loop the first time an action repeats, so each action runs
        /// at most once per pass. A steady state such as UpToDate ends the loop on its second
        /// appearance.
        /// </summary>
        private void _PerformNextActions(Action<BackgroundRoutineProgress> onNextProgress, PreviousActionTracker tracker)
        {
            var validator = new SingleActionValidator();

            while (true)
            {
                var versionData = _GetVersionStateData(tracker);
                var versionAction = versionData.GetVersionAction(tracker, _installAttemptLimit, _systemCalls);

                var canExecute = validator.CanRunActionAndRegister(versionAction);
                if (!canExecute)
                {
                    break;
                }

                var performResult = _PerformVersionAction(versionData, versionAction, tracker,
                    progPct => { _InvokeProgressChange(onNextProgress, BackgroundRoutineProgress.FromVersionAction(versionAction, null, true, progPct)); });

                _InvokeProgressChange(onNextProgress, BackgroundRoutineProgress.FromVersionAction(versionAction, performResult.Item2, performResult.Item1, null));
            }
        }

        /// <summary>
        /// The progress is always sent first. The verbose log summary is written only when
        /// LogVerbose is set.
        /// </summary>
        private void _InvokeProgressChange(Action<BackgroundRoutineProgress> onNextProgress, BackgroundRoutineProgress progress)
        {
            onNextProgress(progress);

            if (_appSettings.LogVerbose)
            {
                var log = $"Is Valvirel Desktop Installed: {progress.SystemState?.ChainState.IsInstalled}\n" +
                          $"Should Show: {progress.SystemState?.ShouldShowState}\n" +
                          $"Action: {progress.VersionAction} ({progress.DidPerformVersionAction})\n" +
                          $"DownloadProgress: {progress.DownloadProgress}";
                Serilog.Log.Verbose(log);
            }
        }

        /// <summary>
        /// Returns whether the action counts as done, plus an error text. NonePossible and UpToDate
        /// do nothing and report done. The install cases pass on the first value from
        /// _RunChainInstaller, which is true even for the too-many-attempts failure. An unknown
        /// action throws.
        /// </summary>
        private (bool did, string error) _PerformVersionAction(VersionStateData versionData, VersionStateAction action, PreviousActionTracker tracker, Action<double> onProgressChanged)
        {
            Serilog.Log.Verbose($"Action: {action}");
            switch (action)
            {
                case VersionStateAction.NonePossible:
                case VersionStateAction.UpToDate:
                    return (true, null);

                case VersionStateAction.DeleteDirectories:
                    _DeleteDirectories(versionData.DeleteDirectories);
                    return (true, null);

                case VersionStateAction.DownloadLatestInstaller:
                    {
                        var result = _DownloadLatestChainInstaller(tracker,
                            progress =>
                            {
                                // Download events without a percentage are dropped here, because
                                // the callback takes only a number.
                                if (progress.ProgressPercent.HasValue)
                                {
                                    onProgressChanged(progress.ProgressPercent.Value);
                                }
                            });

                        return (result.Success, result.Error);
                    }

                case VersionStateAction.RunInstallerFirstTime:
                case VersionStateAction.RunInstallerUpdate:
                    {
                        var result = _RunChainInstaller(tracker, versionData);
                        return (result.Item1, result.Item2?.Error);
                    }

                default:
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }

        /// <summary>
        /// Gets the server version first. Status 407 or 503 gives the firewall message, and any
        /// other failure gives a general message. Downloads for one version are capped using the
        /// tracker's count. The new folder is built from the version and the current time under the
        /// local parent. On success, a copy is made under the machine parent, but only when that
        /// parent already exists.
        /// </summary>
        private Result _DownloadLatestChainInstaller(PreviousActionTracker tracker, Action<FileProgress> onProgressChanged)
        {
            var responseResult = _GetServerChainVersion();
            if (!responseResult.Success)
            {
                var statusCode = responseResult.Message?.StatusCode;
                if (statusCode == HttpStatusCode.ProxyAuthenticationRequired || statusCode == HttpStatusCode.ServiceUnavailable)
                {
                    return Result.Fail("There appears to be a firewall blocking our connection.\nPlease ask your IT admin to contact support@vendor.example");

                }
                return Result.Fail("Please try installing with admin permissions, otherwise check your internet connection.\nIf you are still having issues, please contact support@vendor.example");
            }

            var response = responseResult.Result;
            var version = response.Version?.TryParseVersion();

            var attemptCount = tracker.DownloadAttemptCountFor(version);
            // Example: a count of 3 still downloads, making a fourth attempt, while a count of 4
            // is refused.
            if (attemptCount > 3)
            {
                Serilog.Log.Error("Download limit reached. Previous download attempts: {version} {attemptCount}", version, attemptCount);
                return Result.Fail($"We've tried downloading Valvirel Desktop {3} times and have stopped attempting to download now");
            }

            var updaterDownloadDirectory = _GetUpdaterDownloadParentDirectoryLocal();
            // The same timestamp is reused for the machine copy's folder path, so both paths are
            // built from identical inputs.
            var now = DateTime.Now;
            var newDownloadDirectory = ChainDownloadDirectoryHelper.BuildNewDownloadDirectoryPath(_systemCalls, updaterDownloadDirectory, version, now);
            if (newDownloadDirectory == null)
            {
                return Result.Fail("Could not download to null download directory");
            }

            var downloadResult = _DownloadChainInstaller(response.Url, newDownloadDirectory, _downloadFileName, _downloadSuccessFileName, onProgressChanged);

            // The attempt is counted whether or not the download succeeded, so failing downloads
            // also use up the cap.
            tracker.IncrementDownloadAttemptFor(version);

            if (downloadResult.Success)
            {
                // Only copy when the machine directory already exists, as we don't want to raise unauthorised exceptions at the top level directory
                var machineDownloadDirectory = _GetUpdaterDownloadParentDirectoryMachine();
                if (machineDownloadDirectory != null && _systemCalls.DirectoryExists(machineDownloadDirectory))
                {
                    var machineTargetDirectory = ChainDownloadDirectoryHelper.BuildNewDownloadDirectoryPath(_systemCalls, machineDownloadDirectory, version, now);
                    if (machineTargetDirectory == null)
                    {
                        return Result.Fail("Could not copy download to null target directory");
                    }

                    _systemCalls.DirectoryCopySafe(newDownloadDirectory, machineTargetDirectory);
                }
            }

            return downloadResult;
        }

        /// <summary>
        /// Deletes and recreates the target folder first, so leftover files, including an old
        /// success marker, cannot make a partial download look valid. Exceptions inside the
        /// download task become a Fail carrying the last percentage. The outer catch handles
        /// exceptions raised while waiting on Result.
        /// </summary>
        private Result _DownloadChainInstaller(string versionUrl, string targetDirectory, string targetFile, string downloadSuccessFileName, Action<FileProgress> onProgressChangedd)
        {
            _systemCalls.DirectoryDeleteSafe(targetDirectory, true);
            _systemCalls.DirectoryCreateDirectorySafe(targetDirectory);

            double progressPercent = 0;
            try
            {
                var downloadTask = Task.Run(async () =>
                {
                    try
                    {
                        var result = await _apiClient.DownloadChainWithProgress(versionUrl, targetDirectory, targetFile, downloadSuccessFileName, progress =>
                        {
                            // Keeps the last reported percentage, or 0 when none is given, for the
                            // error logs.
                            progressPercent = (progress?.ProgressPercent).GetValueOrDefault();
                            onProgressChangedd(progress);
                        });

                        return result;
                    }
                    catch (Exception innerException)
                    {
                        Serilog.Log.Error(innerException, $"Download valviRel Desktop Installer\nTask Exception on Wait\nProgress: {progressPercent} (%)");
                        return Result.Fail(innerException.Message);
                    }
                });
                return downloadTask.Result;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, $"Download valviRel Desktop Installer\nTask Exception escaped loop\nProgress: {progressPercent} (%)");
                return Result.Fail(e.Message);
            }
        }

        /// <summary>
        /// Refuses when system state says an install cannot run, or when no valid download exists.
        /// Attempts are counted per download version and machine id. Example with the limit 2: a
        /// count of 1 installs, while a count of 2 skips. On a skip, the method logs the file
        /// details, invalidates the newest valid download, deletes every other download folder, and
        /// returns (true, Fail).
        /// </summary>
        private (bool, Result) _RunChainInstaller(PreviousActionTracker tracker, VersionStateData versionData, bool enableMsiForceExtractOverExisting = false, int? installAttemptLimit = _installAttemptLimit)
        {
            var systemState = _GetSystemStateData(SystemStateData.Empty, tracker);
            var canInstall = systemState.CanInstall;
            if (!canInstall)
            {
                return (false, Result.Fail("We can't install Valvirel Desktop while it is being installed or running"));
            }

            var versionDownloadData = versionData.LatestDownloadInstallerPath;
            if (versionDownloadData == null)
            {
                return (false, Result.Fail("It looks like Valvirel Desktop isn't downloaded"));
            }

            var fileToInstallPath = versionDownloadData.FilePath;
            var versionDownload = versionDownloadData.Version;
            var machineId = _GetMachineIdentifierSafe();
            var attemptedInstallCounter = tracker.InstallAttempt.CountFor(versionDownload, machineId);

            // A null limit means no cap, which is what the user-started install in
            // _PerformChainDownloadAndInstall uses.
            var shouldAttemptInstall = installAttemptLimit == null || attemptedInstallCounter < installAttemptLimit;
            if (!shouldAttemptInstall)
            {
                // Do not attempt to install again, we don't want to annoy the user
                var fileExists = PerformSafe.PerformWithDefault(() => _systemCalls.FileExists(fileToInstallPath), false, "UpdaterRoutineService: File Exists");
                var fileSize = PerformSafe.PerformWithDefault(() => _systemCalls.GetFileSizeBytes(fileToInstallPath), null, "UpdaterRoutineService: File Size");
                var fileActualVersion = _systemCalls.GetFileVersionSafe(fileToInstallPath, "UpdaterRoutineService");
                Serilog.Log.Information("Multiple attempts at installing version {version} from {filePath}.\nExists: {exists}\nSize bytes: {sizeBytes}\nActual Version: {actualVersion}", versionDownload, fileToInstallPath, fileExists, fileSize, fileActualVersion);

                var downloadInfos = _GetDownloadDirectoryInfos();
                var latestDownloadInfo = downloadInfos.Where(x => x.DownloadValid && x.VersionPath?.Version != null).OrderByDescending(x => x.VersionPath.Version).FirstOrDefault();
                if (latestDownloadInfo != null)
                {
                    // Removing the marker makes this folder invalid. The next scan will list it
                    // for deletion, and a new download is needed before installing again.
                    _MarkDownloadInvalid(latestDownloadInfo.Directory, _downloadSuccessFileName);

                    var otherDirectories = downloadInfos.Where(x => x != latestDownloadInfo).Select(x => x.Directory).ToArray();
                    _DeleteDirectories(otherDirectories);
                }

                return (true, Result.Fail("Too many attempts installing Valvirel Desktop"));
            }

            // Runs after every install attempt, successful or not. It increments the in-memory
            // count. It then persists a fresh count of 1 for this version and machine on success,
            // or the tracker's current count on failure.
            var installWaiter = _TrackedChainInstall(tracker, fileToInstallPath, enableMsiForceExtractOverExisting, didInstall =>
            {
                // Doesn't matter if we install into an existing version/machine, mark as full attempt to prevent partial downloads
                tracker.IncrementInstallAttemptFor(versionDownload, machineId);

                var newInstallCount = didInstall
                    ? new VersionCount(versionDownload, 1, machineId)
                    : tracker.InstallAttempt;
                _localPersistence.SetLatestAttemptedChainInstall(newInstallCount);
            });

            // Blocks until the async install, including its 10-minute token, has finished.
            var retryResult = installWaiter.Result;
            return retryResult;
        }

        private string _GetMachineIdentifierSafe()
        {
            return _systemCalls.GetMachineIdentifierSafe();
        }

        /// <summary>
        /// Forces MSI extraction in three cases: the caller asks for it, there is no existing
        /// install folder, or the server reports the installed version as not valid. An unknown
        /// validity is null, and null == false is false, so unknown validity does not force
        /// extraction. CanInstall is checked again just before the installer starts, after the
        /// validity call.
        /// </summary>
        private async Task<(bool, Result)> _TrackedChainInstall(PreviousActionTracker tracker, string installerFilePath, bool enableMsiForceExtractOverExisting, Action<bool> fnPostInstallAttempt)
        {
            var installed = UpdaterHelpers.GetInstalledChainPath(_systemCalls);
            var existingInstallFilePath = installed?.FilePath;
            var existingInstallDirectory = !existingInstallFilePath.IsNullOrEmpty()
                ? _systemCalls.DirectoryFromFilePathSafe(existingInstallFilePath)
                : null;

            var source = _systemCalls.CreateCancellationTokenSource(TimeSpan.FromMinutes(10));

            var enableMsiForceExtract = enableMsiForceExtractOverExisting
                                        || existingInstallDirectory == null || await _IsChainVersionValid(installed?.Version) == false;

            var systemState = _GetSystemStateData(SystemStateData.Empty, tracker);
            var canInstall = systemState.CanInstall;
            if (!canInstall)
            {
                return (false, Result.Fail("We can't install Valvirel Desktop while it is being installed or running"));
            }

            // Extraction targets the existing install folder, or the application load folder when
            // no install exists.
            var arguments = enableMsiForceExtract
                ? new MsiExtractArgs(existingInstallDirectory ?? UpdaterHelpers.GetApplicationLoadDirectory(_systemCalls), "valviRel")
                : null;

            // The install runs quietly for the current-user chain with a 10-minute cancellation
            // token. Success is judged only by StartSuccess on the result.
            var installResult = await InstallHelper.InstallQuiet(_systemCalls, ValvirelProduct.CurrentUserChain, existingInstallDirectory, installerFilePath, _GetInstallChainVersion, arguments, false, source.Token);
            var didSucceed = installResult.StartSuccess();

            fnPostInstallAttempt(didSucceed);

            // After a successful install, persists that some user has installed the chain, reports
            // the newly read install path, and creates a desktop icon when a file path is found.
            if (didSucceed)
            {
                _localPersistence.SetAnyUserHasInstalledChain();
                var newPath = UpdaterHelpers.GetInstalledChainPath(_systemCalls);
                _machineReportingService.ReportMachineState(newPath);

                var newInstallFilePath = newPath?.FilePath;
                if (!newInstallFilePath.IsNullOrEmpty())
                {
                    _shortcutService.CreateChainDesktopIcon(newInstallFilePath, "valviRel.Host");
                }
            }

            var result = didSucceed
                ? Result.Succeed()
                : Result.Fail("Unknown Installation Error");
            // The first value is true whenever the installer was reached. Only the Result tells
            // success from failure.
            return (true, result);
        }

        /// <summary>
        /// A null version gives null. A cached version returns its stored answer. Otherwise the
        /// unauthenticated endpoint is queried: a missing validity gives null and is not cached,
        /// Valid gives true, and any other value gives false. Both true and false are stored.
        /// </summary>
        private async Task<bool?> _IsChainVersionValid(Version version)
        {
            if (version == null)
            {
                return null;
            }

            var cached = _cacheChainVersionValid.TryGetStruct(version, null);
            if (cached != null)
            {
                return cached;
            }

            var result = await ApiClientResponseHandlerShared.GetIsChainVersionValidUnauthedWithResponse(_apiClient, version);
            var validity = result?.Result?.Validity;
            if (validity == null)
            {
                return null;
            }

            var isValid = validity == VersionValidityResponse.VersionValidity.Valid;
            _cacheChainVersionValid[version] = isValid;
            return isValid;
        }

        private string _GetInstallChainFilePath()
        {
            return UpdaterHelpers.GetInstalledChainPath(_systemCalls)?.FilePath;
        }

        private VersionPath _GetInstallChainVersion()
        {
            return UpdaterHelpers.GetInstalledChainPath(_systemCalls);
        }

        /// <summary>
        /// WithNext combines four inputs: system-provider process ids, a lazy installer-running
        /// check, chain process ids, and fresh version data. The previous state is passed so that
        /// still-living process ids can be kept.
        /// </summary>
        private SystemStateData _GetSystemStateData(SystemStateData previous, PreviousActionTracker tracker)
        {
            var nextState = previous.WithNext(
                _GetSystemProviderProcessIds(previous),
                _InstallerIsRunning(),
                _GetChainProcessIds(previous),
                _GetVersionStateData(tracker));
            return nextState;
        }

        /// <summary>
        /// Combines the installed chain path, the tracker's buffered server version, and the newest
        /// valid download together with the folders marked for deletion.
        /// </summary>
        private VersionStateData _GetVersionStateData(PreviousActionTracker tracker)
        {
            var installedChainPath = UpdaterHelpers.GetInstalledChainPath(_systemCalls);
            var versionBuffered = tracker.GetVersionBuffered();
            var existingDownload = _GetLatestExistingDownloadPath();
            return new VersionStateData(installedChainPath, versionBuffered, existingDownload.VersionPath, existingDownload.DeleteDirectories);
        }

        /// <summary>
        /// Blocks the calling thread until the API response is available.
        /// </summary>
        private WrappedHttpResult<ChainVersionResponse> _GetServerChainVersion()
        {
            var task = Task.Run(() => ApiClientResponseHandlerShared.GetChainVersionWithResponse(_apiClient));
            return task.Result;
        }

        /// <summary>
        /// Result of scanning one download folder. VersionPath is null whenever DownloadValid is
        /// false.
        /// </summary>
        private class DownloadDirectoryInfo
        {
            public DownloadDirectoryInfo(string directory, VersionPath versionPath, bool downloadValid)
            {
                Directory = directory;
                VersionPath = versionPath;
                DownloadValid = downloadValid;
            }

            public string Directory { get; }
            public VersionPath VersionPath { get; }
            public bool DownloadValid { get; }
        }

        /// <summary>
        /// Remembers the actions already run in one pass. HashSet.Add returns false for a
        /// duplicate, which refuses the repeated action.
        /// </summary>
        private class SingleActionValidator
        {
            private readonly HashSet<VersionStateAction> _runActions = new HashSet<VersionStateAction>();

            public bool CanRunActionAndRegister(VersionStateAction action)
            {
                var canRegisterAction = _runActions.Add(action);
                return canRegisterAction;
            }
        }

        private class ExistingDownloadData
        {
            public ExistingDownloadData(VersionPath versionPath, string[] deleteDirectories)
            {
                VersionPath = versionPath;
                DeleteDirectories = deleteDirectories;
            }

            public VersionPath VersionPath { get; }
            public string[] DeleteDirectories { get; }
        }

        /// <summary>
        /// The newest valid download wins by version. Every invalid folder and every valid folder
        /// with a different version is marked for deletion. Example: valid 2.1, valid 2.3 and one
        /// invalid folder → keep 2.3, delete the others. Local and machine folders that hold the
        /// same newest version are both kept.
        /// </summary>
        private ExistingDownloadData _GetLatestExistingDownloadPath()
        {
            var downloadDirectoryInfos = _GetDownloadDirectoryInfos();

            var latest = downloadDirectoryInfos
                .Where(x => x.DownloadValid && x.VersionPath?.Version != null)
                .OrderByDescending(x => x.VersionPath.Version)
                .FirstOrDefault();
            var deleteDirectories = downloadDirectoryInfos
                .Where(x => !x.DownloadValid || x.VersionPath?.Version != latest?.VersionPath?.Version)
                .Select(x => x.Directory)
                .ToArray();

            var latestVersionPath = latest?.VersionPath;
            return new ExistingDownloadData(latestVersionPath, deleteDirectories);
        }

        /// <summary>
        /// Scans the immediate subfolders of both parents. Null or missing parents are skipped, a
        /// listing that fails or returns null counts as empty, and Distinct drops duplicate paths.
        /// Folders without the installer file are left out entirely, so they are never deleted.
        /// Folders without the marker, or whose installer version cannot be read, are invalid.
        /// </summary>
        private DownloadDirectoryInfo[] _GetDownloadDirectoryInfos()
        {
            var downloadDirectoryInfo = new[]
                {
                    _GetUpdaterDownloadParentDirectoryLocal(),
                    _GetUpdaterDownloadParentDirectoryMachine()
                }
                .Where(x => x != null && _systemCalls.DirectoryExists(x))
                .SelectMany(
                    x => PerformSafe.PerformNoLog(() => _systemCalls.DirectoryGetDirectoriesShallow(x)) ?? new string[0]
                )
                .WhereNotNull()
                .Distinct()
                .Select(dir =>
                {
                    var directoryName = dir.Split('\\').LastOrDefault();
                    if (directoryName == null)
                    {
                        return null;
                    }

                    var filesShallow = PerformSafe.PerformNoLog(() => _systemCalls.DirectoryGetFilesShallow(dir)) ?? new string[0];
                    // Matching is by suffix, and the first matching file is the one whose version
                    // is read.
                    var filePathMatchingDownload = filesShallow.FirstOrDefault(fp => fp.EndsWith(_downloadFileName));
                    if (filePathMatchingDownload == null)
                    {
                        return null;
                    }

                    var hasSuccessFile = _HasDownloadSuccessFile(dir, _downloadSuccessFileName);
                    if (!hasSuccessFile)
                    {
                        return new DownloadDirectoryInfo(dir, null, false);
                    }

                    var versionPath = VersionPath.FromFilePath(_systemCalls, filePathMatchingDownload, "GetDownloadDirectory");
                    if (versionPath == null)
                    {
                        return new DownloadDirectoryInfo(dir, null, false);
                    }

                    return new DownloadDirectoryInfo(dir, versionPath, true);
                })
                .WhereNotNull()
                .ToArray();
            return downloadDirectoryInfo;
        }

        private string _GetUpdaterDownloadParentDirectoryLocal()
        {
            // Local parent: the user's local app data folder joined with the download folder name.
            var result = _systemCalls.PathCombineSafe(_systemCalls.GetUserAppDataLocalFolder(), _updaterDownloadDirectory);
            return result;
        }

        private string _GetUpdaterDownloadParentDirectoryMachine()
        {
            // Machine parent: the first program-files folder, then the folder named by
            // _updaterStartUp_RegKey, then the download folder name.
            var install = _systemCalls.GetProgramFilesInstallFoldersOrdered().First();
            var programFilesValvirel = _systemCalls.PathCombineSafe(install, _updaterStartUp_RegKey);
            var updaterDirectory = _systemCalls.PathCombineSafe(programFilesValvirel, _updaterDownloadDirectory);
            return updaterDirectory;
        }

        private bool _ChainIsRunning()
        {
            var processName = _GetChainProcessName();

            // Checks by process name for the current user only.
            var isRunning = _systemCalls.IsProcessRunningForUserSafe(processName, "UpdaterRoutineService");
            return isRunning;
        }

        /// <summary>
        /// Keeps the previously known chain ids that have not exited. The process list is searched
        /// by name again only when none of them remain, and a null search result gives an empty
        /// list.
        /// </summary>
        private ImmutableArray<int> _GetChainProcessIds(SystemStateData previous)
        {
            var remainingProcessIds = previous.ChainProcessIds.FilterToImmutableArray(x => !_systemCalls.ProcessHasExitedSafe(x, _GetChainProcessName()));
            if (remainingProcessIds.Length > 0)
            {
                return remainingProcessIds;
            }

            var processName = _GetChainProcessName();
            var chainProcesses = _systemCalls.GetProcessesByNameForUserSafe(processName, Serilog.Events.LogEventLevel.Verbose);
            if (chainProcesses == null)
            {
                return ImmutableArray<int>.Empty;
            }

            var ids = chainProcesses.Value.ToImmutableArray(x => x.Id);
            return ids;
        }

        /// <summary>
        /// Closes only a chain that this routine started. The flag is cleared only when every
        /// process closed, so a failed close is tried again on a later pass.
        /// </summary>
        private void _CloseChainIfAutoOpened(PreviousActionTracker tracker)
        {
            var hasAutoOpenedChain = tracker.HasAutoOpenedChain;
            if (!hasAutoOpenedChain)
            {
                return;
            }

            var allKilled = _CloseAllChainProcesses();
            if (allKilled)
            {
                tracker.HasAutoOpenedChain = false;
            }
        }

        private bool _CloseAllChainProcesses()
        {
            var processName = _GetChainProcessName();

            var hasClosed = _closeProcessService.CloseAllChainProcesses(processName);
            return hasClosed;
        }

        private string _GetChainProcessName()
        {
            return _chainExeName.Replace(".exe", "");
        }

        /// <summary>
        /// Wrapped in a Lazy so the process lookup runs only if the system state actually reads it.
        /// </summary>
        private Lazy<bool> _InstallerIsRunning()
        {
            return LazyHelper.Create(() =>
            {
                var processName = _downloadFileName.Replace(".exe", "");
                var isRunning = _systemCalls.IsProcessRunningForUserSafe(processName, $"UpdaterService: Installer is running: {processName}");
                return isRunning;
            });
        }

        /// <summary>
        /// Reuses prior ids that are still alive. Otherwise it tries the first name-based lookup,
        /// and only when that finds nothing does it fall back to the window-title lookup.
        /// </summary>
        private ImmutableArray<int> _GetSystemProviderProcessIds(SystemStateData previous)
        {
            var remainingProcessIds = previous.SystemProviderProcessIds.FilterToImmutableArray(x => !_systemCalls.ProcessHasExitedSafe(x));
            if (remainingProcessIds.Length > 0)
            {
                return remainingProcessIds;
            }

            var altatecProcessIds = _GetAltatecProcessIds();
            if (altatecProcessIds.Length > 0)
            {
                return altatecProcessIds;
            }

            var systmOneProcessIds = _GetSystmOneProcessIds();
            return systmOneProcessIds;
        }

        private ImmutableArray<int> _GetAltatecProcessIds()
        {
            var processesAltatecWeb = _systemCalls.GetProcessesByNameForUserSafe("AltatecWeb", Serilog.Events.LogEventLevel.Information);
            if (processesAltatecWeb == null)
            {
                return ImmutableArray<int>.Empty;
            }

            var ids = processesAltatecWeb.Value.ToImmutableArray(x => x.Id);
            return ids;
        }

        private ImmutableArray<int> _GetSystmOneProcessIds()
        {
            // A null process list is treated as empty, and a null window-title result gives no
            // ids. A process qualifies when any of its titles starts with the fixed prefix. Null
            // titles never match.
            var processesSystmOne = _systemCalls.GetProcessesByNameForUserSafe("java", Serilog.Events.LogEventLevel.Information) ?? ImmutableArray<ProcessInfo>.Empty;

            var processesWindowTitlesSystmOne = _systemCalls.GetWindowTitlesForProcessesSafe(processesSystmOne);
            if (processesWindowTitlesSystmOne == null)
            {
                return ImmutableArray<int>.Empty;
            }

            var systmOneWindowTitleProcesses = processesWindowTitlesSystmOne.Value
                .Where(x => x.AllWindowTitles.Any(wt => wt?.StartsWith("SystmOne") == true));
            var systmOneIds = systmOneWindowTitleProcesses.ToImmutableArray(x => x.Id);
            return systmOneIds;
        }

        /// <summary>
        /// Checks that the file exists before starting it. Success means only that StartProcessSafe
        /// returned a non-null process.
        /// </summary>
        private bool _StartProcess(string filePath, string arguments)
        {
            var fileExists = _systemCalls.FileExists(filePath);
            if (!fileExists)
            {
                return false;
            }

            var process = _systemCalls.StartProcessSafe("Updater routine service", filePath, arguments, false, false);
            var success = process != null;
            return success;
        }

        private void _DeleteDirectories(string[] deleteDirectories)
        {
            // A null array is ignored. Each folder is deleted recursively through the safe
            // wrapper.
            deleteDirectories?.ForEach(x => { _systemCalls.DirectoryDeleteSafe(x, true); });
        }

        private bool _HasDownloadSuccessFile(string directory, string successFileName)
        {
            // The marker path is the folder and the file name joined with a backslash.
            return _systemCalls.FileExists(directory + "\\" + successFileName);
        }

        /// <summary>
        /// Returns false when no marker existed, and true once the delete call has been made.
        /// </summary>
        private bool _MarkDownloadInvalid(string directory, string successFileName)
        {
            var filePath = directory + "\\" + successFileName;
            var exists = _systemCalls.FileExists(filePath);
            if (!exists)
            {
                return false;
            }

            _systemCalls.FileDeleteSafe(filePath);
            return true;
        }
    }
}
