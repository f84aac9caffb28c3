/*
 * Wraps ISystemCalls operations in helpers that log failures and return a fallback instead of
 * throwing. Most of them pass a lambda, a log message and a Serilog level to PerformSafe, and
 * several turn a null result into an empty collection so callers can iterate directly. Process
 * starts all run through _StartProcessSafe, which sorts failures into StartProcessType values.
 * Directory helpers build on one another: CreateClearDirectorySafe calls
 * DirectoryCreateDirectorySafe and ClearDirectorySafe, DirectoryDeleteSafe retries through
 * WhileLoopHelpers, and CreateTemporaryFilePath and DeleteTemporaryFilesSafe use the same temp
 * path plus prefix naming.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Serilog;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class SystemCallsExtensions
    {
        public static bool IsProcessRunningForUserSafe(this ISystemCalls systemCalls, string processName, string logContext)
        {
            // false is passed to PerformWithDefault as the fallback value for this check.
            return PerformSafe.PerformWithDefault(() => systemCalls.IsProcessRunningForUser(processName), false, logContext, LogEventLevel.Warning);
        }

        public static bool IsProcessRunningInAdminForUserSafe(this ISystemCalls systemCalls, string processName, string logContext)
        {
            return PerformSafe.PerformWithDefault(() => systemCalls.IsAnyProcessRunningWithAdminForUser(processName), false, logContext, LogEventLevel.Warning);
        }

        public static ImmutableArray<ProcessInfo>? GetProcessesByNameAllUsersSafe(this ISystemCalls systemCalls, string processName)
        {
            // AsNullable turns the struct array into a nullable value, so Perform can hand back
            // null when the call fails.
            return PerformSafe.Perform(() => systemCalls.GetProcessesByNameAllUsers(processName).AsNullable(), $"Could not get processes: {processName}", LogEventLevel.Warning);
        }

        public static ImmutableArray<ProcessInfo>? GetProcessesByNameForUserSafe(this ISystemCalls systemCalls, string processName, LogEventLevel level = LogEventLevel.Warning)
        {
            return PerformSafe.Perform(() => systemCalls.GetProcessesByNameForUser(processName).AsNullable(), $"Could not get processes for user: {processName}", level);
        }

        public static ImmutableArray<string> GetWindowTitlesForUserProcessSafe(this ISystemCalls systemCalls, string processName)
        {
            var result = PerformSafe.Perform(() => systemCalls.GetWindowTitlesForUserProcess(processName).AsNullable(), $"Could not get WindowTitles for User Process {processName}", LogEventLevel.Warning);
            // A null from Perform, the failure case, becomes an empty array, so callers always get
            // an array they can enumerate.
            return result ?? ImmutableArray<string>.Empty;
        }

        public static string CreateTemporaryFilePath(this ISystemCalls systemCalls, string filePrefix, string extension)
        {
            var tempPath = systemCalls.PathGetTempPath();
            // The name is the temp path, then the prefix, then the current time down to
            // milliseconds, then a dot and the extension, so the extension is passed without its
            // leading dot; the path and prefix are joined as plain strings with no separator
            // added.
            return $"{tempPath}{filePrefix}{systemCalls.DateTimeNow:yy_MM_dd_HH_mm_ss_fff}.{extension}";
        }

        public static bool DeleteTemporaryFilesSafe(this ISystemCalls systemCalls, string filePrefix, string errorMessage)
        {
            return PerformSafe.Action(() =>
            {
                var tempDirectory = systemCalls.PathGetTempPath();
                // Builds the same temp path plus prefix text that CreateTemporaryFilePath starts
                // its names with, so only files made with that prefix match.
                var pathPrefix = tempDirectory + filePrefix;
                // Only the top level of the temp directory is listed; each matching file is
                // deleted through FileDeleteSafe.
                systemCalls.DirectoryGetFilesShallow(tempDirectory).FilterToImmutableArray(x => x.StartsWith(pathPrefix)).ForEach(x => systemCalls.FileDeleteSafe(x));
            }, errorMessage, LogEventLevel.Warning);
        }

        public static void RestartCurrentProcessSafe(this ISystemCalls systemCalls, params string[] args)
        {
            _RestartCurrentProcessSafe(systemCalls, args, false);
        }

        public static void RestartCurrentProcessAsAdminSafe(this ISystemCalls systemCalls, params string[] args)
        {
            _RestartCurrentProcessSafe(systemCalls, args, true);
        }

        private static void _RestartCurrentProcessSafe(ISystemCalls systemCalls, string[] args, bool runAsAdmin)
        {
            var currentFilePath = PerformSafe.Perform(systemCalls.GetCurrentProcessFilePath, "Get Current Process File Path", LogEventLevel.Error);
            // When the executable path can't be found, the restart is skipped and nothing else is
            // logged here.
            if (currentFilePath.IsNullEmptyOrWhiteSpace())
            {
                return;
            }

            // Arguments are joined with single spaces; a null args array gives null arguments.
            var arguments = args?.ToSeperatedString(" ");
            systemCalls.StartProcessSafe("Restart current process", currentFilePath, arguments, runAsAdmin);
        }

        /// <summary>
        /// Returns only the Process from the result, which is null on every failure branch of
        /// _StartProcessSafe.
        /// </summary>
        public static ProcessInfo StartProcessSafe(this ISystemCalls systemCalls, string logContext, string filePath, string arguments = null, bool runAsAdmin = false,
            bool useHiddenWindow = false)
        {
            return _StartProcessSafe(systemCalls, filePath, arguments, runAsAdmin, useHiddenWindow, logContext).Process;
        }

        public static StartProcessInfoResult StartProcessInfoResultSafe(this ISystemCalls systemCalls, string logContext, string filePath, string arguments = null, bool runAsAdmin = false,
            bool useHiddenWindow = false)
        {
            return _StartProcessSafe(systemCalls, filePath, arguments, runAsAdmin, useHiddenWindow, logContext);
        }

        public static StartProcessInfoResult StartValvirelLauncherProcessSafe(this ISystemCalls systemCalls, string launcherExeName, string commandArg)
        {
            var launcherPath = PerformSafe.Perform(
                () =>
                {
                    // First search: any file in the executing assembly's own directory whose path
                    // ends with launcherExeName.
                    var currentHostDirectoryPath = systemCalls.ExecutingAssemblyDirectory;
                    var currentHostDirectoryFiles = systemCalls.DirectoryGetFilesShallow(currentHostDirectoryPath);
                    var foundExe = currentHostDirectoryFiles.FirstOrDefault(x => x.EndsWith(launcherExeName));
                    if (foundExe != null)
                    {
                        return foundExe;
                    }

                    // We only replace the very end part of the path. This is so that when running from a test project
                    // we do not search valviRel.Host, we search valviRel.Launcher, which matches our install path structure
                    var launcherDirectoryPath = currentHostDirectoryPath.Replace("valviRel.Host", "valviRel.Launcher").Replace("valviRel.Updater", "valviRel.Launcher");
                    // The second search runs only when a replacement changed the path, which
                    // avoids listing the same directory twice, and only when that directory
                    // exists.
                    if (launcherDirectoryPath != currentHostDirectoryPath && systemCalls.DirectoryExists(launcherDirectoryPath))
                    {
                        foundExe = systemCalls.DirectoryGetFilesShallow(launcherDirectoryPath).FirstOrDefault(x => x.EndsWith(launcherExeName));
                        if (foundExe != null)
                        {
                            return foundExe;
                        }
                    }

                    // Only the first directory and its file list are logged, not the launcher
                    // directory tried second.
                    Log.Error("Could not find Launcher exe.\nExe: {launcherExeName}\nSearch: {searchDirectory}\nFiles: {files}",
                        launcherExeName, currentHostDirectoryPath, currentHostDirectoryFiles.ToJoinedWithNewline());
                    return null;
                }, $"Run Launcher Process:\n{launcherExeName}\n{commandArg}", LogEventLevel.Error);
            // The launcher is started without admin rights and with a visible window, and
            // FailedFindPath is returned when neither search found it.
            return launcherPath == null ? new StartProcessInfoResult(null, StartProcessType.FailedFindPath) : _StartProcessSafe(systemCalls, launcherPath, commandArg, false, false, "valviRelLauncher");
        }

        public static StartProcessInfoResult RestartComputerSafe(this ISystemCalls systemCalls)
        {
            // shutdown -r -t 1 restarts the machine after one second; CMD.exe runs it in a hidden
            // window.
            return _StartProcessSafe(systemCalls, "CMD.exe", "/c shutdown -r -t 1", false, true, "Restart Computer");
        }

        public static StartProcessInfoResult StartCommandLineProcessSafe(
            this ISystemCalls systemCalls, string logContext, string arguments, bool runAsAdmin = false, bool useHiddenWindow = false)
        {
            return _StartProcessSafe(systemCalls, "CMD.exe", arguments, runAsAdmin, useHiddenWindow, logContext);
        }

        /// <summary>
        /// Every start goes through here: a successful StartProcess returns Success, the user
        /// cancelling the elevation prompt gives FailedUAC, and any other exception gives
        /// FailedUnknown, in each case with a null process.
        /// </summary>
        private static StartProcessInfoResult _StartProcessSafe(ISystemCalls systemCalls, string filePath, string arguments, bool runAsAdmin, bool useHiddenWindow, string callContext)
        {
            try
            {
                return new StartProcessInfoResult(systemCalls.StartProcess(filePath, arguments, runAsAdmin, useHiddenWindow), StartProcessType.Success);
            }
            catch (System.ComponentModel.Win32Exception c) when (c.ToString().Contains("The operation was canceled by the user"))
            {
                LogAt(LogEventLevel.Warning, c, "User Canceled operation");
                return new StartProcessInfoResult(null, StartProcessType.FailedUAC);
            }
            catch (System.ComponentModel.Win32Exception e) when (e.ToString().Contains("This program is blocked by group policy") || e.ToString().Contains("The application has failed to start because its side-by-side configuration is incorrect"))
            {
                // Group policy blocks and side-by-side configuration errors are logged at Warning,
                // while other exceptions below go out at Error.
                LogAt(LogEventLevel.Warning, e, "Group policy, side-by-side configuration");
                return new StartProcessInfoResult(null, StartProcessType.FailedUnknown);
            }
            catch (System.Exception e)
            {
                LogAt(LogEventLevel.Error, e, "Unexpected");
                return new StartProcessInfoResult(null, StartProcessType.FailedUnknown);
            }

            // The local function captures the outer parameters, so every log entry carries the
            // context, path, arguments, admin and hidden flags as structured properties.
            void LogAt(LogEventLevel level, System.Exception e, string prefix)
            {
                Log.Write(level, e, prefix + @": {callContext}:
Start Process Safe:
{filePath}
{arguments}
Admin: {runAsAdmin}
Hidden: {useHiddenWindow}", callContext, filePath, arguments, runAsAdmin, useHiddenWindow);
            }
        }

        public static bool ProcessHasExitedSafe(this ISystemCalls systemCalls, int processId, string optionalNameCheck = null)
        {
            // true is passed to PerformNoLog as the fallback value, and no log entry is written
            // here.
            return PerformSafe.PerformNoLog(() => systemCalls.ProcessHasExited(processId, optionalNameCheck), true);
        }

        public static string FileGetNameFromPathSafe(this ISystemCalls systemCalls, string filePath, string logContext)
        {
            return PerformSafe.Perform(() => systemCalls.FileGetNameFromPath(filePath),
                logContext + ":\nFileGetNameFromPath: " + filePath, LogEventLevel.Error);
        }

        public static Version GetFileVersionSafe(this ISystemCalls systemCalls, string filePath, string logContext)
        {
            return PerformSafe.Perform(() => systemCalls.GetFileVersion(filePath),
                logContext + ":\nGetFileVersion: " + filePath, LogEventLevel.Error);
        }

        public static DateTime? GetFileLastWriteTimeSafe(this ISystemCalls systemCalls, string filePath)
        {
            return PerformSafe.Perform(() => systemCalls.GetFileLastWriteTime(filePath), "Error getting file write time for " + filePath, LogEventLevel.Error);
        }

        /// <summary>
        /// Cancellation and disposal of the token source end the delay early without throwing, so
        /// callers must check the token themselves to tell a cancelled wait from a full one, as
        /// TaskHelpers does.
        /// </summary>
        public static async Task TaskDelaySafe(this ISystemCalls systemCalls, TimeSpan spanWait, CancellationToken token)
        {
            try
            {
                await systemCalls.TaskDelay(spanWait, token);
            }
            catch (TaskCanceledException) { }
            catch (ObjectDisposedException) { }
        }

        public static string DirectoryFromFilePathSafe(this ISystemCalls systemCalls, string filePath)
        {
            return PerformSafe.Perform(() => systemCalls.DirectoryFromFilePath(filePath),
                "Directory from file path: " + filePath, LogEventLevel.Error);
        }

        public static bool DirectoryDeleteSafe(this ISystemCalls systemCalls, string directory, bool recursive = true)
        {
            // 250 ms steps within 1000 ms give 4 passes: check, delete, then on later passes sleep
            // 250 ms before deleting again, with one last check at the end. It returns true once
            // the directory is gone, including when it never existed.
            return WhileLoopHelpers.PerformWorkOnLoop(systemCalls, 250, 1000,
                () => systemCalls.DirectoryExists(directory) == false,
                () =>
                {
                    // Each failed delete attempt is logged only at Verbose, since later passes
                    // retry it.
                    PerformSafe.Action(() => systemCalls.DirectoryDelete(directory, recursive),
                        "Delete Directory " + directory, LogEventLevel.Verbose);
                });
        }

        public static bool FileDeleteSafe(this ISystemCalls systemCalls, string filePath)
        {
            return PerformSafe.Action(() => systemCalls.FileDelete(filePath),
                "Error deleting file: " + filePath, LogEventLevel.Verbose);
        }

        public static bool DirectoryCreateDirectorySafe(this ISystemCalls systemCalls, string directory)
        {
            return PerformSafe.Action(() => systemCalls.DirectoryCreateDirectory(directory),
                "Directory Create Directory: " + directory, LogEventLevel.Warning);
        }

        public static bool DirectoryCopySafe(this ISystemCalls systemCalls, string sourceDirectory, string targetDirectory, Func<string, bool> fnFileFilter = null)
        {
            return PerformSafe.Action(() =>
            {
                // The target and every source subdirectory are created first, so empty
                // subdirectories and those whose files the filter skips still appear in the
                // target.
                systemCalls.DirectoryCreateDirectorySafe(targetDirectory);
                var directories = systemCalls.DirectoryGetDirectories(sourceDirectory, "*", true);
                foreach (var directory in directories)
                {
                    // Target paths are made by replacing the source path text with the target path
                    // text in each listed path.
                    var updatedDirectory = directory.Replace(sourceDirectory, targetDirectory);
                    systemCalls.DirectoryCreateDirectorySafe(updatedDirectory);
                }

                var files = systemCalls.DirectoryGetAllFilesDeep(sourceDirectory);
                // A null filter copies every file.
                foreach (var file in files.Where(fnFileFilter ?? (_ => true)))
                {
                    var updatedFile = file.Replace(sourceDirectory, targetDirectory);
                    // Copies overwrite existing target files; an exception from FileCopy ends the
                    // loop, so later files are not copied and the whole copy reports through the
                    // surrounding Action.
                    systemCalls.FileCopy(file, updatedFile, true);
                }
            }, "Directory copy from:\n" + sourceDirectory + "\nto\n" + targetDirectory, LogEventLevel.Error);
        }

        public static bool CreateClearDirectorySafe(this ISystemCalls systemCalls, string directory)
        {
            // The create result is ignored; the return value comes from the clear and its final
            // emptiness check alone.
            systemCalls.DirectoryCreateDirectorySafe(directory);
            return systemCalls.ClearDirectorySafe(directory);
        }

        public static bool ClearDirectorySafe(this ISystemCalls systemCalls, string directory)
        {
            var directories = PerformSafe.Perform(() => systemCalls.DirectoryGetDirectoriesShallow(directory),
                "Get sub directories: " + directory, LogEventLevel.Warning);
            // Top-level subdirectories are deleted recursively first, and each failure is
            // swallowed so the rest still run.
            directories?.ForEach(dir => PerformSafe.ActionNoLog(() => systemCalls.DirectoryDelete(dir, true)));
            // The deep file listing then catches files at the top level and any left in
            // subdirectories that could not be deleted.
            var files = systemCalls.DirectoryGetAllFilesDeepSafe(directory);
            files?.ForEach(file => PerformSafe.ActionNoLog(() => systemCalls.FileDelete(file)));
            // Success is checked again from scratch: the directory must exist and hold no
            // subdirectories or files, so a missing directory returns false.
            return systemCalls.DirectoryExists(directory)
                && systemCalls.DirectoryGetDirectoriesShallow(directory).Length == 0
                && systemCalls.DirectoryGetFilesShallow(directory).Length == 0;
        }

        public static bool DirectoryMoveSafe(this ISystemCalls systemCalls, string existingPath, string updatedPath)
        {
            return PerformSafe.Action(() => systemCalls.DirectoryMove(existingPath, updatedPath),
                "Directory Move: " + existingPath + " to " + updatedPath, LogEventLevel.Error);
        }

        public static string[] DirectoryGetAllFilesDeepSafe(this ISystemCalls systemCalls, string directoryPath)
        {
            return PerformSafe.Perform(() => systemCalls.DirectoryGetAllFilesDeep(directoryPath),
                "Directory get all files deep in " + directoryPath, LogEventLevel.Warning) ?? new string[0];
        }

        /// <summary>
        /// No Safe wrapper here: all files under the directory, at any depth, with no pattern
        /// filter.
        /// </summary>
        public static string[] DirectoryGetAllFilesDeep(this ISystemCalls systemCalls, string directoryPath)
        {
            return systemCalls.DirectoryGetFiles(directoryPath, "*", true);
        }

        public static bool FileMoveSafe(this ISystemCalls systemCalls, string source, string target)
        {
            return PerformSafe.Action(() => systemCalls.FileMove(source, target),
                "File Move: " + source + " to " + target, LogEventLevel.Error);
        }

        public static ImmutableList<string> GetProcessesRunningLocationsSafe(this ISystemCalls systemCalls, string processName)
        {
            // Each process's location is looked up at Verbose, empty or null locations are
            // dropped, and a failure of the whole lookup gives an empty list.
            return PerformSafe.Perform(() => systemCalls.GetProcessesByNameForUser(processName)
                .ToImmutableArray(x => systemCalls.GetProcessRunningLocationSafe(x, LogEventLevel.Verbose))
                .FilterToImmutableList(x => !x.IsNullOrEmpty()),
                "Could not get any Process Running Locations for " + processName, LogEventLevel.Error) ?? ImmutableList<string>.Empty;
        }

        public static string GetProcessRunningLocationSafe(this ISystemCalls systemCalls, ProcessInfo processInfo, LogEventLevel logLevel = LogEventLevel.Verbose)
        {
            // The PInvoke lookup is tried first, and the ManagementObject lookup runs only when it
            // returns null or empty.
            var pInvoke = PerformSafe.Perform(() => systemCalls.GetExecutablePathPInvoke(processInfo),
                "Could not get executable path for process: PInvoke", logLevel);
            if (!pInvoke.IsNullOrEmpty())
            {
                return pInvoke;
            }

            // This second result is returned as is, so null means both lookups failed.
            return PerformSafe.Perform(() => systemCalls.GetExecutablePathManagementObject(processInfo),
                "Could not get executable path for process: ManagementObject", logLevel);
        }

        public static string GetMachineIdentifierSafe(this ISystemCalls systemCalls)
        {
            try
            {
                return systemCalls.GetMachineIdentifier();
            }
            catch (System.Net.NetworkInformation.NetworkInformationException e)
                when (e.Message.Contains("Insufficient system resources exist to complete the requested service") ||
                      e.Message.Contains("The pipe is being closed"))
            {
                Log.Verbose(e, "Failed to get Machine Identifier - Expected exception");
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get Machine Identifier");
            }
            return null;
        }

        public static string GetOperatingSystemVersionSafe(this ISystemCalls systemCalls)
        {
            return PerformSafe.Perform(() => systemCalls.GetOperatingSystemVersion(),
                "Failed to get Operating System Version", LogEventLevel.Error);
        }

        public static DateTime? GetMachineBootTimeSafe(this ISystemCalls systemCalls)
        {
            return PerformSafe.Perform(() => systemCalls.GetMachineBootTime(),
                "GetMachineBootTime failed", LogEventLevel.Error);
        }

        public static string GetWixInstallerLogsAfterSafe(this ISystemCalls systemCalls, DateTime installTime, string logFileProductName)
        {
            return PerformSafe.Perform(
                () =>
                {
                    // Searches the Temp folder under the user's local application data for
                    // installer logs.
                    var currentUserAppData = systemCalls.GetUserAppDataLocalFolder();
                    var wixLogDirectory = systemCalls.PathCombine(currentUserAppData, "Temp");
                    // A missing Temp folder gives an empty result rather than an exception from
                    // the directory listing.
                    var wixLogFiles = (systemCalls.DirectoryExists(wixLogDirectory)
                            ? systemCalls.DirectoryGetFilesShallow(wixLogDirectory)
                            : Enumerable.Empty<string>())
                        .Where(x =>
                            x.EndsWith(".log") &&
                            x.StartsWith(systemCalls.PathCombine(wixLogDirectory, logFileProductName)) &&
                            GetFileLastWriteTimeSafe(systemCalls, x) >= installTime)
                        .ToImmutableList( x => Tuple.Create(x, systemCalls.FileReadAllText(x)));
                    // With two matching files, the text opens with "2 wix log files generated",
                    // then each file's location and full contents, with each part followed by
                    // three newlines.
                    return wixLogFiles.Aggregate(
                        seed: $"{wixLogFiles.Count} wix log files generated\n\n\n",
                        func: (agg, tup) => agg + "Wix log file location: " + tup.Item1 + "\nContents:\n" + tup.Item2 + "\n\n\n");
                }, "Error getting wix install logs", LogEventLevel.Error
            );
        }

        public static string PathCombineSafe(this ISystemCalls systemCalls, params string[] paths)
        {
            // The error message, joining every path with newlines, is built before the call
            // whether or not it fails.
            return PerformSafe.Perform(() => systemCalls.PathCombine(paths),
                $"Failed to combine paths for:\n{paths.ToJoinedWithNewline()}", LogEventLevel.Error);
        }

        public static ImmutableList<LockedFileInfo> GetLockedFileInfoInDirectorySafe(this ISystemCalls systemCalls, string directory)
        {
            // Each file found at any depth is paired with the processes locking it, and only files
            // with at least one locking process are kept; a failure returns an empty list.
            return PerformSafe.Perform(() =>
                    systemCalls.DirectoryGetAllFilesDeepSafe(directory)
                        .Select (fp => new LockedFileInfo(fp, systemCalls.GetProcessesLockingFile(fp))).ToImmutableList().FilterToImmutableList(x => x.ProcessInfos.Any())
                    , "Getting file lock Process Infos in " + directory, LogEventLevel.Warning) ?? ImmutableList<LockedFileInfo>.Empty;
        }

        public static void SetAccessControlAllDirectoriesAndFilesForUserSafe(this ISystemCalls systemCalls, string parentDirectory)
        {
            // The using declaration disposes the aggregator when the method returns, after every
            // tracked call below has run.
            using var safeAgg = new PerformSafeAggregator("SetAccessControl to all: Directories and Files");
            var logLevel = LogEventLevel.Warning;

            void SetDirectorySafe(string dir)
            {
                safeAgg.PerformSafeTracked(
                    () => systemCalls.DirectorySetFullAccessControlForUser(dir),
                    "Could not set full directory access control for user: " + dir,
                    logLevel);
            }

            void SetFileSafe(string filePath)
            {
                safeAgg.PerformSafeTracked(
                    () => systemCalls.FileSetFullAccessControlForUser(filePath),
                    "Could not set full file access control for user: " + filePath,
                    logLevel);
            }

            // The parent directory comes first, then every subdirectory at any depth, then every
            // file at any depth, all at Warning.
            SetDirectorySafe(parentDirectory);
            (safeAgg.PerformSafeTracked(() => systemCalls.DirectoryGetDirectories(parentDirectory, "*", true), "Get all Directories in: " + parentDirectory, logLevel) ?? new string[] { })
                .ForEach(SetDirectorySafe);
            (safeAgg.PerformSafeTracked(() => systemCalls.DirectoryGetAllFilesDeep(parentDirectory), "Get all Files in: " + parentDirectory, logLevel) ?? new string[] { })
                .ForEach(SetFileSafe);
        }

        public static string ReadLocalMachineStringValueSafe(this ISystemCalls systemCalls, string key, string valueName)
        {
            // No fallback value is passed and nothing is logged.
            return PerformSafe.PerformNoLog(() => systemCalls.ReadLocalMachineStringValue(key, valueName));
        }

        public static ImmutableArray<string>? GetDriveNamesSafe(this ISystemCalls systemCalls)
        {
            // The Struct variant is used because ImmutableArray is a value type, so failure is
            // shown through the nullable result.
            return PerformSafe.PerformNoLogStruct(systemCalls.GetDriveNames);
        }

        public static string CurrentWindowsUserNameSafe(this ISystemCalls systemCalls)
        {
            return PerformSafe.Perform(systemCalls.CurrentWindowsUserName, "Could not get CurrentWindowsUserName", LogEventLevel.Error);
        }

        public static MachineAndProcessResourceReport GetMachineAndProcessResourceReportSafe(this ISystemCalls systemCalls)
        {
            return PerformSafe.Perform(systemCalls.GetMachineAndProcessResourceReport, "Error calling GetMachineAndProcessResourceReport", LogEventLevel.Error);
        }
    }
}
