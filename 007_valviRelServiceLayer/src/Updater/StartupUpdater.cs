/*
 * Decides when to fetch and install newer valviRel Updater builds and when to pre-download a newer
 * Chain installer, using server version data from the API client. PerformUpdaterInstall checks the
 * user-local and then the machine-level updater against the server version. Each check is gated by
 * a ramp-period test and a per-machine attempt count kept in local persistence, and the method
 * ends by calling _TryLaunchUpdaterApplication. The Chain path compares the server version with
 * the running application version. It downloads into a ChainDownload folder next to the
 * executable, verifies the file version, and copies the result into a versioned folder under the
 * user's local app data. A single-permit semaphore keeps Chain downloads from overlapping, and
 * GetObservableChainUpdateReady drives them from user-inactivity ticks.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Updater
{
  public static class UpdaterAppConfigHelper
  {
    /// <summary>
    /// Yields the fixed download folder name only when a latest updater file path is found; null
    /// makes _CheckIfChainInstallerDownloadedOtherwisePerformDownload return FailedPreDownload
    /// before any download.
    /// </summary>
    public static string? GetUpdaterDownloadDirectoryName(ISystemCalls systemCalls)
    {
      var updaterFilePath = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls);
      return updaterFilePath.GetLatestUpdaterFilePath().IsNullOrEmpty() ? null : "valviRel Updater Download";
    }
  }

  [DesktopSentryRoute(DesktopSentryAlertRoute.UpdaterRun)]
  public partial class StartupUpdater : IStartupUpdater, IDisposable
  {
    /// <summary>
    /// Outcome of one Chain download check; GetObservableChainUpdateReady counts FailedAbortLoop
    /// and FailedPostDownload to decide when to stop, and only AlreadyDownloaded reaches
    /// subscribers.
    /// </summary>
    private enum DownloadAction
    {
      None,
      FailedPreDownload,
      FailedPostDownload,
      FailedAbortLoop,
      AlreadyDownloaded,
      JustDownloaded
    }

    /// <summary>
    /// Per-version, per-machine cap on updater install attempts: once the stored count for the same
    /// version and machine reaches 2, _CanAttemptInstallForVersion refuses further tries.
    /// </summary>
    private const int _installAttemptLimit = 2;
    /// <summary>
    /// Installer file name and completion-marker file name; a download folder only counts as
    /// finished when the marker exists and the installer's file version is at least the wanted one.
    /// </summary>
    private const string _downloadFileName = "valvirel.installer.local.msi";
    private const string _downloadSuccessFileName = "DownloadComplete.txt";

    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IApiClientShared _apiClient;
    private readonly ISettingsService _settingsService;
    private readonly ISystemCalls _systemCalls;
    private readonly IUserActivityService _userActivityService;
    private readonly ApplicationInfo _appInfo;
    private readonly ILocalPersistenceShared _registryPersistenceShared;
    /// <summary>
    /// Single permit, so only one Chain download runs at a time across the about-menu and idle
    /// paths.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
    private readonly ICloseProcessService _closeProcessService;
    private readonly UpdaterInstallHelper _installerHelper;

    public StartupUpdater(ISchedulerProvider schedulerProvider, IApiClientShared apiClient, ISettingsService settingsService, ISystemCalls systemCalls, IReadAppSettings appSettings, IUserActivityService userActivityService, ApplicationInfo appInfo, ILocalPersistenceShared registryPersistenceShared, ICloseProcessService closeProcessService)
    {
      _schedulerProvider = schedulerProvider;
      _apiClient = apiClient;
      _settingsService = settingsService;
      _systemCalls = systemCalls;
      _userActivityService = userActivityService;
      _appInfo = appInfo;
      _registryPersistenceShared = registryPersistenceShared;
      _closeProcessService = closeProcessService;
      // The install helper gets the kill-all-updaters method so it can stop running updater
      // processes. It receives InstallUpdater as a delegate, so the setting is read when the
      // helper invokes it rather than at construction.
      _installerHelper = new UpdaterInstallHelper(_systemCalls, _apiClient, _KillAllUpdaterProcesses, () => appSettings.InstallUpdater);
    }

    public ImmutableArray<string> GetUpdaterFilePaths() => _GetValviRelUpdaterFilePathData().InstalledPaths;

    public bool UpdaterCanHandleChainUpgradeItself() => _GetValviRelUpdaterFilePathData().CanHandleChainUpgradeItself();

    public Task<(bool AreServerAndLocalShaDifferent, ChainVersionData ServerVersion, string ReleaseNotesHtml)> IsChainServerVersionNewerForAboutMenu() => _IsChainServerVersionNewer(false);

    /// <summary>
    /// Returns silently if the updater version request yields no result. The local install is tried
    /// before the machine one, each independently, so a failed local attempt does not block the
    /// machine attempt.
    /// </summary>
    public async Task PerformUpdaterInstall()
    {
      var updaterApiResult = (await _apiClient.GetUpdaterVersionDataWithResponse())?.Result;
      if (updaterApiResult == null)
        return;

      var serverVersion = updaterApiResult.Version?.TryParseVersion();
      var updaterVersionData = new UpdaterVersionData(serverVersion, updaterApiResult.MachineUrl, updaterApiResult.LocalUrl, updaterApiResult.InstallMachine, updaterApiResult.ReleasedAt, updaterApiResult.UpgradeRampPeriodHours);

      var machineId = _systemCalls.GetMachineIdentifierSafe();
      var baseUpdaterStateData = _GetValviRelUpdaterFilePathData();

      var localServerData = baseUpdaterStateData.CreateServerDataFor(updaterVersionData.Version, InstallLocation.UserLocal);
      var localVersionCount = PerformSafe.Perform(() => _registryPersistenceShared.GetLatestAttemptedLocalUpdaterInstall(), "Local Updater Version Count");
      // Installs only if the server version beats the user-local one and the ramp and
      // attempt-count gate passes; the completion callback records the attempt in the
      // local-install slot.
      if (localServerData.IsServerVersionNewer && _CanAttemptInstallForVersion(updaterVersionData, localVersionCount, machineId))
      {
        await _PerformUpdaterDownloadAndInstall(updaterVersionData.UserLocalUrl, InstallLocation.UserLocal,
        didInstall =>
        {
          _RegisterPostInstallAttempt(didInstall, localVersionCount, localServerData.ServerVersion, machineId, (reg, count) => reg.SetLatestAttemptedLocalUpdaterInstall(count));
        });
      }

      var machineServerData = baseUpdaterStateData.CreateServerDataFor(updaterVersionData.Version, InstallLocation.Machine);
      var machineVersionCount = PerformSafe.Perform(() => _registryPersistenceShared.GetLatestAttemptedMachineUpdaterInstall(), "Machine Updater Version Count");
      // A machine-level install also needs either an existing machine-level install or the server
      // flag allowing machine install, plus the ability to run as admin.
      if (machineServerData.IsServerVersionNewer && _CanAttemptInstallForVersion(updaterVersionData, machineVersionCount, machineId) && (machineServerData.IsInstalledAtMachineLevel || updaterVersionData.CanInstallMachine == true) && _systemCalls.CanRunAsAdmin())
      {
        await _PerformUpdaterDownloadAndInstall(updaterVersionData.MachineUrl, InstallLocation.Machine,
          didInstall =>
          {
            _RegisterPostInstallAttempt(didInstall, machineVersionCount, machineServerData.ServerVersion, machineId, (reg, count) => reg.SetLatestAttemptedMachineUpdaterInstall(count));
          });
      }

      // Runs whether or not either install happened.
      _TryLaunchUpdaterApplication();
    }

    /// <summary>
    /// Success resets the stored count to 1; failure increments the prior count for that version
    /// and machine. Example: a stored count of 1 for version 3.2 on this machine plus a failed
    /// attempt writes 2, which then reaches _installAttemptLimit.
    /// </summary>
    private void _RegisterPostInstallAttempt(bool installSuccess, VersionCount? existingVersionCount, Version attemptVersion, string machineId, Action<ILocalPersistenceShared, VersionCount> fnUpdateRegistry)
    {
      var count = installSuccess ? 1 : (existingVersionCount?.CountFor(attemptVersion, machineId) ?? 0) + 1;
      var updateCount = new VersionCount(attemptVersion, count, machineId);
      PerformSafe.Action(() => fnUpdateRegistry(_registryPersistenceShared, updateCount), "Register Updater Install Attempt");
    }

    /// <summary>
    /// A failed download returns without calling the callback, so only attempts that reach the
    /// install step are counted.
    /// </summary>
    private async Task _PerformUpdaterDownloadAndInstall(string versionUrl, InstallLocation installLocation, Action<bool> fnRegisterInstallAttempt)
    {
      var downloadResult = await _installerHelper.PerformUpdaterDownload(versionUrl, installLocation, Actions.Empty<FileProgress>);
      if (!downloadResult.Success)
        return;

      // The null-forgiving Result is backed by the Success check above.
      var installResult = await _installerHelper.PerformUpdaterInstall(installLocation, downloadResult.Result!);
      fnRegisterInstallAttempt(installResult.StartSuccess());
    }

    /// <summary>
    /// All three must hold: a known server version; no stored record, or fewer than
    /// _installAttemptLimit attempts for that version on this machine; and the ramp period having
    /// elapsed per InstallUpgradeRampCalculator.
    /// </summary>
    private bool _CanAttemptInstallForVersion(IRampedUpgradeVersion? rampedUpgradeServerVersion, VersionCount? attemptedVersionCount, string machineId)
      => rampedUpgradeServerVersion?.Version != null
         && (attemptedVersionCount == null || attemptedVersionCount.CountFor(rampedUpgradeServerVersion.Version, machineId) < _installAttemptLimit)
         && InstallUpgradeRampCalculator.IsAfterRampTimeForInstall(rampedUpgradeServerVersion, _systemCalls);

    /// <summary>
    /// Returns false without starting anything when no updater path is found or the updater
    /// processes can't all be closed; otherwise it restarts the latest updater with the
    /// ForceRunInitial argument.
    /// </summary>
    public bool RestartUpdaterAndForceRunChain() => PerformSafe.Perform(() =>
        {
          var installerPath = _GetValviRelUpdaterFilePathData().GetLatestUpdaterFilePath();
          if (installerPath.IsNullOrEmpty())
            return false;

          if (!_KillAllUpdaterProcesses())
            return false;

          _systemCalls.StartProcess(installerPath, "ForceRunInitial");
          return true;
        }, "Restart Updater"
    );

    /// <summary>
    /// Skips the ramp check, unlike the idle path, and waits for the download lock, so a
    /// user-triggered request queues behind an idle download instead of giving up.
    /// </summary>
    public async Task<bool> PerformChainDownloadIfNeededFromAboutMenu(ChainVersionData serverVersionData)
    {
      if (!_CanTakeServerVersion(serverVersionData, false))
        return false;

      var downloadAction = await _CheckIfChainInstallerDownloadedOtherwisePerformDownload(serverVersionData, true);
      // True when the installer is present, whether it was found on disk or freshly fetched.
      return downloadAction is DownloadAction.AlreadyDownloaded or DownloadAction.JustDownloaded;
    }

    public IObservable<Unit> GetObservableChainUpdateReady()
    {
      var pollFrequency = UpdaterSystemConstants.WebVersionPollFrequency;
      // Version checks pass through BufferedRequest with the web poll frequency, so inactivity
      // ticks are paced by that buffer; this check respects the upgrade ramp.
      var versionRequestBuffer = BufferedRequest.Create(_systemCalls.NewStopwatch(), pollFrequency, () => _IsChainServerVersionNewer(true));
      // Outcomes of every download attempt for this subscription, read by the TakeWhile below to
      // end the stream.
      var downloadResults = new ConcurrentQueue<DownloadAction>();
      return _userActivityService.GetObservableUserInactive()
        .SelectAsync(async _ =>
        {
          // A null buffered result skips this tick without a version check.
          var versionBufferResult = versionRequestBuffer.GetBuffered();
          if (versionBufferResult == null)
            return null;
          var versionResult = await versionBufferResult;
          if (!versionResult.canTakeServerVersion)
            return null;
          // Skips versions for which a Chain install attempt is already recorded.
          if (_UpdaterHasAlreadyTriedInstall(versionResult.serverVersionData?.Version))
            return null;
          return versionResult.serverVersionData;
        }, _schedulerProvider.ThreadPool)
        .Where(x => x != null)
        .SelectAsync(async serverVersion =>
        {
          var result = await _CheckIfChainInstallerDownloadedOtherwisePerformDownload(serverVersion!, false);
          // The outcome is enqueued before TakeWhile runs, so the result being tested is already
          // counted. The stream therefore completes on the first FailedAbortLoop or the third
          // FailedPostDownload, and those outcomes never reach the switch below. Only
          // AlreadyDownloaded passes, so a freshly downloaded installer is announced on a later
          // tick that finds it on disk.
          downloadResults.Enqueue(result);
          return result;
        }, _schedulerProvider.ThreadPool)
        .TakeWhile(_ => downloadResults.Count(x => x == DownloadAction.FailedAbortLoop) == 0
                        && downloadResults.Count(x => x == DownloadAction.FailedPostDownload) < 3)
        .Where(downloadResult => downloadResult switch
        {
          DownloadAction.AlreadyDownloaded => true,
          DownloadAction.JustDownloaded => false,
          DownloadAction.FailedPreDownload => false,
          DownloadAction.FailedPostDownload => false,
          _ => throw new ArgumentOutOfRangeException(),
        })
        .ToObsUnit();
    }

    /// <summary>
    /// True when the stored Chain install attempt is for the server version or a newer one and has
    /// a positive count.
    /// </summary>
    private bool _UpdaterHasAlreadyTriedInstall(Version? serverVersion)
    {
      var lastInstallAttempt = _registryPersistenceShared.GetLatestAttemptedChainInstall();
      return lastInstallAttempt != null
             && lastInstallAttempt.Version >= serverVersion
             && lastInstallAttempt.Count > 0;
    }

    public void Dispose()
    {
      _installerHelper.Dispose();
    }

    private UpdaterClientData _GetValviRelUpdaterFilePathData()
    {
      return UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls);
    }

    /// <summary>
    /// A missing response still produces ChainVersionData with a null version, which
    /// _CanTakeServerVersion rejects. The third element is whatever ToStatusCodeError builds from
    /// the response, with "Server Unavailable" passed in.
    /// </summary>
    private async Task<(bool canTakeServerVersion, ChainVersionData? serverVersionData, string? errorMessage)> _IsChainServerVersionNewer(bool shouldRespectUpgradeRamp = true)
    {
      var result = await _apiClient.GetChainVersionWithResponse();
      var apiResponse = result?.Result;

      var serverVersion = apiResponse?.Version?.TryParseVersion();
      var serverVersionData = new ChainVersionData(serverVersion, apiResponse?.Url, apiResponse?.ReleasedAt, apiResponse?.UpgradeRampPeriodHours);

      var canTakeServerVersion = _CanTakeServerVersion(serverVersionData, shouldRespectUpgradeRamp);
      return (canTakeServerVersion, serverVersionData, result?.ToStatusCodeError("Server Unavailable"));
    }

    /// <summary>
    /// Takes the server version only if it is strictly newer than the running app version; the ramp
    /// check applies only when requested. Example: with app 5.1, server 5.2 passes and server 5.1
    /// fails.
    /// </summary>
    private bool _CanTakeServerVersion(ChainVersionData data, bool shouldRespectUpgradeRamp)
      => data.Version != null && data.Version > _appInfo.Version && (!shouldRespectUpgradeRamp || InstallUpgradeRampCalculator.IsAfterRampTimeForInstall(data, _systemCalls));

    private async Task<DownloadAction> _CheckIfChainInstallerDownloadedOtherwisePerformDownload(VersionData serverVersionData, bool waitForLock)
    {
      var updaterDownloadDirectoryName = UpdaterAppConfigHelper.GetUpdaterDownloadDirectoryName(_systemCalls);
      if (updaterDownloadDirectoryName == null)
        return DownloadAction.FailedPreDownload;

      // Checks outside the lock first, so an installer that is already stored needs no waiting.
      if (_IsLatestChainInstallerDownloaded(serverVersionData.Version, updaterDownloadDirectoryName))
        return DownloadAction.AlreadyDownloaded;

      // Callers that don't wait give up when another download holds the lock.
      if (_semaphoreSlim.CurrentCount == 0 && !waitForLock)
        return DownloadAction.FailedPreDownload;

      try
      {
        await _semaphoreSlim.WaitAsync();

        // Checks again after acquiring the lock; a download that finished while this caller waited
        // is reported as JustDownloaded.
        if (_IsLatestChainInstallerDownloaded(serverVersionData.Version, updaterDownloadDirectoryName))
          return DownloadAction.JustDownloaded;

        var chainDirectoryForDownload = _systemCalls.GetFullPathRelativeToExecuting("ChainDownload");
        if (chainDirectoryForDownload == null)
          return DownloadAction.FailedPreDownload;

        // The staging folder next to the executable is emptied before each download, so leftovers
        // from an earlier run aren't copied along.
        _systemCalls.CreateClearDirectorySafe(chainDirectoryForDownload);

        var updaterDownloadResult = await _apiClient.DownloadChainWithProgress(serverVersionData.Url!, chainDirectoryForDownload, _downloadFileName, _downloadSuccessFileName, Actions.Empty<FileProgress>);
        if (!updaterDownloadResult.Success)
          return DownloadAction.FailedPostDownload;

        var fileVersion = _systemCalls.GetFileVersionSafe(updaterDownloadResult.Result!, "Chain Idle download latest Chain");
        if (fileVersion == null)
          return DownloadAction.FailedPostDownload;

        var expectedVersion = serverVersionData.Version!;
        // A file older than announced yields FailedAbortLoop, which ends the idle stream; a newer
        // file is only logged and kept.
        if (fileVersion < expectedVersion)
        {
          Log.Error("Chain Idle download Chain - file version lower. Expected {expected}. Actual file version {fileVersion}", expectedVersion, fileVersion);
          return DownloadAction.FailedAbortLoop;
        }

        if (fileVersion > expectedVersion)
          Log.Warning("Chain Idle download Chain - version mismatch. Expected {expected}. Actual file version {fileVersion}", expectedVersion, fileVersion);

        // The verified staging folder is copied into a new folder, built from the version and
        // current time under the local app data download parent, where
        // _IsLatestChainInstallerDownloaded looks for it.
        var tempUpdaterDownloadDirectoryPath = _GetUpdaterParentDownloadDirectoryFromName(updaterDownloadDirectoryName);
        var newUpdaterDownloadDirectory = ChainDownloadDirectoryHelper.BuildNewDownloadDirectoryPath(_systemCalls, tempUpdaterDownloadDirectoryPath, expectedVersion, _systemCalls.DateTimeNow);
        if (newUpdaterDownloadDirectory == null)
          return DownloadAction.FailedPostDownload;

        if (!_systemCalls.DirectoryCopySafe(chainDirectoryForDownload, newUpdaterDownloadDirectory))
          return DownloadAction.FailedPostDownload;

        // The staging folder is removed only after a successful copy.
        _systemCalls.DirectoryDeleteSafe(chainDirectoryForDownload, true);

        return DownloadAction.JustDownloaded;
      }
      finally
      {
        // Releases the permit on every exit from the try, including its early returns.
        _semaphoreSlim.Release();
      }
    }

    private string _GetUpdaterParentDownloadDirectoryFromName(string updaterDownloadDirectoryName)
    {
      return _systemCalls.PathCombineSafe(_systemCalls.GetUserAppDataLocalFolder(), updaterDownloadDirectoryName);
    }

    /// <summary>
    /// Scans each direct subfolder of the download parent, and any complete one holding a
    /// new-enough installer counts. A missing parent folder gives an empty array and false.
    /// </summary>
    private bool _IsLatestChainInstallerDownloaded(Version version, string updaterDownloadDirectoryName)
    {
      var allDownloadedDirectories = PerformSafe.Perform(() =>
      {
        var checkAllDownloadsPath = _GetUpdaterParentDownloadDirectoryFromName(updaterDownloadDirectoryName);
        return _systemCalls.DirectoryExists(checkAllDownloadsPath) ? _systemCalls.DirectoryGetDirectoriesShallow(checkAllDownloadsPath) : new string[0];
      }, "Error Getting Directories in Chain Download Directory");
      // A null result from the wrapped lookup is treated as nothing downloaded.
      if (allDownloadedDirectories == null)
        return false;

      return allDownloadedDirectories.Any(dir => _IsDownloadedCompleteAndIsLatestVersion(dir, version));
    }

    /// <summary>
    /// The completion marker is checked first, so a partly copied folder without it is never
    /// version-checked.
    /// </summary>
    private bool _IsDownloadedCompleteAndIsLatestVersion(string directory, Version version)
    {
      if (!_IsDownloadComplete(directory, _downloadSuccessFileName))
        return false;
      return _HasVersionDownloaded(version, directory, _downloadFileName);
    }

    private bool _IsDownloadComplete(string directory, string successFile)
    {
      var successFilePath = _systemCalls.PathCombineSafe(directory, successFile);
      return successFilePath != null && _systemCalls.FileExists(successFilePath);
    }

    private bool _HasVersionDownloaded(Version version, string directory, string fileName)
    {
      var fullPath = _systemCalls.PathCombineSafe(directory, fileName);
      if (fullPath == null)
        return false;
      var fileVersion = _systemCalls.GetFileVersionSafe(fullPath, "Startup Updater");
      // Accepts equal or newer versions: with 5.2 wanted, a stored 5.3 installer counts.
      return fileVersion != null && fileVersion >= version;
    }

    /// <summary>
    /// If the latest updater file is absent, it logs every searched path and returns; otherwise it
    /// registers the file in the user's startup programs and then starts it.
    /// </summary>
    private void _StartMostRecentUpdater(UpdaterClientData searchResult)
    {
      var pathForMostRecentUpdaterInstaller = searchResult.GetLatestUpdaterFilePath();
      if (!_systemCalls.FileExists(pathForMostRecentUpdaterInstaller))
      {
        var searchPathStringBuilder = searchResult.SearchedPaths.ToJoinedWithNewline();
        Log.Information("valviRel Updater not Installed: Searched paths:\n{searchedPaths}", searchPathStringBuilder);
        return;
      }
      _settingsService.IncludeUpdaterInLocalUserStartupPrograms(pathForMostRecentUpdaterInstaller);
      _systemCalls.StartProcessSafe("Start Latest Updater", pathForMostRecentUpdaterInstaller);
    }

    /// <summary>
    /// Closes processes named valviRel.Updater; a false result stops RestartUpdaterAndForceRunChain
    /// before it starts a new instance.
    /// </summary>
    private bool _KillAllUpdaterProcesses()
    {
      return _closeProcessService.CloseAllUpdaterProcesses("valviRel.Updater");
    }
  }
}
