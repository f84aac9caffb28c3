/*
 * Runs a product's MSI installer quietly, decides whether it worked, and reports detailed
 * diagnostics when it did not. InstallQuiet is the entry point: it checks the existing install
 * folder for locked files, then calls _PerformInstall. _PerformInstall starts msiexec through the
 * launcher executable, falling back to a direct command line, waits for it to exit, and judges
 * success by whether the installed version went up. When an attempt fails, a registry tidy runs
 * and the install may be retried once, and a manual MSI extraction can be tried as a last resort.
 * No state is kept between calls; everything goes through the ISystemCalls passed in, and findings
 * are logged as warnings on the Install alert route.
 */
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using Serilog;
using Serilog.Events;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace valviRel.ServiceLayer
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.Install)]
    public static class InstallHelper
    {
        /// <summary>
        /// Builds the cmd.exe argument that runs msiexec on filePath and the path of the verbose
        /// log msiexec should write. The log sits beside the installer as
        /// InstallLog_&lt;name&gt;.txt. For example, a file name X under C:\dl gives
        /// C:\dl\InstallLog_X.txt. If the wrapped block yields null, the name falls back to a bare
        /// "&lt;guid&gt;.txt" with no directory.
        /// </summary>
        public static (string commandLineArg, string logFileName) GetMsiCommandLineInstallArg(
            ISystemCalls systemCalls,
            string filePath)
        {
            var logFileName =
                PerformSafe.Perform(
                    () =>
                    {
                        var installLogPrefix = "InstallLog_";
                        var msiFileName = systemCalls.FileGetNameFromPathSafe(filePath, "MSI Installer Log");

                        // When no file name can be read, the current tick count keeps the log name
                        // distinct per call.
                        msiFileName ??= systemCalls.DateTimeNow.Ticks.ToString();

                        var installLogSuffix = installLogPrefix + msiFileName + ".txt";
                        // The separator is a hard-coded backslash, so this builds a Windows-style
                        // path.
                        return systemCalls.DirectoryFromFilePath(filePath) + "\\" + installLogSuffix;
                    },
                    "Reading WiX MSI Local log file",
                    LogEventLevel.Error) ?? $"{Guid.NewGuid()}.txt";

            // "start /wait" makes cmd block until msiexec ends, /quiet /qn suppress all UI, and
            // /L*V writes a verbose log. Both paths are quoted so spaces survive.
            var msiCommandArg =
                $"/c start /wait msiexec /i \"{filePath}\" /quiet /qn /L*V \"{logFileName}\"";

            return (msiCommandArg, logFileName);
        }

        /// <summary>
        /// Returns Success if msiexec raised the installed version, or if the manual extract
        /// succeeded after msiexec failed. Otherwise it returns the failure type of the last
        /// attempt. existingInstallDirectory may be null or empty, which skips the permission and
        /// lock checks. msiExtractArgs null disables the extract fallback.
        /// </summary>
        public static async Task<StartProcessType> InstallQuiet(
            ISystemCalls systemCalls,
            ValvirelProduct product,
            string? existingInstallDirectory,
            string installerFilePath,
            Func<VersionPath?> fnGetInstalledVersionPath,
            MsiExtractArgs? msiExtractArgs,
            bool requiresAdminToRunInstall,
            CancellationToken token)
        {
            if (existingInstallDirectory.IsNullOrEmpty() == false)
            {
                if (product != ValvirelProduct.MachineUpdater)
                {
                    // Every product except MachineUpdater has permissions reset on the existing
                    // folder before the lock check.
                    systemCalls.SetAccessControlAllDirectoriesAndFilesForUserSafe(existingInstallDirectory);
                }

                // Locked files abort the install before msiexec runs, except for CurrentUserChain,
                // which only gets the locks logged and carries on.
                if (_LogIfAnyLockedFiles(systemCalls, existingInstallDirectory) && product != ValvirelProduct.CurrentUserChain)
                {
                    return StartProcessType.NotStarted;
                }
            }

            // Wraps one attempt so it can run twice. The tuple carries success, the raw result,
            // and whether a registry tidy ran and exited with code 0.
            var fnPerformInstall = FuncCreator.Build<Task<(bool successInstall, StartProcessType type, bool triedTidying)>>(async () =>
            {
                var installType =
                    await _PerformInstall(systemCalls, installerFilePath, fnGetInstalledVersionPath, product, requiresAdminToRunInstall, token);

                switch (installType)
                {
                    case StartProcessType.Success:
                        // On success the launcher is started with the legacy registry tidy
                        // argument; its result is ignored and does not change the returned
                        // Success.
                        StartValvirelLauncherProcessSafe(systemCalls, LauncherConstants.LegacyInstallRegistryTidyArg(product));

                        return (true, installType, false);
                    case StartProcessType.FailedUAC:
                        return (false, installType, false);
                    case StartProcessType.FailedUnknown:
                    case StartProcessType.NotStarted:
                        // FailedUnknown and NotStarted both trigger the failed-install registry tidy;
                        // the returned flag is true only if the tidy process ran and exited with
                        // code 0.
                        var triedTidying = await _InstallFailedTidyRegistry(systemCalls, product, token);

                        return (false, installType, triedTidying);
                    default:
                        // Any StartProcessType not listed above, for example a launcher start
                        // result such as FailedFindPath, throws here rather than being mapped.
                        throw new ArgumentOutOfRangeException();
                }
            });

            // First attempt. A success returns at once, without a retry or an extract.
            var initialInstall = await fnPerformInstall();

            if (initialInstall.successInstall)
            {
                return initialInstall.type;
            }

            // The install is retried only if the tidy after the first failure reported exit code
            // 0. The retry's own triedTidying flag is ignored, so there are at most two attempts.
            var finalInstallResult =
                initialInstall.triedTidying
                    ? (await fnPerformInstall()).type
                    : initialInstall.type;

            // A UAC refusal means the user declined elevation, so no extract is tried. Without
            // extract arguments, the failure is returned as is.
            if (finalInstallResult == StartProcessType.FailedUAC || msiExtractArgs == null)
            {
                return finalInstallResult;
            }

            var triedManualExtract = await _PerformManualMsiExtract(systemCalls, installerFilePath, msiExtractArgs, requiresAdminToRunInstall, token);

            Log.Information("Manual extract files from MSI - {result}. Original MSI Install failed for {product} with {path}", triedManualExtract ? "SUCCESS" : "FAILED", product, installerFilePath);

            // A successful manual extract is reported as Success, even though msiexec itself
            // failed.
            return triedManualExtract ? StartProcessType.Success : finalInstallResult;
        }

        /// <summary>
        /// Runs the launcher with the product's failed-install argument and waits for it. Returns
        /// false when the process did not start, and otherwise true only if its exit code is 0. A
        /// null or non-zero code gives false.
        /// </summary>
        private static async Task<bool> _InstallFailedTidyRegistry(
            ISystemCalls systemCalls,
            ValvirelProduct product,
            CancellationToken token)
        {
            var tidyUninstallArg = LauncherConstants.FailedInstallArg(product);

            var tidyProcessResult = StartValvirelLauncherProcessSafe(systemCalls, tidyUninstallArg);

            if (tidyProcessResult.Process == null)
            {
                return false;
            }

            // ProcessHasExitedSafe is polled through TryPerformOnLoop at one-second intervals,
            // with the token passed along.
            await TaskHelpers.TryPerformOnLoop(
                systemCalls,
                () => systemCalls.ProcessHasExitedSafe(tidyProcessResult.Process.Id),
                TimeSpan.FromSeconds(1),
                token);

            return tidyProcessResult.Process.GetExitCodeSafe() == 0;
        }

        /// <summary>
        /// Performs one msiexec run and classifies it. The previous version and a snapshot of its
        /// folder are taken first. The installer runs and is awaited, then early-exit codes are
        /// mapped. After a short wait for the log, success is decided by comparing versions. On
        /// failure, a diff of the folder plus central and local WiX logs are sent in one warning,
        /// and NotStarted is returned, which makes InstallQuiet tidy the registry.
        /// </summary>
        private static async Task<StartProcessType> _PerformInstall(
            ISystemCalls systemCalls,
            string installerFilePath,
            Func<VersionPath?> getInstalledVersionPath,
            ValvirelProduct product,
            bool requiresAdmin,
            CancellationToken token)
        {
            if (systemCalls.FileExists(installerFilePath) == false)
            {
                // A missing installer is reported as FailedUnknown, which InstallQuiet also treats
                // as a tidy-and-maybe-retry case.
                LogWith.SentryRouteTagError(DesktopSentryAlertRoute.Install, "Trying to install {Product} but file {FilePath} does not exist", product, installerFilePath);
                return StartProcessType.FailedUnknown;
            }

            // Read before msiexec runs, so the later comparison sees the old version.
            var previousVersionPath = getInstalledVersionPath();
            var previousInstallTargetDir = _GetTargetDirectoryFromVersionPath(systemCalls, previousVersionPath);
            // The snapshot is used only if the install fails, to list files whose versions
            // changed, vanished or appeared.
            var existingInstallFiles = _GetAllInstallFilesFromDirectory(systemCalls, previousInstallTargetDir);

            // Used both for the reported duration and as the cutoff for which central WiX logs are
            // collected.
            var installStartTime = DateTime.Now;

            var (commandLineArg, logFileName) = GetMsiCommandLineInstallArg(systemCalls, installerFilePath);

            var processResult = _StartLauncherInstallerWithArgs(systemCalls, commandLineArg, requiresAdmin);

            // No process means the launcher and direct start both gave up, and their start type is
            // passed straight back.
            if (processResult.Process == null)
            {
                return processResult.StartType;
            }

            await TaskHelpers.TryPerformOnLoop(
                systemCalls,
                () => systemCalls.ProcessHasExitedSafe(processResult.Process.Id),
                TimeSpan.FromSeconds(1),
                token);

            var exitCode = processResult.Process.GetExitCodeSafe();

            // Only these three codes end the attempt early. Any other code, including 0 and null,
            // goes on to the version check, so the exit code alone never counts as success.
            switch (exitCode)
            {
                // the user cancelled the installer, so there's no error
                case LauncherExitCodes.ClosedWindowNoAction:
                case LauncherExitCodes.FailedUAC:
                    return StartProcessType.FailedUAC;
                case LauncherExitCodes.FailedInternal:
                    return StartProcessType.NotStarted;
            }

            // Gives msiexec up to ten seconds to produce its log. The attempt count passed is 10,
            // equal to the seconds.
            var maxTimeToWaitForLogFile = TimeSpan.FromSeconds(10);

            // give the msi some time to write the log
            await TaskHelpers.TryPerformOnLoopFor(
                systemCalls,
                () => systemCalls.FileExists(logFileName),
                maxTimeToWaitForLogFile,
                (int)maxTimeToWaitForLogFile.TotalSeconds,
                token);

            // The duration covers the install, the exit polling and the log wait together.
            var installTime = DateTime.Now - installStartTime;
            var installTimeSeconds = (int)installTime.TotalSeconds;

            var installedVersionPath = getInstalledVersionPath();

            // Success means a version now exists and is higher than before, or no previous version
            // existed. For example, 1.2.0 to 1.3.0 succeeds, 1.2.0 to 1.2.0 fails, none to 1.0.0
            // succeeds, and any result of null fails.
            var installedNewerVersion = installedVersionPath != null && (previousVersionPath == null || installedVersionPath.Version > previousVersionPath.Version);

            if (installedNewerVersion)
            {
                // Even on success, the installed files and config are checked against what the
                // installer expected, and any mismatch is logged.
                _LogFileVersionsOnInstallerSuccess(systemCalls, installerFilePath, product, exitCode, installedVersionPath);
                
                return StartProcessType.Success;
            }

            // Compares the pre-install snapshot with the folder of whatever version is now
            // reported, which may be a different folder.
            _LogIfAnyVersionedFilesChangedPostInstallFail(systemCalls, product, exitCode, installedVersionPath, existingInstallFiles);
            
            var downloadedMsiVersion = systemCalls.GetFileVersionSafe(installerFilePath, $"Install: {product}");

            var bootTime = systemCalls.GetMachineBootTimeSafe();
            // Boot time is formatted day-first; it stays null if it could not be read.
            var bootTimeText = bootTime?.ToString("dd/MM/yyyy HH:mm");

            // Central WiX logs are filtered by start time and by the product's log name.
            var centralWixLogs = systemCalls.GetWixInstallerLogsAfterSafe(installStartTime, _GetWixLogFileProductName(product));

            // A missing local log, or a failure while reading it, becomes an empty string, so the
            // warning is still sent.
            var logText =
                PerformSafe.Perform(
                        () => systemCalls.FileExists(logFileName)
                            ? systemCalls.FileReadAllText(logFileName)
                            : string.Empty,
                        "Reading WiX MSI Local log file",
                        LogEventLevel.Error)
                    ?? string.Empty;

            // All collected diagnostics go into a single warning, so one failed attempt produces
            // one event.
            LogWith.SentryRouteTagWarning(
                DesktopSentryAlertRoute.Install,
                "{productName} upgrade running for {installTime}s.\nExit Code: {exitCode}.\nInstaller cancelled: {cancelled}.\nInstall path: {installPath}\nDownloaded Version: {downloadedVersion}\nPrevious installed version: {previousVersion}\nPost installed version: {postVersion}\nMachine Boot Time: {machineBootTime}\nWiX Logs:\n{centralWixLogs}\nLocal Logs:\n{localLogText}",
                product,
                installTimeSeconds,
                exitCode,
                token.IsCancellationRequested,
                installerFilePath,
                downloadedMsiVersion,
                previousVersionPath?.Version,
                installedVersionPath?.Version,
                bootTimeText,
                centralWixLogs,
                logText);

            // Every failure reaching this point is reported as NotStarted, whatever the exit code
            // was.
            return StartProcessType.NotStarted;
        }

        /// <summary>
        /// Tries the launcher first. Only when starting it throws (FailedUnknown) does it fall back to
        /// running the command line directly; FailedUAC or FailedFindPath from the launcher are
        /// returned unchanged.
        /// </summary>
        private static Valvirel.Library.Extensions.StartProcessInfoResult _StartLauncherInstallerWithArgs(ISystemCalls systemCalls, string commandLineArg, bool requiresAdmin)
        {
            // The launcher endpoint chooses whether the command runs elevated.
            var launcherExeEndpoint =
                requiresAdmin
                    ? "CommandExeAdmin"
                    : "CommandExe";

            // For example, the launcher receives "CommandExe /c start /wait msiexec /i ...", that
            // is, the endpoint followed by the full cmd argument.
            var launcherCommandArg = $"{launcherExeEndpoint} {commandLineArg}";

            var launchAsChildProcess =
                StartValvirelLauncherProcessSafe(systemCalls, launcherCommandArg);

            if (launchAsChildProcess.StartType != StartProcessType.FailedUnknown)
            {
                return launchAsChildProcess;
            }

            // The direct start gets the same cmd argument without the endpoint prefix, and the
            // same admin flag.
            var fallbackToDirectCall = systemCalls.StartCommandLineProcessSafe("Launch Installer", commandLineArg, requiresAdmin, true);

            return fallbackToDirectCall;
        }

        /// <summary>
        /// Asks the launcher's ExtractMsi endpoint to unpack the MSI into the target folder's
        /// subfolder, passing three quoted arguments, and waits for it. Exit codes Success,
        /// FailedMsiExtract and FailedUAC decide the result there. Any other code, or a launcher
        /// that did not start, falls through to an in-process MsiExtractor call, whose result is
        /// returned through PerformSafe.
        /// </summary>
        private static async Task<bool> _PerformManualMsiExtract(
            ISystemCalls systemCalls,
            string installerFilePath,
            MsiExtractArgs extractArgs,
            bool requiresAdmin,
            CancellationToken token)
        {
            var manualCopyTargetDirectory = extractArgs.TargetDirectory;
            var manualExtractSubFolderName = extractArgs.ExtractSubFolderName;

            var args = $"\"{installerFilePath}\" \"{manualCopyTargetDirectory}\" \"{manualExtractSubFolderName}\"";

            var extractorExeEndpoint =
                requiresAdmin
                    ? "ExtractMsiAdmin"
                    : "ExtractMsi";

            var cmdArg = $"{extractorExeEndpoint} {args}";

            var processInfoResult = StartValvirelLauncherProcessSafe(systemCalls, cmdArg);

            var processResult = processInfoResult.Process;

            if (processResult != null)
            {
                await TaskHelpers.TryPerformOnLoop(
                    systemCalls,
                    () => systemCalls.ProcessHasExitedSafe(processResult.Id),
                    TimeSpan.FromSeconds(1),
                    token);

                // A null exit code or one not listed here is not treated as final; control drops
                // to the in-process extraction below.
                switch (processResult.GetExitCodeSafe())
                {
                    //if the user has cancelled, don't carry on - it's a return-able error and we dont want to end the program
                    //in this situation. Applies to UAC denied or we cancelled because already running.
                    case LauncherExitCodes.FailedMsiExtract:
                    case LauncherExitCodes.FailedUAC:
                        return false;
                    case LauncherExitCodes.Success:
                        return true;
                }
            }

            // Fallback to direct call if launcher errors/doesn't start
            return PerformSafe.ActionWithTemplatedMessage(
                () => MsiExtractor.ExtractMsiToDirectory(
                    new MsiExtractorSystemCalls(systemCalls),
                    installerFilePath,
                    manualCopyTargetDirectory,
                    manualExtractSubFolderName,
                    Log.Error,
                    Log.Information),
                $"Extract MSI: {{{nameof(installerFilePath)}}} {{{nameof(manualCopyTargetDirectory)}}} {{{nameof(manualExtractSubFolderName)}}}",
                installerFilePath,
                manualCopyTargetDirectory,
                manualExtractSubFolderName);
        }

        /// <summary>
        /// Gives the name used to filter the central WiX logs. Products other than the chain and
        /// updaters get null.
        /// </summary>
        private static string? _GetWixLogFileProductName(ValvirelProduct product)
        {
            switch (product)
            {
                case ValvirelProduct.CurrentUserChain:
                    return "valviRel_Chain";
                case ValvirelProduct.CurrentUserUpdater:
                case ValvirelProduct.MachineUpdater:
                    return "valviRel_Updater";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Extension shortcut that fixes the launcher executable name. The call inside resolves to
        /// the ISystemCalls overload that takes the executable name and the argument.
        /// </summary>
        private static Valvirel.Library.Extensions.StartProcessInfoResult StartValvirelLauncherProcessSafe(
            this ISystemCalls systemCalls,
            string commandArg)
        {
            return systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", commandArg);
        }

        /// <summary>
        /// Lists every file under the directory recursively as (full path, file name, version). A
        /// null, empty or missing directory gives an empty array. Unnamed files and .txt log files
        /// are dropped. Versions are read only for .msi, .dll and .exe paths; other files carry a
        /// null version.
        /// </summary>
        private static ImmutableArray<(string filePath, string fileName, Version? version)> _GetAllInstallFilesFromDirectory(
            ISystemCalls systemCalls,
            string? directory)
        {
            if (directory.IsNullOrEmpty() || systemCalls.DirectoryExists(directory) == false)
            {
                return ImmutableArray<(string filePath, string fileName, Version? version)>.Empty;
            }

            var versionedFileExtensions = new[] { ".msi", ".dll", ".exe" };

            //get all the files in the dir
            var files = systemCalls
                .DirectoryGetAllFilesDeepSafe(directory)
                .Select(
                    fp =>
                    {
                        var fileName = systemCalls.FileGetNameFromPathSafe(fp, "Get install files for logging");

                        if (string.IsNullOrEmpty(fileName))
                        {
                            return null;
                        }

                        // Only the "log" test lowercases the name, so "Setup.Log.txt" is skipped,
                        // while ".txt" itself must match case exactly.
                        if (fileName.EndsWith(".txt") && fileName.ToLower().Contains("log"))
                        {
                            return null;
                        }
                        
                        // The extension test runs on the full path with a plain EndsWith.
                        var version = versionedFileExtensions.Any(fp.EndsWith)
                            ? systemCalls.GetFileVersionSafe(fp, "Post install check version")
                            : null;

                        // Returning an anonymous object lets null mark a skipped file, and
                        // WhereNotNull removes those entries before the tuples are built.
                        return new
                        {
                            fp, 
                            fileName,
                            version
                        };
                    })
                .WhereNotNull()
                .Select(x => (x.fp, x.fileName, x.version));

            return files.ToImmutableArray();
        }

        /// <summary>
        /// Returns true, after logging, when any file in the folder is locked. Each locked file
        /// becomes a block with its path, a "Processes:" line, and one "name (location)" line per
        /// holding process. Blocks are separated by a blank line.
        /// </summary>
        private static bool _LogIfAnyLockedFiles(ISystemCalls systemCalls, string existingInstallDirectory)
        {
            var lockedFilesInfos =
                systemCalls
                    .GetLockedFileInfoInDirectorySafe(existingInstallDirectory);

            // No locked files means nothing is logged and the install may go ahead.
            if (lockedFilesInfos.None())
            {
                return false;
            }

            var lockedFilesMessage =
                lockedFilesInfos.Select(
                        x =>
                        {
                            var processesInfo = x.ProcessInfos.Select(
                                pi =>
                                {
                                    // possible to throw an exception if process as gone in between
                                    var executingLocation =
                                        systemCalls.GetProcessRunningLocationSafe(pi, LogEventLevel.Verbose);

                                    // Each holding process is shown by name with its running
                                    // location, read at Verbose level.
                                    return $"{pi.ProcessName} ({executingLocation})";
                                });

                            return new[] { x.FilePath }
                                .ConcatItems("Processes:")
                                .Concat(processesInfo)
                                .ToJoinedWithNewline();
                        })
                    .ToSeperatedString("\n\n");

            LogWith.SentryRouteTagWarning(
                DesktopSentryAlertRoute.Install,
                $"Locked files attempting to install in: {{InstallDirectory}}\n{{LockInfo}}",
                existingInstallDirectory,
                lockedFilesMessage);

            return true;
        }

        /// <summary>
        /// Logs how the install folder changed after a failed install. Entries are keyed by full
        /// path: Changed when both sides have the path but versions differ, Removed when only the
        /// old snapshot has it, Added when only the new one does. Nothing is logged without an old
        /// snapshot or when all three lists are empty.
        /// </summary>
        private static void _LogIfAnyVersionedFilesChangedPostInstallFail(
           ISystemCalls                                            systemCalls,
           ValvirelProduct                                           product,
           int?                                                    exitCode,
           VersionPath?                                            installedVersionPath,
           ImmutableArray<(string filePath, string fileName, Version? version)> existingInstallFiles)
        {
            if (existingInstallFiles.IsEmpty)
            {
                return;
            }

            var targetDirectory = _GetTargetDirectoryFromVersionPath(systemCalls, installedVersionPath);

            // The new snapshot comes from the folder of the version now reported. If that folder
            // differs from the old one, every old path counts as Removed and every new path as
            // Added.
            var postInstallFiles = _GetAllInstallFilesFromDirectory(systemCalls, targetDirectory);

            var mapExist = existingInstallFiles.ToImmutableDictionaryOnKey(x => x.filePath);
            var mapPost  = postInstallFiles.ToImmutableDictionaryOnKey(x => x.filePath);

            // Merges both key sets, sorts them and removes duplicates, then pairs each path with
            // its entry from each side, if any.
            var changedOrAppearedFiles = 
                mapExist.Keys.Concat(mapPost.Keys).OrderBySafe().DistinctSafe()
                    .Select(x => new { 
                        exist = mapExist.TryGetStruct(x), 
                        post = mapPost.TryGetStruct(x) 
                    })
                    .ToImmutableArray();

            // Files with a null version on both sides compare equal, so non-versioned files never
            // appear as Changed.
            var changedMsg = changedOrAppearedFiles
                .Where(x => x.exist.HasValue && x.post.HasValue && x.exist.Value.version != x.post.Value.version)
                .Select(x => $"Changed: {x.exist?.fileName} {x.exist?.version} {x.post?.version}")
                .ToJoinedWithNewline();

            var removedMsg = changedOrAppearedFiles
                .Where(x => x.exist.HasValue && x.post.HasValue == false)
                .Select(x => x.exist.Value)
                .Select(x => $"Removed: {x.fileName} {x.version}")
                .ToJoinedWithNewline();

            var appearedMsg = changedOrAppearedFiles
                .Where(x => x.exist.HasValue == false && x.post.HasValue)
                .Select(x => x.post.Value)
                .Select(x => $"Added: {x.fileName} {x.version}")
                .ToJoinedWithNewline();

            // Nothing is logged when no file changed, vanished or appeared.
            if (changedMsg.IsNullOrEmpty()
                && removedMsg.IsNullOrEmpty()
                && appearedMsg.IsNullOrEmpty())
            {
                return;
            }

            LogWith.SentryRouteTagWarning(
                DesktopSentryAlertRoute.Install,
                "{productName} post install failed file versions changed.\nExit Code: {exitCode}.\n{changedFiles}\n{removedFiles}\n{addedFiles}",
                product,
                exitCode,
                changedMsg,
                removedMsg,
                appearedMsg);
        }

        /// <summary>
        /// After a successful install, checks three things. It compares the file versions the MSI
        /// declares with the files found by name in the installed folder. If they match, it reports
        /// a non-zero exit code. It also compares the config file's Version entry with the
        /// installed version. The checks run inside PerformSafe.Action at Error level.
        /// </summary>
        private static void _LogFileVersionsOnInstallerSuccess(
            ISystemCalls systemCalls,
            string msiFilePath,
            ValvirelProduct product,
            int? exitCode,
            VersionPath installedVersionPath)
        {
            if (installedVersionPath == null)
            {
                return;
            }

            var targetDirectory = _GetTargetDirectoryFromVersionPath(systemCalls, installedVersionPath);

            if (targetDirectory == null)
            {
                return;
            }

            PerformSafe.Action(
                () =>
                {
                    // A null answer from the query is treated like an empty list.
                    var installerExpectedVersions = systemCalls.QueryExpectedInstallerFileVersions(msiFilePath) ?? ImmutableArray<MsiFileVersion>.Empty;

                    // With no expected versions, the loop below yields no mismatches, so only this
                    // note and the exit-code and config checks remain.
                    if (installerExpectedVersions.IsEmpty)
                    {
                        Log.Information("{productName} post install success: could not query expected file versions from installer", product);
                    }

                    var mapExpectedVersionByFilename = 
                        installerExpectedVersions.Select(
                        x =>
                        {
                            // A null or unparsable version leaves InstallVersion null, since
                            // TryParse sets its out value to null on failure.
                            Version.TryParse(x.Version ?? string.Empty, out var version);

                            return new
                            {
                                x.FileName,
                                InstallVersion = version
                            };
                        })
                        .GroupByToImmutableDictionary(x => x.FileName);

                    // Grouped by bare file name, because the same name can occur in several
                    // subfolders.
                    var mapActualFilesByName = _GetAllInstallFilesFromDirectory(systemCalls, targetDirectory).GroupByToImmutableDictionary(x => x.fileName);

                    var incorrectlyVersionedFiles =
                        mapExpectedVersionByFilename
                        .Select(kvp =>
                        {
                            var expectedVersions =
                                kvp.Value.Select(x => x.InstallVersion)
                                    .ToImmutableArray();

                            var actualFilesFound =
                                mapActualFilesByName
                                    .TryGet(kvp.Key)
                                    ?.Select(x => x.version)
                                    .ToImmutableArray()
                                ?? ImmutableArray<Version>.Empty;

                            // For example, expecting [1.0, 1.0] for a.dll with only [1.0] found is
                            // a mismatch because fewer copies exist. Expecting [2.0] with [1.0,
                            // 2.0] found passes. An expected null version matches only a found
                            // file whose version is also null.
                            var someMatchingAFileVersionWasNotFoundInActual =
                                actualFilesFound.Length < expectedVersions.Length
                                    || expectedVersions.Any(x => actualFilesFound.Contains(x) == false);

                            return someMatchingAFileVersionWasNotFoundInActual
                                ? $"Name: {kvp.Key}. Expected: {md(expectedVersions)}. Actual: {md(actualFilesFound)}"
                                : null;
                        })
                        .FilterNotNullImmutableArray();

                    if (incorrectlyVersionedFiles.Any())
                    {
                        var incorrectlyVersionedFilesMsg = incorrectlyVersionedFiles.ToJoinedWithNewline();

                        LogWith.SentryRouteTagWarning(
                            DesktopSentryAlertRoute.Install,
                            $"{{productName}} post install success file version mismatch.\nExit Code: {{exitCode}}.\nFileCount: {{fileCount}}.\nFile details:\n{{fileDetails}}",
                            product,
                            exitCode,
                            incorrectlyVersionedFiles.Length,
                            incorrectlyVersionedFilesMsg);
                    }
                    else if (exitCode != null && exitCode != 0)
                    {
                        // The exit-code warning is sent only when file versions matched. A
                        // mismatch warning already includes the code.
                        LogWith.SentryRouteTagWarning(
                            DesktopSentryAlertRoute.Install,
                            $"{{productName}} post install success exit code: {{exitCode}}",
                            product,
                            exitCode);
                    }

                    // Products without a config file name get null here, which triggers the
                    // mismatch warning below.
                    var configVersion = _GetConfigFileVersion(systemCalls, product, targetDirectory);
                    var installedVersion = installedVersionPath.Version;

                    // A missing or unreadable config version is reported like a differing one.
                    if (configVersion == null || configVersion != installedVersion)
                    {
                        LogWith.SentryRouteTagWarning(
                            DesktopSentryAlertRoute.Install,
                            $"{{productName}} post install success config version mismatch.\nExit Code: {{exitCode}}.\nInstalled version: {{installedVersion}}.\nConfig version: {{configVersion}}",
                            product,
                            exitCode,
                            installedVersion,
                            configVersion);
                    }
                },
                $"Post install success log file versions",
                LogEventLevel.Error);
        }

        /// <summary>
        /// The folder of the version's file path, or null when there is no version.
        /// </summary>
        private static string? _GetTargetDirectoryFromVersionPath(ISystemCalls systemCalls, VersionPath? versionPath)
        {
            return versionPath == null
                ? null
                : systemCalls.DirectoryFromFilePathSafe(versionPath.FilePath);
        }

        private static Version? _GetConfigFileVersion(ISystemCalls systemCalls, ValvirelProduct product, string targetDirectory)
        {
            var configFile = _GetConfigFileNameForProduct(product);

            if (configFile.IsNullOrEmpty())
            {
                return null;
            }

            var configPath = systemCalls.PathCombineSafe(targetDirectory, configFile);

            if (systemCalls.FileExists(configPath) == false)
            {
                return null;
            }

            var configText = systemCalls.FileReadAllText(configPath);

            var versionKey = @"<add key=""Version"" value=""";

            if (configText.Contains(versionKey) == false)
            {
                return null;
            }

            // The marker must match this spacing and quoting exactly; any other layout was already
            // rejected by the Contains check above.
            var versionText = RegexHelpers.GetTextBetweenStartAndEnd(configText, versionKey, @"""");

            // An unparsable value leaves configVersion null, which the caller reports as a
            // mismatch.
            Version.TryParse(versionText, out var configVersion);

            return configVersion;
        }

        /// <summary>
        /// Maps a product to the config file read for the version check. Other products get null,
        /// so no config check is possible for them.
        /// </summary>
        private static string? _GetConfigFileNameForProduct(ValvirelProduct product)
        {
            switch (product)
            {
                case ValvirelProduct.CurrentUserChain:
                    return "valviRel.Host.exe.config";
                case ValvirelProduct.CurrentUserUpdater:
                case ValvirelProduct.MachineUpdater:
                    return "valviRel.Updater.exe.config";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Formats versions for the mismatch message, showing null versions as "&lt;unknown&gt;".
        /// </summary>
        internal static string md(ImmutableArray<Version> versions) =>
            versions.Select(x => x?.ToString() ?? "<unknown>").ToCommaSeperated();
    }
}
