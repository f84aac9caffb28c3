/*
 * Decides whether another running instance of this program should be preferred over the current
 * one. GetRelatedProcessesSafe lists the user's processes that share the current process name,
 * attaches each one's file path, file version and launch arguments, and separates the current
 * process from the others. IsOtherRunningProcessPreferable keeps only the others with the required
 * arguments. It then compares them by file version when asked, then by earliest start time, and
 * finally by process id.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    public static class RelatedProcessHelper
    {
        public static RelatedProcesses GetRelatedProcessesSafe(ISystemCalls systemCalls, bool filterOutSystemAccountInstances) =>
            PerformSafe.PerformNoLog(() =>
            {
                var currentProcessInfo = systemCalls.GetCurrentProcessInfo();

                var relatedProcesses = systemCalls.GetProcessesByNameForUser(currentProcessInfo.ProcessName).ToImmutableArray(
                    x =>
                    {
                        var filePath = systemCalls.GetProcessRunningLocationSafe(x, LogEventLevel.Verbose);
                        // Each version and argument lookup runs through PerformNoLog on its own,
                        // apart from the outer wrapper around the whole listing.
                        var version = PerformSafe.PerformNoLog(() => systemCalls.GetFileVersion(filePath));
                        var cmdLineArgs = PerformSafe.PerformNoLog(() => systemCalls.GetCommandLineLaunchArgsForProcess(x));
                        return new RelatedProcess(filePath, version, cmdLineArgs, x);
                    });
                var currentRelatedProcess = relatedProcesses.First(x => x.ProcessInfo.Id == currentProcessInfo.Id);


                var otherInstances = relatedProcesses.Where(x => x.ProcessInfo.Id != currentProcessInfo.Id)
                    .Where(x => !filterOutSystemAccountInstances || !x.FilePath.IsProbableSystemPath())
                    .ToImmutableArray();

                return new RelatedProcesses(currentRelatedProcess, otherInstances);
            });

        public static bool IsOtherRunningProcessPreferable(this ISystemCalls systemCalls, bool shouldPreferNewerVersion, string preferedProcessShouldContainArgs)
        {
            if (!systemCalls.IsAnotherInstanceAlreadyRunning())
            {
                return false;
            }

            var relatedProcesses = GetRelatedProcessesSafe(systemCalls, filterOutSystemAccountInstances: true);

            if (relatedProcesses == null)
            {
                return false;
            }

            var current = relatedProcesses.CurrentProcess;
            // With a required argument, only others whose command line contains that text count,
            // and a null command line never matches.
            var others = preferedProcessShouldContainArgs.IsNullEmptyOrWhiteSpace() ?
                relatedProcesses.OtherInstances :
                relatedProcesses.OtherInstances.FilterToImmutableArray(x => x?.CommandLineArgs?.Contains(preferedProcessShouldContainArgs) == true);

            if (others.None())
            {
                return false;
            }

            // For example, a current 1.0 against a best other of 2.0 gives true, and 2.0 against
            // 1.5 gives false. Equal versions, or an unknown current version, fall through to the
            // start time check.
            if (shouldPreferNewerVersion)
            {
                var currentVersion = current.FileVersion;
                if (currentVersion != null)
                {
                    var bestCandidateVersion = others.Where(x => x.FileVersion != null).Select(x => x.FileVersion).OrderByDescendingSafe().FirstOrDefault();

                    // Others with no known version are skipped, so if none remain the result is
                    // false.
                    if (bestCandidateVersion == null) return false;

                    if (currentVersion > bestCandidateVersion) return false;

                    if (bestCandidateVersion > currentVersion) return true;
                }
            }

            var currentProcess = current.ProcessInfo;
            var oldestOtherProcess = others.Select(x => x.ProcessInfo).OrderBySafe(x => x.StartTime).First();


            if (currentProcess.StartTime != null && oldestOtherProcess.StartTime != null)
            {
                var currentStartTime = currentProcess.StartTime.Value;
                var oldestOtherProcessStartTime = oldestOtherProcess.StartTime.Value;
                // If the current process started later than the oldest other, it yields to that
                // other.
                if (currentStartTime > oldestOtherProcessStartTime) return true;
                if (currentStartTime < oldestOtherProcessStartTime) return false;
            }


            // When start times are equal or unknown, ids decide: a current id higher than the
            // oldest other's id means the other is preferred.
            return currentProcess.Id > oldestOtherProcess.Id;
        }
    }
}
