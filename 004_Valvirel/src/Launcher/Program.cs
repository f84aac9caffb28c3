/*
 * Starts, installs, repairs or uninstalls the desktop application and its updater on Windows,
 * depending on the command-line arguments, and often does the work in a relaunched copy of itself.
 * ProcessStartArgs is the entry point. With no arguments it copies the executable into a
 * timestamped folder under local application data and relaunches from there; with arguments it
 * dispatches on the first one. Work that needs elevation is retried by restarting the same
 * executable with the "runas" verb, and UI steps are handed back through callback delegates that
 * receive the routine to run. Nearly every system call goes through the _PerformSafe family, which
 * logs exceptions to the file and the server and returns a default, so routines continue past
 * individual failures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using valviRel.Shared.Constants;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Services;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;
using valviRel.ServiceLayer.WiX.WindowsInstaller;
using valviRel.ServiceLayer.WiX.WindowsInstaller.Package;
using Microsoft.Win32;

namespace valviRel.Launcher
{
    /// <summary>
    /// Static-only class. Outside callers use ProcessStartArgs and the public helpers; the private
    /// members share the executable location and the mutable log file path declared at the end.
    /// </summary>
    public class Program
    {
        private const string _downloadingInstaller = "Downloading installer";
        /// <summary>
        /// Number of attempts _DownloadUpdater makes before returning false; each failed attempt
        /// adds a one-second pause.
        /// </summary>
        private const int _downloadUpdaterAttemptLimit = 3;
        /// <summary>
        /// Added as the second argument when a registry task restarts itself elevated; finding it
        /// already there stops _TryRestartInAdminWithArgCommandIfFailed from restarting a second
        /// time.
        /// </summary>
        private const string _retryRegistryArg = "RetryRegistryAction";
        /// <summary>
        /// Used as the updater's install directory name, as its value name under the Run key, and
        /// as its uninstall display name, so these three stay in step.
        /// </summary>
        private const string _updaterStartUpKey = "valviRel Updater";
        /// <summary>
        /// Run key path, opened under both HKCU and HKLM by the startup-entry code.
        /// </summary>
        private const string _HKCU_MicrosoftWindowsCurrentVersionRun = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Products checked in order when matching the legacy-tidy and failed-install arguments in
        /// _ProcessCustomStartArgs; the first product whose argument equals the first command-line
        /// argument wins.
        /// </summary>
        private static readonly ValvirelProduct[] _products = new[]
        {
            ValvirelProduct.CurrentUserChain,
            ValvirelProduct.CurrentUserUpdater,
            ValvirelProduct.MachineUpdater
        };

        #region Extract Msi

        /// <summary>
        /// Requires exactly three arguments, passed to the extractor in the same order the
        /// user-launched routine uses: msi path, target directory, and the updater directory name.
        /// Any other count is logged and returns FailedInternal without touching the disk.
        /// </summary>
        private static ExitCode _ExtractMsi(string[] additionalArgs) {
            if (additionalArgs.Length != 3)
            {
                _LogError(new LogContext("Extract msi args count invalid: {args}", string.Join(", ", additionalArgs)));
                return ExitCode.FailedInternal;
            }

            // An exception inside the extractor is logged and becomes false, so the caller sees
            // FailedMsiExtract rather than a crash.
            var result = _PerformSafeWithDefault(
                () => MsiExtractor.ExtractMsiToDirectory(
                    LauncherMsiExtractor.Instance,
                    additionalArgs[0],
                    additionalArgs[1],
                    additionalArgs[2],
                    error => _LogFileAndServer(error, DesktopLogLevel.Error),
                    info => _LogFileAndServer(info, DesktopLogLevel.Information)
                ),
                false,
                new LogContext("Extract MSI: {1}, {2}, {3}", additionalArgs[0], additionalArgs[1], additionalArgs[2])
            );

            return result ? ExitCode.Success : ExitCode.FailedMsiExtract;
        }

        #endregion

        #region Repair
        
        private static ExitCode _Repair(UrlEnvironment environment, Action<string> onUpdatedStatus)
        {
            // The snapshot must be taken before _Uninstall, because _RemoveValviRelCustomRegistry
            // deletes the whole valviRelChainData key that holds this value.
            var registrySnapshot = _SnapshotRepairRegistryKeys();
            _Uninstall();
            // Runs the same flow as a plain user launch: it finds an updater or the application,
            // or downloads and installs the updater.
            var result = _RunUserLaunchedRoutine(environment, onUpdatedStatus);
            // Restored whatever the result was, so the value survives a failed reinstall too; the
            // CreateSubKey in _ApplyRegistrySnapshot recreates the deleted key.
            _ApplyRegistrySnapshot(registrySnapshot);
            return result;
        }
        
        /// <summary>
        /// Returns (hive, key path, value name, value) tuples. If the key does not exist the lambda
        /// returns null, and a read that throws yields null from _PerformSafe; the Where drops both
        /// cases, so the array can be empty.
        /// </summary>
        private static Tuple<RegistryKey, string, string, object>[] _SnapshotRepairRegistryKeys() =>
            new[] { 
                    Tuple.Create(Registry.CurrentUser, @"Software\valviRelChainData", "LocationType")
                }
                .Select(x => _PerformSafe(
                    () => {
                        var location = x.Item1.OpenSubKey(x.Item2);
                        return location == null
                            ? null
                            : Tuple.Create(x.Item1, x.Item2, x.Item3, location.GetValue(x.Item3));
                    },
                    $"Get Snapshot Registry Keys"
                ))
                .Where(x => x != null)
                .ToArray();
        
        /// <summary>
        /// Each tuple is written inside its own _PerformSafe, so one failed write is logged and
        /// does not stop the others.
        /// </summary>
        private static void _ApplyRegistrySnapshot(Tuple<RegistryKey, string, string, object>[] snapshotKeyValues) =>
            snapshotKeyValues
                .Where(x => x != null)
                .ForEach(pair => _PerformSafe(
                    () => pair.Item1.CreateSubKey(pair.Item2)?.SetValue(pair.Item3, pair.Item4),
                    new LogContext("Apply Snapshot Registry Key: {pair.Item1} {pair.Item2} {pair.Item3} {pair.Item4}", pair.Item1, pair.Item2, pair.Item3, pair.Item4)
                ));
        
        #endregion
        
        #region Uninstall

        /// <summary>
        /// Uninstall deletes the product directories, so the work is handed to a copy in the user
        /// temporary location, relaunched with the "Uninstall" argument and never elevated (the
        /// admin check returns false).
        /// </summary>
        private static ExitCode _RunUninstallFromTempDirectory()
        {
            // False when this process already is the temporary copy or the relaunch failed; in
            // both cases the uninstall runs here in this process.
            var restartStarted = _TryCopyAndRestartLauncherInUserLocation(true, "Uninstall", () => false);
            return restartStarted ? ExitCode.Success : _Uninstall();
        }

        /// <summary>
        /// Steps run in a fixed order, and each one guards its own failures, so the method always
        /// returns Success. Processes are stopped first so their files are not held open while the
        /// MSI uninstall and the directory deletes run.
        /// </summary>
        private static ExitCode _Uninstall()
        {
            _KillOtherValviRelProcesses();
            _UninstallValviRelProducts();
            _RemoveLegacyInstallKeys();
            _DeleteApplicationValviRelDirectories();
            _RemoveValviRelCustomRegistry();
            _DeleteStartupRegistryEntries();
            _DeleteDesktopAndStartupIcons();
            _DeleteTempDirectories();
            return ExitCode.Success;
        }

        private static void _KillOtherValviRelProcesses()
        {
            // Process names without ".exe", as GetProcessesByName expects.
            new[] { "valviRel.Host", "valviRel.Updater" }
                .ForEach(
                    name =>
                    {
                        var processes = _PerformSafe(
                            () => Process.GetProcessesByName(name),
                            new LogContext("Get Processes By Name: {name}", name)
                        );
                        // Null when listing the processes threw; the error has already been
                        // logged.
                        if (processes == null) return;
                        // Each Kill is guarded separately, so one process that cannot be stopped
                        // does not skip the rest.
                        processes.ForEach(p => _PerformSafe(p.Kill, new LogContext("Kill Process: {name}", name)));
                    }
                );
        }

        /// <summary>
        /// Gathers the UninstallString of every matching entry for all three products across both
        /// registry views. Distinct stops the same command from running twice when an entry is
        /// registered more than once.
        /// </summary>
        private static void _UninstallValviRelProducts()
        {
            _allProducts
                .SelectMany(_GetUninstallRegistryKeysForMsi)
                .Distinct()
                .ToArray()
                .ForEach(
                    key =>
                    {
                        // Example: "MsiExec.exe /I{product-code}" becomes "/I{product-code}" and
                        // then "/X{product-code}", which turns an install or repair command into
                        // an msiexec uninstall.
                        var msiProductId = key.Replace("MsiExec.exe ", "");
                        if (msiProductId.StartsWith("/I", StringComparison.OrdinalIgnoreCase)) msiProductId = "/X" + msiProductId.Substring(2);
                        // The string is placed into a cmd.exe command line, where these characters
                        // would change how the command is parsed, so any such entry is skipped.
                        if (msiProductId.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"' }) >= 0) return;
                        // Restarts this executable with "CommandExe /c start /wait msiexec
                        // /X{product-code} /quiet /qn" and waits. The child process passes
                        // everything after "CommandExe" to a hidden CMD.exe, so each uninstall
                        // finishes before the next begins.
                        _CommandLineWithArg($"/c start /wait msiexec {msiProductId} /quiet /qn");
                    }
                );
        }

        private static void _RemoveLegacyInstallKeys()
        {
            // For each product, legacy uninstall keys are tidied first, then the failed-install
            // cleanup runs. Their RegistryActionResult values are ignored here, so no elevated
            // retry happens during uninstall.
            _allProducts.ForEach(
                product =>
                {
                    _TidyLegacyRegistryKeysFor(product);
                    _ProcessFailedInstall(product);
                }
            );
        }

        private static void _DeleteApplicationValviRelDirectories()
        {
            // The existing directories are materialized with ToArray before any is deleted
            // recursively; each delete is guarded on its own.
            _GetAllPossibleApplicationDirectoryPaths()
                .Where(Directory.Exists)
                .ToArray()
                .ForEach(dir => _PerformSafe(() => Directory.Delete(dir, true), new LogContext("Delete: {dir}", dir)));
        }
        
        private static void _DeleteDesktopAndStartupIcons()
        {
            // Shortcuts are looked for on every desktop folder and in the all-users startup
            // folder.
            var desktopLocations = _GetDesktopsFilePaths();
            var startupLocations = _GetCommonStartupPaths();
            // Folders that cannot be listed and files that cannot be inspected become null and are
            // dropped silently. The name prefix test ignores case; the ".lnk" suffix test does
            // not.
            desktopLocations
                .Concat(startupLocations)
                .Select(x => _PerformSafeNoLog(() => Directory.GetFiles(x)))
                .Where(x => x != null)
                .SelectMany(x => x)
                .Distinct()
                .Select(x => _PerformSafeNoLog(() => new FileInfo(x)))
                .Where(x => x != null)
                .Where(x => x.Name.ToLower().StartsWith("valvirel") && x.Name.EndsWith(".lnk"))
                .ForEach(x => _PerformSafe(() => File.Delete(x.FullName), new LogContext("Delete: {fullName}", x.FullName)));
        }

        private static string[] _GetCommonStartupPaths()
        {
            // Returns an empty array instead of throwing when the folder cannot be read or does
            // not exist.
            var common = _PerformSafe(() => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "Get Common startup");
            return common != null && Directory.Exists(common)
                ? new[] { common }
                : new string[0];
        }

        private static void _RemoveValviRelCustomRegistry()
        {
            _PerformSafe(
                () =>
                {
                    // Opened writable; if it cannot be opened, the null is passed on and
                    // _RemoveSubKeyTree skips the delete.
                    var hkcu = Registry.CurrentUser.OpenSubKey("Software", true);
                    _RemoveSubKeyTree(hkcu, "valviRel");
                    _RemoveSubKeyTree(hkcu, "valviRelUpdater");
                    _RemoveSubKeyTree(hkcu, "valviRelChainData");
                },
                "Uninstall Registry Keys"
            );

            // Both the native and WOW6432Node views of HKLM are cleared, because a machine-wide
            // entry may live in either view.
            new[] { "SOFTWARE", @"SOFTWARE\WOW6432Node" }
                .ForEach(key => _PerformSafe(
                        () => _RemoveSubKeyTree(Registry.LocalMachine.OpenSubKey(key, true), "valviRelMachineData"),
                        "Uninstall Registry Keys"
                    )
                );
        }

        private static void _DeleteStartupRegistryEntries()
        {
            var rootKey = _HKCU_MicrosoftWindowsCurrentVersionRun;
            // The same Run path is cleared in both hives; the HKLM part only succeeds when the
            // process may write there, and otherwise it is logged.
            new[] { Registry.CurrentUser, Registry.LocalMachine }
                .ForEach(
                    key =>
                    {
                        var context = $@"{key.Name} {rootKey}";
                        var subKey =
                            _PerformSafe(
                                () => key.OpenSubKey(rootKey, true),
                                new LogContext("Open: {context}", context)
                            );

                        // Value names starting with "valviRel" are collected with ToArray before
                        // any is deleted, so the deletes do not run while the names are still
                        // being enumerated.
                        if (subKey != null)
                            _PerformSafe(
                                () => subKey
                                    .GetValueNames()
                                    .Where(x => x.StartsWith("valviRel"))
                                    .ToArray()
                                    .ForEach(x => subKey.DeleteValue(x)),
                                new LogContext("Delete: {context}", context)
                            );
                    }
                );
        }

        private static void _DeleteTempDirectories() {
            // Without a temp path nothing is deleted.
            var tempPath = _PerformSafe<string>(Path.GetTempPath, "Get Temp Path");
            if (tempPath == null) return;
            
            // Only these three named subdirectories of the temp path are removed, not the whole
            // temp folder.
            new[] { "MedicalRecordCache", "NoticeBoard", "Content" }
                .Select(x => Path.Combine(tempPath, x))
                .Where(Directory.Exists)
                .ForEach(x => _PerformSafe(() => Directory.Delete(x, true), new LogContext("Delete: {x}", x)));
        }

        /// <summary>
        /// Tolerates a null parent key, and only calls DeleteSubKeyTree when the subkey exists, so
        /// a missing key is not logged as an error.
        /// </summary>
        private static void _RemoveSubKeyTree(RegistryKey valviRelData, string key) =>
            _PerformSafe(
                () =>
                {
                    if (valviRelData?.OpenSubKey(key) != null) valviRelData.DeleteSubKeyTree(key);
                },
                new LogContext("Remove {key} Key", key)
            );

        /// <summary>
        /// Returns a new array on each access, holding the same three products as _products.
        /// </summary>
        private static ValvirelProduct[] _allProducts =>
            new[] { ValvirelProduct.CurrentUserChain, ValvirelProduct.CurrentUserUpdater, ValvirelProduct.MachineUpdater };

        #endregion

        /// <summary>
        /// Example: "/c start /wait msiexec /X{code} /quiet /qn" restarts this executable as
        /// "CommandExe /c start /wait ..." and waits for it to exit, returning its mapped exit
        /// code.
        /// </summary>
        private static void _CommandLineWithArg(string commandLineArg) =>
            _RestartCurrentProcess($"CommandExe {commandLineArg}", shouldWait: true);

        /// <summary>
        /// Returns display names only for products whose executable is found; each lookup is
        /// guarded. For example, with only the local updater installed the result is a
        /// single-element array.
        /// </summary>
        public static string[] GetInstalledProducts()
        {
            // A lookup that throws counts as not installed.
            string NameIfProductExists(Func<string> fnGetProduct, string name) =>
                _PerformSafe(fnGetProduct, "Get Installed Products") != null ? name : null;
            
            var chainName = NameIfProductExists(_FindChain, "valviRel Desktop");
            var localUpdaterName = NameIfProductExists(_FindLocalUpdater, "valviRel Updater (Current User)");
            var machineUpdaterName = NameIfProductExists(_FindMachineUpdater, "valviRel Updater (Machine)");
            return new[] { chainName, localUpdaterName, machineUpdaterName }.Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Runs in this order: start an installed updater, otherwise start an installed
        /// application, otherwise download the updater MSI and install it with msiexec. If that
        /// does not leave an updater in place, the MSI is extracted by hand into the local updater
        /// directory and launched from there. Every status change goes through onUpdatedStatus for
        /// the UI.
        /// </summary>
        private static ExitCode _RunUserLaunchedRoutine(UrlEnvironment environment, Action<string> onUpdatedStatus)
        {
            // The updater is preferred over the application, and the current-user updater over the
            // machine one, as set out in _FindUpdater.
            var localUpdater = _FindUpdater();
            if (localUpdater != null)
            {
                onUpdatedStatus("Launching valviRel Desktop Installer...");
                return _RunUpdater(localUpdater, "UserLaunched");
            }
            
            var chain = _FindChain();
            if (chain != null)
            {
                onUpdatedStatus("Launching valviRel Desktop...");
                return _RunChain(chain);
            }

            onUpdatedStatus(_downloadingInstaller);
            // Clears any existing MSI registration and uninstall entries for the current-user
            // updater before installing it again.
            _RemoveBrokenInstallRegistryKeysFor(ValvirelProduct.CurrentUserUpdater);
            // The file time gives the msi file and its msiexec log a shared, unique suffix in this
            // executable's directory.
            var downloadNumber = DateTime.Now.ToFileTime();
            var msiFilePath = Path.Combine(_currentDirectoryPath, $"UpdaterDownload_{downloadNumber}.msi");
            var didDownload = _PerformSafeWithDefault(
                () => _DownloadUpdater(environment, onUpdatedStatus, msiFilePath), false, "Download Local Updater msi"
            );
            // Download failure, or a missing file after a reported success, ends the routine with
            // FailedInternal.
            if (!didDownload || !File.Exists(msiFilePath)) {
                _LogError("Download Local Updater Failed");
                onUpdatedStatus("Download Failed");
                return ExitCode.FailedInternal;
            }

            var msiLogFilePath = Path.Combine(_currentDirectoryPath, $"Log_{downloadNumber}.txt");
            // "start /wait" makes cmd wait for msiexec, so the wait in _StartProcessSafe covers
            // the whole install. "/L*V" writes a verbose install log beside the msi.
            var msiExec = $"/c start /wait msiexec /i \"{msiFilePath}\" /quiet /qn /L*V \"{msiLogFilePath}\"";
            var msiStartResult = _StartProcessSafe("CMD.exe", msiExec, runAsAdmin: false, hidden: true, shouldWait: true, logContext: "Install Local Updater");
            // A successful exit code is not taken as proof. After a one-second pause the updater
            // executable must be found, and otherwise the routine falls through to manual
            // extraction.
            if (msiStartResult.Equals(ExitCode.Success))
            {
                Thread.Sleep(1000);
                if (_FindUpdater() != null)
                {
                    onUpdatedStatus("Running valviRel Desktop Installer");
                    return ExitCode.Success;
                }

                onUpdatedStatus("Local Updater Install failed");
            }

            onUpdatedStatus("Extracting valviRel Desktop Installer");
            // Extracts into LocalAppData\valviRel Updater, the same folder _FindLocalUpdater
            // searches, so the check after extraction can find it.
            var localUpdaterPath = Path.Combine(_LocalAppDataPath(), _updaterStartUpKey);
            var extractMsiResult = _PerformSafeWithDefault(
                () => valviRel.ServiceLayer.MsiExtractor.ExtractMsiToDirectory(
                    LauncherMsiExtractor.Instance,
                    msiFilePath,
                    localUpdaterPath,
                    _updaterStartUpKey,
                    error =>
                    {
                        onUpdatedStatus(error);
                        _LogFileAndServer(error, DesktopLogLevel.Error);
                    },
                    info =>
                    {
                        onUpdatedStatus(info);
                        _LogFileAndServer(info, DesktopLogLevel.Information);
                    }
                ),
                false,
                new LogContext("User Launched Extract MSI: {msiFilePath} {localUpdaterPath}", msiFilePath, localUpdaterPath)
            );
            // Extraction errors have already been streamed to the UI and the logs by the callbacks
            // above; this adds a final status and an error entry.
            if (!extractMsiResult)
            {
                onUpdatedStatus("Could not Extract valviRel Desktop Installer");
                _LogError(new LogContext("Could not extract Local Updater msi: {msiFilePath}", msiFilePath));
                return ExitCode.FailedInternal;
            }

            var postExtractUpdater = _FindUpdater();
            if (postExtractUpdater == null)
            {
                onUpdatedStatus("Could not find valviRel Desktop Installed");
                _LogError("Could not find Updater after extract");
                return ExitCode.FailedInternal;
            }

            onUpdatedStatus("Running Extracted valviRel Desktop Installer");
            // Looks for a launcher executable in the updater's folder. If one is there it is
            // started with "PostInstall", which leads to
            // _PerformDefaultValviRelApplicationLaunchRoutine in that copy; otherwise the updater
            // is started directly.
            var extractedInstaller = _PerformSafe(
                () => {
                    var directory = new FileInfo(postExtractUpdater).DirectoryName;
                    if (directory == null) return null;
                    return Directory.GetFiles(directory).FirstOrDefault(x => x.EndsWith("valviRel.Launcher.exe"));
                },
                "Finding launcher from Updater install directory"
            );
            if (extractedInstaller == null)
                return _RunUpdater(postExtractUpdater, "UserLaunched");
            return _RunValvirelApp(extractedInstaller, appName: "Launcher", arguments: "PostInstall");
        }

        /// <summary>
        /// Returns true on the first attempt whose DownloadFileCompleted event reports no error,
        /// and false after _downloadUpdaterAttemptLimit failed attempts. The environment picks the
        /// server base URL, and the file is written to targetMsiFilePath.
        /// </summary>
        private static bool _DownloadUpdater(UrlEnvironment environment, Action<string> onUpdatedStatus, string targetMsiFilePath)
        {
            foreach (var i in Enumerable.Range(0, _downloadUpdaterAttemptLimit))
            {
                // A new client is made for each attempt, so the handlers and flags belong to that
                // attempt only.
                using (var wc = LauncherServices.GetWebClient())
                {
                    var environmentUrl = _GetWebUrlForEnvironment(environment);
                    var uri = new Uri($"{environmentUrl}/api/desktop/download/localupdatermsi");
                    // Records whether the request goes through a proxy; it is only used in the log
                    // messages.
                    var via = wc.Proxy.IsBypassed(uri) ? "directly" : $"via {wc.Proxy.GetProxy(uri)}";
                    var completed = false;
                    var didError = false;
                    wc.DownloadProgressChanged += (s, e) => onUpdatedStatus($"{_downloadingInstaller}: {e.ProgressPercentage:F0}%");
                    // "completed" is set in the finally block, so the wait loop below ends even if
                    // status reporting or logging throws.
                    wc.DownloadFileCompleted += (s, e) =>
                    {
                        try
                        {
                            if (e.Error != null)
                            {
                                onUpdatedStatus($"{_downloadingInstaller}: Error");
                                LogError($"{_downloadingInstaller}: Error. {uri} {via} {e.Error}");
                                didError = true;
                                return;
                            }

                            onUpdatedStatus($"{_downloadingInstaller}: Complete");
                            _LogInfoFileOnly($"{_downloadingInstaller}: Complete. {uri} {via}");
                        }
                        finally
                        {
                            completed = true;
                        }
                    };
                    // The download is asynchronous; the task below blocks this thread, checking
                    // the flag every 100 ms, until the completed handler has run.
                    wc.DownloadFileAsync(uri, targetMsiFilePath);
                    Task.Factory.StartNew(() =>
                    {
                        while (!completed)
                        {
                            Thread.Sleep(100);
                        }
                    }).Wait();

                    // Returning from inside the using disposes the client before leaving.
                    if (!didError)
                    {
                        return true;
                    }
                }

                // Runs after every failed attempt, including the last, before the method returns
                // false.
                onUpdatedStatus("Downloading installer: Retrying...");
                Thread.Sleep(1000);
                _LogInfoFileOnly($"DownloadUpdater: Attempt {i + 1}");
            }

            return false;
        }

        /// <summary>
        /// Trims old logs, logs the start and arguments, then either dispatches on a non-blank
        /// first argument or runs the default relaunch-then-UI path. The UI delegates are only
        /// called by the branches that need them, and those return LaunchedCallBack.
        /// </summary>
        public static ExitCode ProcessStartArgs(string[] args,
            LaunchUpdatingUiWithCallBack userLaunched,
            LaunchUiWithCallBack launchDotNetUi,
            LaunchUiWithCallBack launchSelfInAdminUi,
            LaunchUiWithCallBack userLaunchRepairFromBrokenInstall
        )
        {
            _ClearOldLogFiles();
            _LogInfoFileOnly($"Launcher Begin: {DateTime.Now:O}");
            _LogInfoFileOnly(_DescribeArgs(args));
            var isRunningAsAdmin = UserPermissionsHelper.IsRunningAsAdminSafe();
            _LogInfoFileOnly($"Running As Admin: {isRunningAsAdmin}");
            
            // Only the first argument is checked for blankness; a blank first argument takes the
            // default path even if more arguments follow.
            if (!string.IsNullOrWhiteSpace(args.FirstOrDefault()))
                return _ProcessCustomStartArgs(args, isRunningAsAdmin, userLaunched, launchDotNetUi, launchSelfInAdminUi, userLaunchRepairFromBrokenInstall);

            // Relaunches the temporary copy with no arguments, elevated only when not already
            // admin and elevation is possible. The copy then comes back here and takes the default
            // UI path itself, since it is already in the temporary location.
            var restarted = _TryCopyAndRestartLauncherInUserLocation(
                true, null,
                () => !isRunningAsAdmin && UserPermissionsHelper.CanRunAsAdminSafe()
            );

            if (restarted)
                return ExitCode.Success;

            // Reached when this process is already the temporary copy or the relaunch failed.
            return _RunDefaultUI(userLaunched, false);
        }

        /// <summary>
        /// True only when the configured web server URL equals the production URL used in
        /// _GetWebUrlForEnvironment.
        /// </summary>
        public static bool IsProductionBuild()
        {
            return _apiConstants.WebServerUrl == "https://web.desktop.example";
        }

        /// <summary>
        /// Default and any unlisted value fall back to the configured web server URL.
        /// </summary>
        private static string _GetWebUrlForEnvironment(UrlEnvironment environment)
        {
            switch (environment)
            {
                case UrlEnvironment.Development: return "https://web.dev.desktop.example";
                case UrlEnvironment.Demo: return "https://web.demo.desktop.example";
                case UrlEnvironment.Production: return "https://web.desktop.example";
                case UrlEnvironment.Default:
                default: return _apiConstants.WebServerUrl;
            }
        }
        
        /// <summary>
        /// Passes the UI a repair routine and an uninstall routine; the UI decides when to call
        /// them. eagerlyRunRepair is true only for the "LaunchRepair" argument.
        /// </summary>
        private static ExitCode _RunDefaultUI(LaunchUpdatingUiWithCallBack userLaunched, bool eagerlyRunRepair)
        {
            userLaunched(
                (environment, onUpdatedStatus) =>
                {
                    onUpdatedStatus("Removing existing...");
                    return _Repair(environment, onUpdatedStatus);
                },
                onUpdatedStatus =>
                {
                    onUpdatedStatus("Uninstalling...");
                    return _Uninstall();
                },
                eagerlyRunRepair
            );

            return ExitCode.LaunchedCallBack;
        }

        /// <summary>
        /// Example: ["Uninstall", "x"] becomes "Arg 0:\tUninstall\nArg 1:\tx".
        /// </summary>
        private static string _DescribeArgs(string[] args)
        {
            return string.Join("\n", args.Select((x, nx) => $"Arg {nx}:\t{x}"));
        }

        /// <summary>
        /// Checks the first argument in a fixed order: PostInstall, the legacy-tidy arguments, the
        /// failed-install arguments, CommandExe, ExtractMsi, Uninstall (each also in an Admin
        /// form), /install, BrokenInstalledProduct, LaunchRepair. Anything else is logged and
        /// returns FailedInternal.
        /// </summary>
        private static ExitCode _ProcessCustomStartArgs(
            string[] args,
            bool isRunningAsAdmin,
            LaunchUpdatingUiWithCallBack userLaunched,
            LaunchUiWithCallBack launchDotNetUi,
            LaunchUiWithCallBack launchSelfInAdminUi,
            LaunchUiWithCallBack userLaunchRepairFromBrokenInstall
        )
        {
            string firstArg = args[0];

            // Normal cases - routine
            ExitCode? _TryNormalCaseAndAdminRun(string normalArg, string adminArg, Func<string[], ExitCode> normalCase)
            {
                // Returns the normal result when the first argument matches normalArg, an elevated
                // restart when it matches adminArg, and null otherwise, so the caller can move on
                // to the next check.
                var additionalArgs = args.Skip(1).ToArray();
                if (firstArg == normalArg) return normalCase(additionalArgs);

                if (firstArg == adminArg)
                {
                    // Example: "ExtractMsiAdmin a b c" restarts elevated as "ExtractMsi a b c"; if
                    // elevation is not possible, the extract runs here unelevated.
                    var fullNormalArg = additionalArgs.Any() ? $"{normalArg} {_FlattenArgs(additionalArgs)}" : normalArg;
                    return _RestartInAdminWithUacWarningIfNeeded(launchSelfInAdminUi, fullNormalArg, () => normalCase(additionalArgs));
                }

                return null;
            }

            // Started from the desktop shortcut and after extraction.
            if (firstArg == "PostInstall")
                return _PerformDefaultValviRelApplicationLaunchRoutine(launchDotNetUi);

            // Compares the first argument with each product's legacy-tidy argument from
            // LauncherConstants; the first match decides the product.
            var foundInstallRegistryProduct = _products
                .Select(x => new { Product = x, Arg = LauncherConstants.LegacyInstallRegistryTidyArg(x) })
                .FirstOrDefault(x => x.Arg == firstArg);
            
            if (foundInstallRegistryProduct != null)
            {
                var registryActionResult = _TidyLegacyRegistryKeysFor(foundInstallRegistryProduct.Product);
                // Outstanding keys, which usually means HKLM entries that could not be deleted,
                // lead to an elevated rerun with the same first argument.
                return _TryRestartInAdminWithArgCommandIfFailed(args, registryActionResult, launchSelfInAdminUi);
            }

            var foundFailedInstallProduct = _products
                .Select(x => new { Product = x, Arg = LauncherConstants.FailedInstallArg(x) })
                .FirstOrDefault(x => x.Arg == firstArg);
            if (foundFailedInstallProduct != null)
            {
                var registryActionResult = _ProcessFailedInstall(foundFailedInstallProduct.Product);
                return _TryRestartInAdminWithArgCommandIfFailed(args, registryActionResult, launchSelfInAdminUi);
            }

            // The remaining arguments are flattened and run in a hidden CMD.exe, with the wait;
            // this is how _CommandLineWithArg runs msiexec.
            var commandExeResult = _TryNormalCaseAndAdminRun( 
                "CommandExe", 
                "CommandExeAdmin",
                additionalArgs => _StartHiddenCommandLineWithArgs(additionalArgs, runAsAdmin: false, shouldWait: true)
            );
            if (commandExeResult.HasValue) return commandExeResult.Value;
            
            var extractMsiResult = _TryNormalCaseAndAdminRun("ExtractMsi", "ExtractMsiAdmin", _ExtractMsi);
            if (extractMsiResult.HasValue) return extractMsiResult.Value;
            
            // Any arguments after "Uninstall" are ignored.
            var uninstallResult = _TryNormalCaseAndAdminRun(
                "Uninstall", "UninstallAdmin", _ => _RunUninstallFromTempDirectory()
            );
            if (uninstallResult.HasValue) return uninstallResult.Value;

            // Relaunches the temporary copy with "/install" and elevates it only when UAC is off
            // and elevation is possible, so no prompt appears. Logging is not redirected, and
            // repair runs with a status callback that does nothing.
            if (firstArg == "/install") {
                var restartStarted = _TryCopyAndRestartLauncherInUserLocation(
                    false, "/install", 
                    // Not UAC run as admin
                    () => !UserPermissionsHelper.IsUACEnabled() && UserPermissionsHelper.CanRunAsAdminSafe()
                );
                return restartStarted ? ExitCode.Success : _Repair(UrlEnvironment.Default, onUpdatedStatus => { });
            }

            if (firstArg == "BrokenInstalledProduct")
            {
                // Given to the UI as the action to run. It relaunches the temporary copy with
                // "LaunchRepair", elevated if already admin or able to be, and only repairs in
                // this process when the relaunch fails.
                ExitCode RepairFromBrokenInstall()
                {
                    var restartStarted = _TryCopyAndRestartLauncherInUserLocation(
                        tryRerouteLoggingPath: true,
                        "LaunchRepair",
                        fnCanRunAsAdmin: () => isRunningAsAdmin || UserPermissionsHelper.CanRunAsAdminSafe()
                    );
                    if (restartStarted) return ExitCode.Success;

                    return _Repair(UrlEnvironment.Default, onUpdatedStatus => { });
                }
                userLaunchRepairFromBrokenInstall(RepairFromBrokenInstall);
                return ExitCode.LaunchedCallBack;
            }

            // The copy started by BrokenInstalledProduct comes here and opens the UI with the
            // repair running at once.
            if (firstArg == "LaunchRepair")
                return _RunDefaultUI(userLaunched, true);

            _LogError("Unknown Args:\n" + _DescribeArgs(args));
            return ExitCode.FailedInternal;
        }
        
        /// <summary>
        /// Thin wrapper so the restart logic can check the UAC state.
        /// </summary>
        private static bool _IsUACEnabled() => UserPermissionsHelper.IsUACEnabled();

        /// <summary>
        /// NonePerformed and Complete end with Success. Outstanding leads to one elevated rerun of
        /// the first argument with _retryRegistryArg appended. Any other enum value throws.
        /// </summary>
        private static ExitCode _TryRestartInAdminWithArgCommandIfFailed(string[] args, RegistryActionResult result, LaunchUiWithCallBack launchSelfInAdminUi)
        {
            switch (result)
            {
                case RegistryActionResult.NonePerformed:
                case RegistryActionResult.Complete:
                    return ExitCode.Success;
                case RegistryActionResult.Outstanding:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
            
            // With no first argument there is nothing to rerun.
            var firstArg = args?.FirstOrDefault();
            if (string.IsNullOrEmpty(firstArg))
            {
                _LogInfoFileOnly("Could not restart process: Must have at least 1 arg");
                return ExitCode.FailedInternal;
            }

            var secondArg = args.Skip(1).FirstOrDefault();
            // The second argument is already the retry marker, so this run was the elevated retry;
            // it stops here instead of restarting again.
            if (secondArg == _retryRegistryArg)
            {
                _LogInfoFileOnly($"Could not restart process: Second arg already set to {_retryRegistryArg}");
                return ExitCode.FailedInternal;
            }

            // Example: ["Tidy"] becomes "Tidy RetryRegistryAction". If elevation is not possible,
            // the result is FailedInternal.
            var newArgs = firstArg + " " + _retryRegistryArg;
            return _RestartInAdminWithUacWarningIfNeeded(launchSelfInAdminUi, newArgs, () => ExitCode.FailedInternal);
        }

        /// <summary>
        /// Restarting elevated is pointless when already admin and impossible when elevation is
        /// unavailable; both cases run onCannotRunAdmin instead. With UAC on, the UI gets the
        /// restart routine so it can warn before the prompt.
        /// </summary>
        private static ExitCode _RestartInAdminWithUacWarningIfNeeded(LaunchUiWithCallBack launchSelfInAdminUi, string restartCommandArg, Func<ExitCode> onCannotRunAdmin)
        {
            ExitCode _TryRestartCurrentProcessInAdmin() => _RestartCurrentProcess(restartCommandArg, runAsAdmin: true, shouldWait: true);
            
            // Already elevated, so a restart would not gain any rights.
            if (UserPermissionsHelper.IsRunningAsAdminSafe())
            {
                _LogInfoFileOnly($"No restart: Already running admin: {restartCommandArg}");
                return onCannotRunAdmin();
            }

            if (!UserPermissionsHelper.CanRunAsAdminSafe())
            {
                _LogInfoFileOnly($"Cannot restart: Cannot run as admin: {restartCommandArg}");
                return onCannotRunAdmin();
            }
            
            // The UI decides when to call the restart, so this returns LaunchedCallBack instead of
            // the child's exit code.
            if (_IsUACEnabled()) {
                launchSelfInAdminUi(_TryRestartCurrentProcessInAdmin);
                return ExitCode.LaunchedCallBack;
            }

            // Run as admin silently - don't need to alert (notify) user
            return _TryRestartCurrentProcessInAdmin();
        }
        
        /// <summary>
        /// Needs a product found either beside this executable or in an install location. It then
        /// makes sure the desktop shortcut exists, hands off to the .NET installer UI when needed,
        /// and otherwise starts the application or updater.
        /// </summary>
        private static ExitCode _PerformDefaultValviRelApplicationLaunchRoutine(LaunchUiWithCallBack launchDotNetUi)
        {
            var applicationPath = _PerformSafe(_FindProductPath, "Find Product Path");
            var foundProduct = applicationPath?.Item1;
            // Covers both a lookup that threw (null tuple) and a lookup that found nothing.
            if (foundProduct == null || foundProduct == FoundProduct.None)
                return ExitCode.FailedInternal;
            
            // Created before the .NET check, so the shortcut exists even when .NET still has to be
            // installed.
            _CreateLauncherDesktopShortcutAsChain();

            // The UI gets _TryLaunchDotNet as its action, and the product is not started in this
            // run.
            if (_ShouldInstallDotNet())
            {
                launchDotNetUi(_TryLaunchDotNet);
                return ExitCode.LaunchedCallBack;
            }
            
            _LogInfoFileOnly(".NET Version Valid");

            // Any other FoundProduct value falls through to FailedInternal.
            switch (foundProduct)
            {
                case FoundProduct.Chain: return _RunChain(applicationPath.Item2);
                case FoundProduct.Updater: return _RunUpdater(applicationPath.Item2, null);
            }

            return ExitCode.FailedInternal;
        }

        /// <summary>
        /// Files beside this executable win, with the updater first. Otherwise the install
        /// locations are searched and the hit is reported to the server. Returns None with an empty
        /// path when nothing is found.
        /// </summary>
        private static Tuple<FoundProduct, string> _FindProductPath()
        {
            var updater = _SearchCurrentDirectorySafe("valviRel.Updater.exe").FirstOrDefault();
            if (updater != null) return Tuple.Create(FoundProduct.Updater, updater);

            var chain = _SearchCurrentDirectorySafe("valviRel.Host.exe").FirstOrDefault();
            if (chain != null) return Tuple.Create(FoundProduct.Chain, chain);

            // Logged as an error even when the fallback search below finds the product.
            _LogError(new LogContext("Could not find valviRel Application in default search: {_currentDirectoryPath}", _currentDirectoryPath));

            var foundUpdater = _FindUpdater();
            if (foundUpdater != null)
            {
                _SendMessageToServer(new LogContext("Found Updater at: {foundUpdater}", foundUpdater));
                return Tuple.Create(FoundProduct.Updater, foundUpdater);
            }

            var foundChain = _FindChain();
            if (foundChain != null)
            {
                _SendMessageToServer(new LogContext("Found Chain at: {foundChain}", foundChain));
                return Tuple.Create(FoundProduct.Chain, foundChain);
            }

            return Tuple.Create(FoundProduct.None, string.Empty);
        }

        private static string _FindChain()
        {
            // Looks only under LocalAppData\valviRel.
            return _FindMatchingAppPath(new[] { _LocalAppDataPath() }, "valviRel", "valviRel.Host.exe");
        }
        
        private static string _FindUpdater()
        {
            // The machine updater is only looked for when no current-user updater is found.
            return _FindLocalUpdater() ?? _FindMachineUpdater();
        }
        
        private static string _FindLocalUpdater()
        {
            return _FindMatchingAppPath(new[] { _LocalAppDataPath() }, _updaterStartUpKey, "valviRel.Updater.exe");
        }
        
        private static string _FindMachineUpdater()
        {
            // Searches each Program Files folder for a "valviRel Updater" subfolder.
            return _FindMatchingAppPath(_MachinePaths(), _updaterStartUpKey, "valviRel.Updater.exe");
        }

        /// <summary>
        /// Three folder names under both the local and roaming application data folders (up to six
        /// paths after Distinct), plus "valviRel Updater" under each Program Files folder. These
        /// are the folders uninstall deletes and that log redirection avoids.
        /// </summary>
        private static string[] _GetAllPossibleApplicationDirectoryPaths()
        {
            var local = _LocalAppDataPath();
            var roaming = _RoamingAppDataPath();
            var dirs = new[] { "valviRel", _updaterStartUpKey, "valviRel Updater Download" };
            var users = dirs.Select(x => Path.Combine(local, x)).Concat(dirs.Select(x => Path.Combine(roaming, x))).Distinct();
            var machines = _MachinePaths().Select(mp => Path.Combine(mp, _updaterStartUpKey)).ToArray();
            return users.Concat(machines).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Used as a prefix: the relaunch code appends a file time straight onto it with no
        /// separator, and the prefix check matches every such folder.
        /// </summary>
        private static string _GetUserLocalTemporaryLocation()
        {
            return Path.Combine(
                _LocalAppDataPath(),
                _launcherTempDirectoryPrefix
            );
        }

        private static string _LocalAppDataPath() =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        
        private static string _RoamingAppDataPath() =>
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Distinct removes the duplicate when both folder kinds resolve to the same path.
        /// </summary>
        private static string[] _MachinePaths() =>
            new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles }
               .Select(Environment.GetFolderPath)
               .Where(x => x != null)
               .Distinct()
               .ToArray();

        /// <summary>
        /// Returns the first match, in the order of the parent paths given, or null.
        /// Directory.GetFiles can throw here, so callers wrap the call in _PerformSafe.
        /// </summary>
        private static string _FindMatchingAppPath(IEnumerable<string> parentDirectoryPaths, string appDirectoryName, string appFileName)
        {
            return parentDirectoryPaths
                .Select(x => Path.Combine(x, appDirectoryName))
                .Where(Directory.Exists)
                .SelectMany(x => Directory.GetFiles(x, appFileName))
                .FirstOrDefault();
        }

        private static ExitCode _RunUpdater(string applicationPath, string arguments)
        {
            // If the location cannot be checked, the updater is treated as local, so it is
            // registered under HKCU.
            var isLocal = _PerformSafeWithDefault(
                () => applicationPath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)),
                true,
                new LogContext("Is AppPath local: {applicationPath}", applicationPath)
            );
            // The startup registration is attempted before the updater starts; a failure is only
            // logged.
            _AddUpdaterToCurrentUserStartPathSafe(applicationPath, isLocal);
            return _RunValvirelApp(applicationPath, "Updater", arguments);
        }

        private static ExitCode _RunChain(string applicationPath)
        {
            return _RunValvirelApp(applicationPath, "valviRel Desktop", null);
        }

        /// <summary>
        /// Success only means Process.Start returned a process; this does not wait for it or check
        /// its exit code.
        /// </summary>
        private static ExitCode _RunValvirelApp(string applicationPath, string appName, string arguments)
        {
            _LogInfoFileOnly("Running " + appName);

            var foundProcess = _PerformSafe(
                () => Process.Start(applicationPath, arguments),
                new LogContext("Starting {appName}: {applicationPath}", appName, applicationPath)
            );
            if (foundProcess == null) return ExitCode.FailedInternal;

            return ExitCode.Success;
        }

        /// <summary>
        /// Registers the updater under the Run key, in HKCU for a local install and in HKLM
        /// otherwise, and skips the write when the existing value already equals the path.
        /// </summary>
        private static void _AddUpdaterToCurrentUserStartPathSafe(string applicationFilePath, bool isLocal)
        {
            _PerformSafe(
                () =>
                {
                    var runPath = _HKCU_MicrosoftWindowsCurrentVersionRun;
                    var location = isLocal ? Registry.CurrentUser : Registry.LocalMachine;

                    // Read-only open first, so an unchanged entry never needs write access, which
                    // matters for HKLM without admin rights.
                    var existingValue = location.OpenSubKey(runPath)?.GetValue(_updaterStartUpKey) as string;
                    if (applicationFilePath.Equals(existingValue)) return;

                    // Creates the Run key when it does not exist.
                    var key = location.OpenSubKey(runPath, true) ?? location.CreateSubKey(runPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key == null) return;

                    key.SetValue(_updaterStartUpKey, applicationFilePath);
                },
                new LogContext("Add Updater to registry startup:\n{applicationFilePath}\nLocal: {isLocal}", applicationFilePath, isLocal),
                DesktopLogLevel.Information
            );
        }

        /// <summary>
        /// Makes a "valviRel Desktop" shortcut to this executable with the "PostInstall" argument,
        /// unless one already exists on any desktop folder.
        /// </summary>
        private static void _CreateLauncherDesktopShortcutAsChain() 
        {
            var iconDisplayName = "valviRel Desktop";

            var desktopLocations = _GetDesktopsFilePaths();
            var desktopLocationsForContext = string.Join("\n", desktopLocations);
            // If the search throws, the default false lets creation go ahead, so a shortcut may be
            // made even when one exists.
            if (_PerformSafeWithDefault(
                () => desktopLocations.SelectMany(Directory.GetFiles).Any(fp => fp.EndsWith(@"\" + iconDisplayName + ".lnk")),
                false,
                new LogContext("Find existing icon on desktops:\n{desktopsContext}", desktopLocationsForContext),
                DesktopLogLevel.Information
            )) return;

            _PerformSafe(
                () => ShortcutHelper.CreateDesktopIcon(
                    _executingFilePath,
                    iconDisplayName,
                    "valviRel.Launcher",
                    "PostInstall"
                ),
                new LogContext("Create desktop icon\nExecuting: {_executingFilePath}\nDesktop Locations: {desktopsContext}", _executingFilePath, desktopLocationsForContext),
                DesktopLogLevel.Information
            );
        }

        /// <summary>
        /// Desktop and DesktopDirectory often resolve to the same folder, so Distinct keeps each
        /// path once. Returns an empty array if the lookup fails.
        /// </summary>
        private static string[] _GetDesktopsFilePaths() =>
            _PerformSafe(
                () => new[] {
                        Environment.SpecialFolder.Desktop,
                        Environment.SpecialFolder.DesktopDirectory,
                        Environment.SpecialFolder.CommonDesktopDirectory
                    }
                    .Select(Environment.GetFolderPath)
                    .Where(x => x != null)
                    .Distinct()
                    .ToArray(),
                "Get Desktop locations",
                DesktopLogLevel.Information
            ) ?? new string[0];

        /// <summary>
        /// True only when the installed .NET Framework is not confirmed to meet
        /// LauncherConstants.MinimumDoNetVersion (including when the check throws) and a .NET
        /// installer sits beside this executable.
        /// </summary>
        private static bool _ShouldInstallDotNet() =>
            !_PerformSafeWithDefault(
                () =>
                {
                    var version = NetFrameworkVersionHelper.GetNetFrameworkReleaseAndVersion()?.Version;
                    return version != null && version >= LauncherConstants.MinimumDoNetVersion;
                },
                false,
                "Is sufficient .NET installed"
            ) && _FindDotNetInstallPath() != null;

        /// <summary>
        /// Only starts the installer found beside this executable and does not wait for it.
        /// </summary>
        private static ExitCode _TryLaunchDotNet()
        {
            _LogInfoFileOnly("Begin Installing .NET");
            var dotNetPath = _FindDotNetInstallPath();
            if (dotNetPath == null) return ExitCode.FailedInternal;

            var process = _PerformSafe(
                () => Process.Start(dotNetPath),
                new LogContext("Starting .NET: {dotNetPath}", dotNetPath)
            );
            if (process == null) return ExitCode.FailedInternal;
            return ExitCode.Success;
        }

        /// <summary>
        /// Searches only this executable's directory; when nothing is found it logs an error and
        /// returns null.
        /// </summary>
        private static string _FindDotNetInstallPath()
        {
            var dotNetFile =
                _SearchCurrentDirectorySafe("DotNet4.6.2.exe").FirstOrDefault();
            if (dotNetFile != null) return dotNetFile;
            
            _LogError(new LogContext("Could not find '{LauncherConstants.DotNetInstallerExe}' in '{_currentDirectoryPath}'", "DotNet4.6.2.exe", _currentDirectoryPath));
            return null;
        }

        /// <summary>
        /// Runs only from a copy inside the user temporary location. If no other launcher process
        /// is running from the same folder, it starts a hidden cmd that waits two seconds and then
        /// removes the folder.
        /// </summary>
        public static void DeleteLauncherIfRunningInTempLocation()
        {
            _PerformSafe(
                () => {
                    var currentDir = _currentDirectoryPath;
                    if (!currentDir.StartsWith(_GetUserLocalTemporaryLocation())) return;

                    // Turns the executable name into a process name by dropping ".exe". Processes
                    // whose path cannot be read count as running here, which favours skipping the
                    // delete.
                    var launcherExes = Process.GetProcessesByName("valviRel.Launcher.exe".Replace(".exe", ""))
                        .Where(x => _PerformSafeWithDefault(
                                () => x.MainModule.FileName.StartsWith(currentDir),
                                true,
                                "Launcher process locations"
                            )
                        )
                        .ToArray();
                    // This process is one of the matches, so more than one means another launcher
                    // still runs from the folder.
                    if (launcherExes.Length > 1) {
                        _LogInfoFileOnly($"{launcherExes.Length} Launchers running here - skip delete:");
                        return;
                    }
                    
                    // Produces "timeout 2& rmdir \"<folder>\" /S /Q". The pause lets this process
                    // exit and release its executable before the folder is removed.
                    var cmdCommands = string.Join(
                        "& ",
                        new[] {
                            "timeout 2",
                            $"rmdir \"{currentDir}\" /S /Q"
                        });

                    Process.Start(new ProcessStartInfo
                    {
                        FileName = "CMD.EXE",
                        Arguments = $"/C {cmdCommands}",
                        WindowStyle = ProcessWindowStyle.Hidden
                    });
                },
                "Delete self from temp location"
            );
        }

        /// <returns>true if did start</returns>
        private static bool _TryCopyAndRestartLauncherInUserLocation(
            bool tryRerouteLoggingPath,
            string commandArgs,
            Func<bool> fnCanRunAsAdmin
        )
        {
            // Returns true only when a copy of this executable was started from a new folder. It
            // returns false when already running from a temporary copy, when the folder exists,
            // when copying or starting fails, or when anything throws. Elevation is tried first if
            // fnCanRunAsAdmin allows it, then an unelevated start; the copy does not wait for the
            // child.
            var fileWasCopiedAndRelaunchedSucceessfully = _PerformSafeWithDefault(
                () =>
                {
                    var localTempLocation = _GetUserLocalTemporaryLocation();
                    // This check stops endless relaunching: a copy started from the temporary
                    // location does its work itself.
                    if (_executingFilePath.StartsWith(localTempLocation))
                        return false;

                    // Example: the temporary prefix path followed straight by the current file
                    // time, giving a folder unique to this moment.
                    var targetDirectory = $"{localTempLocation}{DateTime.Now.ToFileTime()}";
                    // An existing folder is treated as failure rather than reused.
                    if (Directory.Exists(targetDirectory))
                    {
                        _LogError(new LogContext("Directory already exists: {targetDirectory}", targetDirectory));
                        return false;
                    }

                    Directory.CreateDirectory(targetDirectory);
                    var targetPath = Path.Combine(targetDirectory, "valviRel.Launcher.exe");
                    File.Copy(_executingFilePath, targetPath);
                    if (!File.Exists(targetPath))
                    {
                        _LogError(new LogContext("Could not copy Launcher to: {targetPath}", targetPath));
                        return false;
                    }

                    // Update destinations to log in the original logging directory
                    if (tryRerouteLoggingPath)
                        _PerformSafe(
                            () =>
                            {
                                // The copy would otherwise log next to itself in the temporary
                                // folder, which is deleted afterwards.
                                var loggingDirectory = new FileInfo(_logFilePath).DirectoryName;
                                if (loggingDirectory == null) return;

                                var allAppDirs = _GetAllPossibleApplicationDirectoryPaths();
                                // No override is written when the current log folder is inside a
                                // product directory, since uninstall deletes those directories;
                                // the copy then logs in its own folder.
                                var overlapsValviRelRoamingApplicationDirectory = allAppDirs
                                    .Any(appDir => loggingDirectory.ToLower().StartsWith(appDir.ToLower()));
                                if (overlapsValviRelRoamingApplicationDirectory) return;

                                // Read back by TryUpdateLogFilePathFromFile in the relaunched
                                // copy.
                                File.WriteAllText(Path.Combine(targetDirectory, _overrideLoggingDirectoryFileName), loggingDirectory);
                            },
                            "Write override logging directory file to temp location"
                        );

                    // Called inside the copy step, so the caller's rule is checked when the
                    // relaunch happens.
                    var hasAdmin = fnCanRunAsAdmin();
                    _LogInfoFileOnly($"Re-launching Launcher at: {targetPath}\nArgs: {commandArgs}\nRun as admin: {hasAdmin}");

                    var hasStarted = _StartProcessSafe(targetPath, commandArgs, runAsAdmin: hasAdmin, hidden: false, shouldWait: false, "Restart launcher in User location");
                    if (hasStarted.Equals(ExitCode.Success)) return true;
                    // Without an elevation attempt there is nothing else to try; after a failed or
                    // cancelled elevated start, an unelevated start is tried once.
                    if (!hasAdmin) return false;

                    _LogInfoFileOnly("Re-launching Launcher at: " + targetPath + "\nArgs: " + commandArgs + "\nRun as admin: false");
                    var hasStartedWithoutAdmin = _StartProcessSafe(targetPath, commandArgs, runAsAdmin: false, hidden: false, shouldWait: false, "Restart launcher in User location (not admin)");
                    return hasStartedWithoutAdmin.Equals(ExitCode.Success);
                },
                false,
                "Try Start launcher in user location"
            );

            return fileWasCopiedAndRelaunchedSucceessfully;
        }

        /// <summary>
        /// Redirects this process's log file to the folder named on the first non-blank line of
        /// LoggingPath.txt beside the executable. Nothing changes if the file or the folder is
        /// missing.
        /// </summary>
        public static void TryUpdateLogFilePathFromFile()
        {
            _PerformSafe(
                () =>
                {
                    var loggingOverrideFile = Path.Combine(_currentDirectoryPath, _overrideLoggingDirectoryFileName);
                    if (!File.Exists(loggingOverrideFile)) return;

                    var directory = File.ReadLines(loggingOverrideFile)?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
                    if (directory == null || !Directory.Exists(directory)) return;

                    // Each call makes a new file name, so the log is not appended to an earlier
                    // file.
                    _logFilePath = _GenerateLogFilePath(directory);
                },
                "Updating Logging Path"
            );
        }

        /// <summary>
        /// Example: folder "C:\logs" gives "C:\logs\valviRel.Launcher.Log_&lt;ticks&gt;.txt".
        /// </summary>
        private static string _GenerateLogFilePath(string directory) =>
            Path.Combine(directory, $"{_logPrefix}{DateTime.Now.Ticks}{_logSuffix}");

        /// <summary>
        /// Keeps the 20 newest launcher logs beside the executable and deletes the rest without
        /// logging. Ordering by name follows age because the names differ only by tick count, which
        /// has a fixed number of digits.
        /// </summary>
        private static void _ClearOldLogFiles()
        {
            _PerformSafeNoLog(
                () =>
                {
                    var oldFilesThatCanBeSafelyDeleted = _SearchCurrentDirectorySafe("valviRel.Launcher.Log_*.txt")
                        .OrderByDescending(x => x)
                        .Skip(20)
                        .ToArray();

                    oldFilesThatCanBeSafelyDeleted.ForEach(x => _PerformSafeNoLog(() => File.Delete(x)));
                }
            );
        }

        #region Logging

        public static void LogError(string error)
        {
            _LogError(error);
        }

        /// <summary>
        /// Builds a templated message and writes it to the file and the server at Information
        /// level.
        /// </summary>
        public static void LogInformationServer(string messageTemplate, params object[] messageParameters)
        {
            _LogFileAndServer(new LogContext(messageTemplate, messageParameters), DesktopLogLevel.Information);
        }

        /// <summary>
        /// Logs at Error level unless a level is given.
        /// </summary>
        private static void _LogException(LogContext logContext, DesktopLogLevel logLevel = DesktopLogLevel.Error)
        {
            _LogFileAndServer(logContext, logLevel);
        }

        private static void _LogError(string error)
        {
            _LogFileAndServer(error, DesktopLogLevel.Error);
        }
        
        private static void _LogError(LogContext error)
        {
            _LogFileAndServer(error, DesktopLogLevel.Error);
        }

        private static void _LogFileAndServer(string message, DesktopLogLevel logLevel)
        {
            _LogFileAndServer(new LogContext(message), logLevel);
        }
        
        /// <summary>
        /// Empty templates are dropped. Otherwise the message goes to the file between a level
        /// header and a star line, with a blank line after, and is then sent to the server.
        /// </summary>
        private static void _LogFileAndServer(LogContext message, DesktopLogLevel logLevel)
        {
            if (message == null || string.IsNullOrEmpty(message.MessageTemplate)) return;
            _LogToFile($"***{logLevel}***", appendEmptyline: false);
            _LogToFile(message.ToString(), appendEmptyline: false);
            _LogToFile("***********", appendEmptyline: true);
            _SendLogToServer(logLevel, message);
        }

        /// <summary>
        /// File only, with a blank line after each entry; empty text is ignored.
        /// </summary>
        private static void _LogInfoFileOnly(string info)
        {
            if (string.IsNullOrEmpty(info)) return;
            _LogToFile(info, appendEmptyline: true);
        }

        /// <summary>
        /// Failures writing the log are swallowed, so logging never stops the launcher.
        /// </summary>
        private static void _LogToFile(string log, bool appendEmptyline = false)
        {
            try
            {
                var dataToAppend = log + Environment.NewLine;
                var fullDataToAppend = appendEmptyline ? dataToAppend + Environment.NewLine : dataToAppend;
                File.AppendAllText(_logFilePath, fullDataToAppend);
            } catch { }
        }

        private static void _SendMessageToServer(LogContext message)
        {
            _SendLogToServer(DesktopLogLevel.Information, message);
        }

        /// <summary>
        /// Every server log carries the file versions of the installed application and updater,
        /// each null when not found. Send failures are written only to the log file.
        /// </summary>
        private static void _SendLogToServer(DesktopLogLevel level, LogContext log) {
            LauncherServices.SendLogToServerSafe(
                "valviRel.Launcher",
                level,
                log.MessageTemplate, 
                _GetApplicationVersionSafe(_FindChain), _GetApplicationVersionSafe(_FindUpdater),
                dto => { dto.Exception = log.Exception; dto.MessageParameters = log.MessageParameters; },
                e => _LogInfoFileOnly(e.ToString())
            );
        }

        /// <summary>
        /// Null when the app is not found or its version cannot be read; errors are not logged, so
        /// server logging cannot call itself again.
        /// </summary>
        private static string _GetApplicationVersionSafe(Func<string> fnGetAppPath) =>
            _PerformSafeNoLog(() => {
                var appPath = fnGetAppPath();
                if (appPath == null) return null;
                var versionInfo = FileVersionInfo.GetVersionInfo(appPath);
                return versionInfo.FileVersion;
            });

        /// <summary>
        /// Returns an empty array when the search fails, so callers can use FirstOrDefault without
        /// a null check.
        /// </summary>
        private static string[] _SearchCurrentDirectorySafe(string search) =>
            _PerformSafe(
                () => Directory.GetFiles(_currentDirectoryPath, search),
                new LogContext("Searching {_currentDirectoryPath}' for {search}", _currentDirectoryPath, search)
            ) ?? new string[0];

        #endregion

        public static bool IsRunningAsSystem()
        {
            return UserPermissionsHelper.IsRunningAsSystemSafe();
        }

        /// <summary>
        /// Waits for the process by checking every 100 ms with no timeout, logs the elapsed time as
        /// minutes:seconds:milliseconds, and maps the exit code. An exit code that cannot be read
        /// is passed on as null.
        /// </summary>
        private static ExitCode _WaitForProcessToFinishSafe(Process process, string logContext)
        {
            if (process == null)
            {
                _LogInfoFileOnly($"Could not waiting for '{logContext}' - null process");
                return ExitCode.FailedInternal;
            }

            _LogInfoFileOnly($"Waiting for '{logContext}'");
            var watch = Stopwatch.StartNew();
            while (!_ProcessIsFinishedSafe(process))
                Thread.Sleep(100);

            var ts = watch.Elapsed;
            _LogInfoFileOnly($"'{logContext}' time (m:s:ms): {(int) ts.TotalMinutes}:{ts.Seconds:F0}:{ts.Milliseconds:F0}");

            return ExitCode.FromProcessExitCode(_PerformSafeNoLogWithDefault(() => (int?) process.ExitCode, null));
        }

        // Can throw exceptions (access denied) if checking process state when is admin process
        private static bool _ProcessIsFinishedSafe(Process process)
        {
            // HasExited can throw for an elevated child. The null default tells that case apart
            // from a real true or false.
            var hasExits = _PerformSafeWithDefault(() => (bool?) process.HasExited, null, "Process HasExited");
            if (hasExits != null) return hasExits.Value;

            // There can be a race condition for getting the process ExitCode (but can't continue and get HasExited)
            // This catches when we find the process Id No longer exists, yet still it's in use
            return _PerformSafeWithDefault(
                () =>
                {
                    // A process id that no longer appears in the process list counts as exited. If
                    // this lookup also throws, the default true ends the wait.
                    var foundProcess = Process
                        .GetProcesses()
                        .FirstOrDefault(x => x.Id == process.Id);

                    return foundProcess == null || foundProcess.HasExited;
                },
                true,
                "Process by id has exited"
            );
        }

        /// <summary>
        /// Starts this executable again with the given arguments, optionally elevated, hidden or
        /// waited on. It fails with FailedInternal if its own path cannot be read.
        /// </summary>
        private static ExitCode _RestartCurrentProcess(string args, bool runAsAdmin = false, bool hidden = false, bool shouldWait = false)
        {
            var context = $"Restarting process with\nArgs: {args}\nAdmin: {runAsAdmin}";
            _LogInfoFileOnly(context);

            var fileLocation = _PerformSafe(
                () => Process.GetCurrentProcess().MainModule.FileName,
                "Current Process Filepath"
            );
            if (fileLocation == null) return ExitCode.FailedInternal;

            return _StartProcessSafe(fileLocation, args, runAsAdmin, hidden, shouldWait, context);
        }

        private static ExitCode _StartHiddenCommandLineWithArgs(string[] cmdExeArgs, bool runAsAdmin, bool shouldWait)
        {
            // Refuses to start a bare CMD.exe when no arguments follow the CommandExe keyword.
            if (cmdExeArgs.Length == 0)
            {
                _LogError("No Command Args to start CMD.exe with");
                return ExitCode.FailedInternal;
            }

            var args = _FlattenArgs(cmdExeArgs);
            var context = $"CMD.exe hidden:\nArg: {args}\nAdmin {runAsAdmin}";

            _LogInfoFileOnly("Starting: " + context);
            return _StartProcessSafe("CMD.exe", args, runAsAdmin: runAsAdmin, hidden: true, shouldWait: shouldWait, context);
        }

        /// <summary>
        /// Quotes only arguments that contain a space. Example: ["/c", "a b"] gives "/c \"a b\"".
        /// Arguments that already contain quotes are not escaped.
        /// </summary>
        private static string _FlattenArgs(IEnumerable<string> cmdExeArgs)
        {
            var flattenCmdExeArgs = cmdExeArgs.Select(
                x => (x.Contains(' '))
                    ? $"\"{x}\""
                    : x
            ).ToArray();

            return string.Join(" ", flattenCmdExeArgs);
        }

        /// <summary>
        /// Starts the process, elevated through the "runas" verb when asked. When not waiting it
        /// returns Success once Start returns. A cancelled UAC prompt becomes UACDenied and any
        /// other failure becomes FailedInternal, both logged.
        /// </summary>
        private static ExitCode _StartProcessSafe(string fileName, string args, bool runAsAdmin, bool hidden, bool shouldWait, string logContext)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = args,
                    Verb = _ToAdminVerb(runAsAdmin)
                };
                if (hidden) startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                var process = Process.Start(startInfo);
                // Without waiting, the exit code of the child is never seen.
                if (!shouldWait) return ExitCode.Success;

                var processResult = _WaitForProcessToFinishSafe(process, logContext);
                return processResult;
            }
            catch (Win32Exception e) when (e.ToString().Contains("The operation was canceled by the user"))
            {
                // A declined elevation prompt is logged at Information level, not Error.
                _LogException(new LogContext(e, "Process UAC denied:\n{logContext}", logContext), DesktopLogLevel.Information);
                return ExitCode.UACDenied;
            }
            catch (Exception e)
            {
                _LogException(new LogContext(e, "Process start Failed:\n{logContext}", logContext));
                return ExitCode.FailedInternal;
            }
        }

        private static string _ToAdminVerb(bool runAsAdmin)
        {
            // An empty verb starts the process normally.
            if (!runAsAdmin) return string.Empty;
            return "runas";
        }

        /// <summary>
        /// Public wrappers so other code can use the same log-and-continue handling.
        /// </summary>
        public static bool PerformSafe(Action action, string logContext) =>
            _PerformSafe(action, new LogContext(logContext));

        public static bool PerformSafe(Action action, LogContext logContext) =>
            _PerformSafe(action, logContext);

        public static T PerformSafeNoLog<T>(Func<T> fnPerform) where T : class =>
            _PerformSafeNoLog(fnPerform);

        /// <summary>
        /// Runs the action and swallows any exception without logging; the true or false result is
        /// discarded.
        /// </summary>
        private static void _PerformSafeNoLog(Action fnPerform) =>
            _PerformSafeNoLogWithDefault(
                () =>
                {
                    fnPerform();
                    return true;
                },
                false
            );

        private static T _PerformSafeNoLog<T>(Func<T> fnPerform) where T : class =>
            _PerformSafeNoLogWithDefault(fnPerform, null);

        /// <summary>
        /// Root of the no-log helpers: returns the value, or defaultValue when an exception is
        /// thrown.
        /// </summary>
        private static T _PerformSafeNoLogWithDefault<T>(Func<T> fnPerform, T defaultValue)
        {
            try
            {
                return fnPerform();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Reference-type form that returns null on failure, which is why it needs the class
        /// constraint.
        /// </summary>
        private static T _PerformSafe<T>(
            Func<T> fnPerform, string logContext, DesktopLogLevel logLevel = DesktopLogLevel.Error
        ) where T : class =>
            _PerformSafe(fnPerform, new LogContext(logContext), logLevel);

        private static T
            _PerformSafe<T>(Func<T> fnPerform, LogContext logContext, DesktopLogLevel logLevel = DesktopLogLevel.Error)
            where T : class =>
            _PerformSafeWithDefault(fnPerform, null, logContext, logLevel);
        
        /// <summary>
        /// Action forms return true when the action finished and false when it threw.
        /// </summary>
        private static bool _PerformSafe(
            Action fnPerform,
            string logContext,
            DesktopLogLevel logLevel = DesktopLogLevel.Error
        ) =>
            _PerformSafe(fnPerform, new LogContext(logContext), logLevel);

        private static bool _PerformSafe(Action fnPerform, LogContext logContext, DesktopLogLevel logLevel = DesktopLogLevel.Error) =>
            _PerformSafeWithDefault(
                () =>
                {
                    fnPerform();
                    return true;
                },
                false,
                logContext,
                logLevel
            );

        private static T _PerformSafeWithDefault<T>(
            Func<T> fnPerform,
            T defaultValue,
            string logContext,
            DesktopLogLevel logLevel = DesktopLogLevel.Error
        ) =>
            _PerformSafeWithDefault(fnPerform, defaultValue, new LogContext(logContext), logLevel);

        /// <summary>
        /// Root of the logging helpers: every _PerformSafe variant ends up here. The exception is
        /// attached to a copy of the log context and logged at the given level (Error by default),
        /// and then defaultValue is returned.
        /// </summary>
        private static T _PerformSafeWithDefault<T>(
            Func<T> fnPerform,
            T defaultValue,
            LogContext logContext,
            DesktopLogLevel logLevel = DesktopLogLevel.Error
        )
        {
            try
            {
                return fnPerform();
            }
            catch (Exception e)
            {
                _LogException(new LogContext(e, logContext.MessageTemplate, logContext.MessageParameters), logLevel);
                return defaultValue;
            }
        }

        /// <summary>
        /// Checks hasSucceeded before each round and once more at the end, doing the work up to
        /// totalWaitLimitMs / loopWaitMs times (at least once). There is no pause before the first
        /// round. Example: 250 and 1000 give 4 rounds with 3 pauses of 250 ms. loopWaitMs must not
        /// be zero, or the division throws.
        /// </summary>
        public static bool PerformWorkOnLoop(int loopWaitMs, int totalWaitLimitMs, Func<bool> hasSucceeded, Action performLoopWork)
        {
            var loopCount = Math.Max(totalWaitLimitMs / loopWaitMs, 1);
            for (int n = 0; n < loopCount; n++)
            {
                if (hasSucceeded())
                    return true;
                if (n > 0)
                    Thread.Sleep(loopWaitMs);
                performLoopWork();
            }

            return hasSucceeded();
        }

        /// <summary>
        /// Clears MSI install registrations and every uninstall entry for the product, then runs
        /// the legacy tidy. The result is Outstanding if any key is left.
        /// </summary>
        private static RegistryActionResult _ProcessFailedInstall(ValvirelProduct product)
        {
            var msiKeyRemovalResult = _RemoveBrokenInstallRegistryKeysFor(product);
            var result = _TidyLegacyRegistryKeysFor(product);
            return _CombineRegResults(msiKeyRemovalResult, result);
        }

        /// <summary>
        /// Removes bootstrapper uninstall entries, and MSI uninstall entries whose parsed version
        /// is below _tidyUninstallKeysBeforeMajorVersion. Entries without a parsable version are
        /// kept.
        /// </summary>
        private static RegistryActionResult _TidyLegacyRegistryKeysFor(ValvirelProduct product)
        {
            var result = _RemoveUnInstallRegistryKeysForBootstrapperExe(product);
            var resultMsi = _RemoveUnInstallRegistryKeysForMsi(
                product,
                v => v != null && v < _tidyUninstallKeysBeforeMajorVersion
            );
            
            return _CombineRegResults(result, resultMsi);
        }

        private static RegistryActionResult _RemoveBrokenInstallRegistryKeysFor(ValvirelProduct product)
        {
            // The install registration and the uninstall entries are both cleared, and their
            // results are combined.
            var msiKeyRemovalResult = _RemoveInstallRegistryKeysForMsi(product);

            // Can't be certain of "broken" uninstall state so must remove all version registry keys.
            var result = _RemoveUnInstallRegistryKeysForMsi(product, (Version _) => true);
            
            return _CombineRegResults(msiKeyRemovalResult, result);
        }
        
        /// <summary>
        /// Bootstrapper executable name that each product's uninstall string is matched against;
        /// null for None.
        /// </summary>
        private static string _GetInstallerNameBootsrapperExe(ValvirelProduct product)
        {
            switch (product)
            {
                case ValvirelProduct.CurrentUserChain: return "valviRel.Installer.Local.Bootstrapper.exe";
                case ValvirelProduct.CurrentUserUpdater: return "valviRel.Updater.Local.Bootstrapper.exe";
                case ValvirelProduct.MachineUpdater: return "valviRel.Updater.Machine.Bootstrapper.exe";
            }

            return null;
        }
        
        /// <summary>
        /// MSI package name matched against each registration's SourceList PackageName; null for
        /// None.
        /// </summary>
        private static string _GetInstallerNameMsi(ValvirelProduct product)
        {
            switch (product)
            {
                case ValvirelProduct.CurrentUserChain: return "valviRel.Installer.Local.msi";
                case ValvirelProduct.CurrentUserUpdater: return "valviRel.Updater.Local.Installer.msi";
                case ValvirelProduct.MachineUpdater: return "valviRel.Updater.Machine.Installer.msi";
            }

            return null;
        }
        
        /// <summary>
        /// Display names looked for under the Uninstall keys. Both updater kinds share the updater
        /// display name; None gives null.
        /// </summary>
        private static string[] _GetUnInstallerDisplayNames(ValvirelProduct product)
        {
            switch (product)
            {
                case ValvirelProduct.CurrentUserChain: return new[] { "valviRel Chain", "valviRel Desktop" };
                case ValvirelProduct.CurrentUserUpdater:
                case ValvirelProduct.MachineUpdater: return new[] { _updaterStartUpKey };
            }

            return null;
        }

        /// <summary>
        /// Current-user products are checked in HKCU's native view, and the machine updater in both
        /// HKLM views. None does nothing, and a failure counts as NonePerformed.
        /// </summary>
        private static RegistryActionResult _RemoveUnInstallRegistryKeysForBootstrapperExe(ValvirelProduct product)
        {
            var exeProductFileName = _GetInstallerNameBootsrapperExe(product);

            var suffix = @"Microsoft\Windows\CurrentVersion\Uninstall";
            var prefix = @"SOFTWARE\";
            var normalKey = prefix + suffix;
            var wow32Key = @"SOFTWARE\WOW6432Node\" + suffix;

            return _PerformSafeWithDefault(
                () => {
                    switch (product)
                    {
                        case ValvirelProduct.None:
                            return RegistryActionResult.NonePerformed;
                        case ValvirelProduct.CurrentUserChain:
                        case ValvirelProduct.CurrentUserUpdater:
                            return _RemoveExeUninstallKey(Registry.CurrentUser, normalKey, exeProductFileName);
                        case ValvirelProduct.MachineUpdater:
                            var machineKeyResult = _RemoveExeUninstallKey(Registry.LocalMachine, normalKey, exeProductFileName);
                            var machineWow32Result = _RemoveExeUninstallKey(Registry.LocalMachine, wow32Key, exeProductFileName);
                            return _CombineRegResults(machineKeyResult, machineWow32Result);
                        default:
                            throw new ArgumentOutOfRangeException(nameof(product), product, null);
                    }
                },
                RegistryActionResult.NonePerformed,
                "Attempt to Remove EXE Uninstall Keys from Registry"
            );
        }
        
        /// <summary>
        /// Uses the same hive split as the uninstall-key removal, but under the Installer Products
        /// keys, where each product code has a SourceList subkey.
        /// </summary>
        private static RegistryActionResult _RemoveInstallRegistryKeysForMsi(ValvirelProduct product)
        {
            var msiProductFileName = _GetInstallerNameMsi(product);

            var localKey = $@"Software\Microsoft\Installer\Products";
            var machineKey = $@"SOFTWARE\Classes\Installer\Products";
            var machineWow32Key = $@"SOFTWARE\WOW6432Node\Classes\Installer\Products";

            return _PerformSafeWithDefault(
                () => {
                    switch (product)
                    {
                        case ValvirelProduct.None:
                            return RegistryActionResult.NonePerformed;
                        case ValvirelProduct.CurrentUserChain:
                        case ValvirelProduct.CurrentUserUpdater:
                            return _RemoveMsiInstallKey(Registry.CurrentUser, localKey, msiProductFileName);
                        case ValvirelProduct.MachineUpdater:
                            var machineKeyResult = _RemoveMsiInstallKey(Registry.LocalMachine, machineKey, msiProductFileName);
                            var machineWow32Result = _RemoveMsiInstallKey(Registry.LocalMachine, machineWow32Key, msiProductFileName);
                            return _CombineRegResults(machineKeyResult, machineWow32Result);
                        default:
                            throw new ArgumentOutOfRangeException(nameof(product), product, null);
                    }
                },
                RegistryActionResult.NonePerformed,
                "Attempt to Remove MSI Install Keys from Registry"
            );
        }

        /// <summary>
        /// Searches only the HKLM Uninstall keys, in both views, for every product and every
        /// display name, combining the results. A null display-name list (product None) throws
        /// inside the guard and gives NonePerformed.
        /// </summary>
        private static RegistryActionResult _RemoveUnInstallRegistryKeysForMsi(ValvirelProduct product, Func<Version, bool> fnShouldRemoveVersion)
        {
            var msiDisplayNames = _GetUnInstallerDisplayNames(product);

            var suffix = @"Microsoft\Windows\CurrentVersion\Uninstall";
            var prefix = @"SOFTWARE\";
            var normalKey = prefix + suffix;
            var wow32Key = @"SOFTWARE\WOW6432Node\" + suffix;

            return _PerformSafeWithDefault(
                () => {
                    var result = RegistryActionResult.NonePerformed;

                    foreach (var msiDisplayName in msiDisplayNames)
                    {
                        var machineKeyResult = _RemoveMsiUnInstallKey(Registry.LocalMachine, normalKey, msiDisplayName, fnShouldRemoveVersion);
                        var machineWow32Result = _RemoveMsiUnInstallKey(Registry.LocalMachine, wow32Key, msiDisplayName, fnShouldRemoveVersion);
                        result = _CombineRegResults(result, machineKeyResult, machineWow32Result);
                    }

                    return result;
                },
                RegistryActionResult.NonePerformed,
                new LogContext("Attempt to Remove MSI UnInstall Keys for {product} from Registry", product),
                DesktopLogLevel.Information
            );
        }

        /// <summary>
        /// Deletes each product-code subkey whose UninstallString contains
        /// "&lt;code&gt;\&lt;bootstrapper name&gt;", ignoring case. The same query then runs again
        /// on the read handle, so any key that could not be deleted (for example HKLM without
        /// admin) makes the result Outstanding.
        /// </summary>
        private static RegistryActionResult _RemoveExeUninstallKey(RegistryKey baseKey, string keyPath, string productFileName)
        {
            var readUninstall = _PerformSafe(() => baseKey.OpenSubKey(keyPath, false), new LogContext("RemoveExeUninstallKey Open: {keyPath}", keyPath));
            if (readUninstall == null) return RegistryActionResult.NonePerformed;

            // A query rather than a stored list, so it can run again after the deletes to count
            // what is left.
            Func<string[]> fnGetProducts = () => readUninstall
                .GetSubKeyNames()
                .Where(
                    productCode =>
                    {
                        var subkeyLocation = _PerformSafe(
                            () => readUninstall.OpenSubKey(productCode),
                            new LogContext("RemoveExeUninstallKey Open ProductCode SubKey: {productCode}", productCode)
                        )?.GetValue("UninstallString") as string;
                        var fileName = productCode + "\\" + productFileName;
                        return subkeyLocation != null && subkeyLocation.ToLower().Contains(fileName.ToLower());
                    })
                .ToArray();

            // Each delete opens the parent writable on its own and fails silently; the second
            // query finds what is left.
            fnGetProducts()
                .ForEach(x => _PerformSafeNoLog(() => baseKey.OpenSubKey(keyPath, true)?.DeleteSubKeyTree(x)));

            return _FromOutstandingWork(fnGetProducts());
        }
        
        /// <summary>
        /// Matches registrations whose SourceList PackageName equals the MSI name, ignoring case,
        /// then deletes them and checks again the same way as the other removal helpers.
        /// </summary>
        private static RegistryActionResult _RemoveMsiInstallKey(RegistryKey baseKey, string keyPath, string msiProductFileName)
        {
            var readInstallerProducts = _PerformSafe(() => baseKey.OpenSubKey(keyPath, false), new LogContext("RemoveMsiInstallKey Open: {keyPath}", keyPath));
            if (readInstallerProducts == null) return RegistryActionResult.NonePerformed;

            Func<string[]> fnGetProducts = () => readInstallerProducts
                .GetSubKeyNames()
                .Where(
                    productCode =>
                    {
                        var packageName = _PerformSafe(
                            () => readInstallerProducts.OpenSubKey(productCode)?.OpenSubKey("SourceList"),
                            new LogContext("RemoveMsiInstallKey Open code SourceList: {productCode}", productCode)
                        )?.GetValue("PackageName") as string;
                        return packageName?.ToLower() == msiProductFileName.ToLower();
                    })
                .ToArray();

            fnGetProducts()
                .ForEach(x => _PerformSafeNoLog(() => baseKey.OpenSubKey(keyPath, true)?.DeleteSubKeyTree(x)));

            return _FromOutstandingWork(fnGetProducts());
        }
        
        /// <summary>
        /// A subkey is removed when its DisplayName matches, ignoring case, and the version
        /// predicate accepts its DisplayVersion. A null predicate accepts every version.
        /// </summary>
        private static RegistryActionResult _RemoveMsiUnInstallKey(RegistryKey baseKey, string keyPath, string productDisplayName, Func<Version, bool> fnShouldRemoveVersion)
        {
            var readUninstallProducts = _PerformSafe(() => baseKey.OpenSubKey(keyPath, false), new LogContext("RemoveMsiUnInstallKey Open: {keyPath}", keyPath));
            if (readUninstallProducts == null) return RegistryActionResult.NonePerformed;

            bool shouldRemoveKey(string code)
            {
                var readCodeProducts = _PerformSafe(
                    () => readUninstallProducts.OpenSubKey(code),
                    new LogContext("RemoveMsiUnInstallKey Open: {code}", code)
                );
                var displayName = readCodeProducts?.GetValue("DisplayName") as string;
                // A missing or unparsable DisplayVersion reaches the predicate as null.
                var version = readCodeProducts?.GetValue("DisplayVersion") is string displayVersion &&
                             Version.TryParse(displayVersion, out var v)
                                 ? v : null;
                return displayName?.ToLower() == productDisplayName.ToLower()
                       && (fnShouldRemoveVersion == null || fnShouldRemoveVersion(version));
            }

            Func<string[]> fnGetProducts = () => readUninstallProducts
                .GetSubKeyNames()
                .Where(shouldRemoveKey)
                .ToArray();

            fnGetProducts()
                .ForEach(
                    x => _PerformSafeNoLog(() => baseKey.OpenSubKey(keyPath, true)?.DeleteSubKeyTree(x))
                );

            return _FromOutstandingWork(fnGetProducts());
        }
        
        /// <summary>
        /// Any name still found after the deletes means the work is Outstanding; an empty list
        /// means Complete.
        /// </summary>
        private static RegistryActionResult _FromOutstandingWork(string[] remaining)
        {
            return remaining.Any()
                ? RegistryActionResult.Outstanding
                : RegistryActionResult.Complete;
        }
        
        /// <summary>
        /// Outstanding takes precedence over Complete, which takes precedence over NonePerformed.
        /// Example: (Complete, NonePerformed, Outstanding) gives Outstanding, and (NonePerformed,
        /// Complete) gives Complete.
        /// </summary>
        private static RegistryActionResult _CombineRegResults(params RegistryActionResult[] results)
        {
            if (results.Contains(RegistryActionResult.Outstanding)) return RegistryActionResult.Outstanding;
            if (results.Contains(RegistryActionResult.Complete)) return RegistryActionResult.Complete;
            return RegistryActionResult.NonePerformed;
        }

        /// <summary>
        /// Result of a registry cleanup: nothing found, everything found was removed, or something
        /// found is still present and may need elevation.
        /// </summary>
        private enum RegistryActionResult
        {
            NonePerformed,
            Complete,
            Outstanding
        }

        /// <summary>
        /// Returns the UninstallString values from both HKLM Uninstall views for each of the
        /// product's display names. Lookups that fail are logged at Information level and skipped,
        /// and duplicates are removed.
        /// </summary>
        private static string[] _GetUninstallRegistryKeysForMsi(ValvirelProduct product)
        {
            var msiDisplayNames = _GetUnInstallerDisplayNames(product);

            var suffix = @"Microsoft\Windows\CurrentVersion\Uninstall";
            var prefix = @"SOFTWARE\";
            var normalKey = prefix + suffix;
            var wow32Key = @"SOFTWARE\WOW6432Node\" + suffix;

            return new[] { normalKey, wow32Key }
                .SelectMany(key => msiDisplayNames.Select(msiDisplayName => _PerformSafeWithDefault(
                        () => _GetUninstallString(Registry.LocalMachine, key, msiDisplayName),
                        default(string[]),
                        new LogContext("Attempt to Get MSI UnInstall Keys for {product} from Registry with display name {name}", product, msiDisplayName),
                        DesktopLogLevel.Information
                    ))
                )
                .Where(uninstallStrings => uninstallStrings != null)
                .SelectMany(x => x)
                .Distinct()
                .ToArray();
        }

        // For MSI Registered Uninstall RegistryKeys only
        // This value is called "UninstallString" from the Registry Key folder
        // This value can contain the string required to start the "msiexec" uninstall process
        // The actual value can include "/I" or "/X" and the {ProductGuid} 
        private static string[] _GetUninstallString(RegistryKey baseKey, string keyPath, string productDisplayName)
        {
            // Returns an empty array when the Uninstall key cannot be opened; entries with a
            // different DisplayName or no UninstallString are left out.
            var readUninstallProducts = _PerformSafe(() => baseKey.OpenSubKey(keyPath, false), new LogContext("GetUninstallString Open: {keyPath}", keyPath));
            if (readUninstallProducts == null) return new string[0];

            Func<string[]> fnGetProductDisplayNames = () => readUninstallProducts
                .GetSubKeyNames()
                .Select(code => {
                    var readCodeProducts = _PerformSafe(
                        () => readUninstallProducts.OpenSubKey(code),
                        new LogContext("GetUninstallString Open: {code}", code)
                    );
                    var displayName = readCodeProducts?.GetValue("DisplayName") as string;
                    return displayName?.ToLower() != productDisplayName.ToLower()
                        ? null
                        : readCodeProducts?.GetValue("UninstallString") as string;
                })
                .Where(x => x != null)
                .ToArray();

            return fnGetProductDisplayNames();
        }

        /// <summary>
        /// Which product _FindProductPath located; None goes with an empty path.
        /// </summary>
        private enum FoundProduct
        {
            None = 0,
            Chain = 1,
            Updater = 2
        }

        /// <summary>
        /// Adapter that gives the shared MSI extractor real file system and WiX package calls.
        /// Moves, deletes and reads are guarded and logged at Information level. The private
        /// constructor means Instance is the only object.
        /// </summary>
        private class LauncherMsiExtractor : IMsiExtractorSystemCalls {
            private LauncherMsiExtractor() {}

            public bool DirectoryExists(string directoryPath) => Directory.Exists(directoryPath);
            /// <summary>
            /// An empty string instead of null when the path has no parent directory.
            /// </summary>
            public string DirectoryFromFilePath(string filePath) => new FileInfo(filePath).Directory?.FullName ?? string.Empty;
            public string PathCombine(params string[] paths) => Path.Combine(paths);
            public bool DirectoryMoveSafe(string existingPath, string updatedPath) =>
                _PerformSafe(
                    () => Directory.Move(existingPath, updatedPath),
                    new LogContext("Directory Move Safe: {existingPath} - {updatedPath}", existingPath, updatedPath),
                    DesktopLogLevel.Information
                );

            public bool FileMoveSafe(string source, string target) =>
                _PerformSafe(
                    () => File.Move(source, target),
                    new LogContext("File Move Safe: {source} - {target}", source, target),
                    DesktopLogLevel.Information
                );

            public string[] DirectoryGetDirectoriesDeep(string path) => _PerformSafe(() => _DirectoryGetDirectoriesDeep(path), "Diretory Get Directories Deep");

            public string[] DirectoryGetFilesDeep(string directory) => _PerformSafe(() => _DirectoryGetFilesDeep(directory), "Directory Get Files Deep");

            /// <summary>
            /// Tries the recursive delete up to four times, 250 ms apart, and returns true once the
            /// directory is gone.
            /// </summary>
            public bool DirectoryDeleteSafe(string directory) =>
                PerformWorkOnLoop(250, 1000,
                    () => !Directory.Exists(directory),
                    () => _PerformSafe(() => Directory.Delete(directory, true), new LogContext("Delete Directory {directory}", directory), DesktopLogLevel.Information)
                );

            public DateTime DateTimeNow => DateTime.Now;

            /// <summary>
            /// Lists the SourcePath of every entry in the package's file table; null when the
            /// package cannot be read.
            /// </summary>
            public string[] GetFilePathsFromMsi(string msiPath) =>
                _PerformSafe(
                    () => {
                        using (var installPackage = new InstallPackage(msiPath, DatabaseOpenMode.ReadOnly))
                        {
                            return installPackage.Files.Values
                                .Select(x => x.SourcePath)
                                .ToArray();
                        }
                    }, 
                    new LogContext("Get msi files: {msiPath}", msiPath), 
                    DesktopLogLevel.Information
                );

            /// <summary>
            /// WorkingDirectory must be set before ExtractFiles, because it sets where the files
            /// are written.
            /// </summary>
            public bool ExtractFromMsi(string sourceMsiPath, string targetDirectory) =>
                _PerformSafe(
                    () => {
                        using (var installPackage = new InstallPackage(sourceMsiPath, DatabaseOpenMode.ReadOnly))
                        {
                            installPackage.WorkingDirectory = targetDirectory;
                            installPackage.ExtractFiles();
                        }
                    }, 
                    new LogContext("Extract msi: {sourceMsiPath} - {targetDirectory}", sourceMsiPath, targetDirectory), 
                    DesktopLogLevel.Information
                );

            private string[] _DirectoryGetFilesDeep(string directory) => Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
            private static string[] _DirectoryGetDirectoriesDeep(string path) => System.IO.Directory.GetDirectories(path, "*", System.IO.SearchOption.AllDirectories);

            public static LauncherMsiExtractor Instance { get; } = new LauncherMsiExtractor();
        }

        #region Launcher Constants

        /// <summary>
        /// File name prefix shared by _GenerateLogFilePath and the cleanup pattern in
        /// _ClearOldLogFiles; both must change together.
        /// </summary>
        private const string _logPrefix = "valviRel.Launcher.Log_";
        private const string _logSuffix = ".txt";
        /// <summary>
        /// Start of each temporary launcher folder name under local application data; checked by
        /// prefix in the relaunch and self-delete code.
        /// </summary>
        private const string _launcherTempDirectoryPrefix = "valviRelLauncherTemp_";
        /// <summary>
        /// Written by the relauncher into the new folder and read by TryUpdateLogFilePathFromFile
        /// in the copy.
        /// </summary>
        private const string _overrideLoggingDirectoryFileName = "LoggingPath.txt";
        
        private static readonly IApiConstants _apiConstants = new ApiConstants();
        
        /// <summary>
        /// Path of the running launcher assembly, used for copying, shortcuts and the temporary
        /// location check.
        /// </summary>
        private static readonly string _executingFilePath = Assembly.GetExecutingAssembly().Location;
        private static readonly string _currentDirectoryPath = new FileInfo(_executingFilePath).DirectoryName;
        /// <summary>
        /// Static fields are set up in the order they appear in the source, so this one must stay
        /// after _currentDirectoryPath. It can be replaced later by TryUpdateLogFilePathFromFile.
        /// </summary>
        private static string _logFilePath = _GenerateLogFilePath(_currentDirectoryPath);

        /// <summary>
        /// Threshold for the legacy tidy: only uninstall entries with a parsed version strictly
        /// below it are removed.
        /// </summary>
        private static readonly Version _tidyUninstallKeysBeforeMajorVersion = new Version(0, 0, 0, 0);

        #endregion
    }
}
