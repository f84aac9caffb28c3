/*
 * Finds, counts and restarts instances of one desktop process for the current user, doing all
 * process and file work through ISystemCalls. Each query starts from
 * _GetVisionProcessesCurrentUser. It looks processes up by _visionProcessName, attaches their
 * window titles, and keeps those with a title starting with _visionWindowTitle. A process counts
 * as logged in when a title starts with _visionLoggedInTitle. RestartProcess stops the found
 * instances, waits, launches the executable at a fixed path, then polls for a new instance.
 * VisionIdSelection holds either a selected id or a reason that none was selected.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Serilog;
using valviRel.Domain;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.INPS.Classes;
using valviRel.Shared.Patient;
using valviRel.Shared.MedicalRecord;

namespace valviRel.SystemProvider.INPS
{

    public class VisionDetectionHelper : IClincalSystemDetector
    {
        private const string _visionProcessName = "Vision32";
        private const string _visionWindowTitle = "Vision";
        private const string _visionLoggedInTitle = "Vision - Live System";
        private const string _visionDirectory = @"V:\Apps\Vision\PROGRAM";

        private readonly ISystemCalls _systemCalls;

        public VisionDetectionHelper(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        /// <summary>
        /// Orders the known start times and returns the first one, or null when no instance reports
        /// a start time.
        /// </summary>
        public DateTime? GetProcessInstanceOpenTime()
        {
            return _GetVisionProcessesCurrentUser()
                .Select(x => x.StartTime)
                .WhereNotNull()
                .OrderBySafe()
                .FirstOrDefaultStruct();
        }

        public (bool detectedAnyInstances, bool detectedInstancesForCurrentUser, IPrincipalSystemInstances instances) DetectSystemOnMachine()
        {
            var sw = Stopwatch.StartNew();

            var processes = _GetVisionProcessesCurrentUser();
            sw.Stop();

            Log.Verbose("_GetVisionProcessesCurrentUser took {elapsedMs} and returned {processCount} processes", sw.ElapsedMilliseconds, processes.Length);

            // Paths that are null or do not exist on disk are dropped.
            var processPaths = _GetProcessPaths(processes);

            var foundRunFile = _systemCalls.FileExists(_GetVisionExeFilePath());
            // This only logs and does not change the result. It fires when an instance runs and
            // either the executable is missing or no path starts with _visionDirectory; ToLower
            // makes that prefix check case-insensitive. A path under another directory, for
            // example, is logged.
            if (processPaths.Any() && (!foundRunFile || processPaths.None(x => x.ToLower().StartsWith(_visionDirectory.ToLower()))))
            {
                Log.Information("Vision running at unexpected location: {processPaths} {foundRunFile}", processPaths, foundRunFile);
            }

            // The element names in this literal are discarded in favour of the declared ones. The
            // second value is true when an instance is found or the executable exists.
            return (
                processRunning: processes.Any(),
                privateKeyOnMachine: processes.Any() || (foundRunFile),
                PrincipalSystemInstances.FromProcessInfos(processes)
              );
        }

        public async Task<Result> RestartProcess()
        {
            var existing = _GetVisionProcessesCurrentUser();

            if (existing.Any())
            {
                existing.ForEach(x =>
                    PerformSafe.Action(() => _systemCalls.KillProcessesWithId(x.Id), $"Kill Vision with id: {x.Id}"));

                var autoStopTimeout = TimeSpan.FromSeconds(5);
                // Polls for up to 5 seconds, with a count of 5, until every killed id has exited.
                // The outcome is not checked, so the start below goes ahead regardless.
                await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () => existing.All(x => _systemCalls.ProcessHasExitedSafe(x.Id)), autoStopTimeout, (int)autoStopTimeout.TotalSeconds);
            }

            if (!_systemCalls.FileExists(_GetVisionExeFilePath()))
            {
                return _NotStartedFailResult();
            }

            var process = _systemCalls.StartProcessSafe("Start Vision", _GetVisionExeFilePath());
            if (process == null)
            {
                return _NotStartedFailResult();
            }

            // Waits up to 2 minutes, with a count of 120, for an instance to appear. The list is
            // then queried once more, so the returned result reflects what is actually running.
            var autoStartTimeout = TimeSpan.FromMinutes(2);
            await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () => _GetVisionProcessesCurrentUser().Any(), autoStartTimeout, (int)autoStartTimeout.TotalSeconds);
            var currentInstances = _GetVisionProcessesCurrentUser();

            return currentInstances.Any() ? Result.Succeed() : _NotStartedFailResult();


        }

        public bool IsSystemOpenAndLoggedInCurrentUser()
        {
            // Every title that starts with _visionLoggedInTitle also starts with
            // _visionWindowTitle, so a logged-in process always passes the earlier filter.
            return _GetVisionProcessesCurrentUser().Any(_IsVisionProcessLoggedIn);
        }

        public int GetVisionInstanceCount()
        {
            return _GetVisionProcessesCurrentUser().Length;
        }

        public IPrincipalSystemInstances GetProcessInstances()
        {
            return PrincipalSystemInstances.FromProcessInfos(_GetVisionProcessesCurrentUser());
        }

        private ImmutableArray<ProcessInfoWindowTitles> _GetVisionProcessesCurrentUser()
        {
            return _FindVisionProcesses(_systemCalls.GetProcessesByNameForUserSafe(_visionProcessName, level: Serilog.Events.LogEventLevel.Information));
        }

        private ImmutableArray<ProcessInfoWindowTitles> _GetVisionProcessesAllUsers()
        {
            return _FindVisionProcesses(_systemCalls.GetProcessesByNameAllUsersSafe(_visionProcessName));
        }

        private ImmutableArray<ProcessInfoWindowTitles> _FindVisionProcesses(ImmutableArray<ProcessInfo>? processes)
        {
            // A null process list is treated as empty.
            return _FilterToVisionProcesses(processes ?? ImmutableArray<ProcessInfo>.Empty);
        }

        private ImmutableArray<string> _GetProcessPaths(ImmutableArray<ProcessInfoWindowTitles> processes)
        {
            return processes
                .Select(x => _systemCalls.GetProcessRunningLocationSafe(x, logLevel: Serilog.Events.LogEventLevel.Verbose))
                .FilterToImmutableArray(x => x != null && _systemCalls.FileExists(x));
        }

        private ImmutableArray<ProcessInfoWindowTitles> _FilterToVisionProcesses(ImmutableArray<ProcessInfo> processes)
        {
            var visions = _systemCalls.GetWindowTitlesForProcessesSafe(processes);
            // If the window titles cannot be fetched, no processes are returned.
            return visions != null
                ? visions.Value.FilterToImmutableArray(_IsVisionProcess)
                    : ImmutableArray<ProcessInfoWindowTitles>.Empty;
        }

        private static bool _IsVisionProcess(ProcessInfoWindowTitles process)
        {
            // The prefix match is case-sensitive, and null titles are skipped.
            return process.AllWindowTitles.Any(wt => wt != null && wt.StartsWith(_visionWindowTitle));
        }
        private static bool _IsVisionProcessLoggedIn(ProcessInfoWindowTitles process)
        {
            return process.AllWindowTitles.Any(wt => wt != null && wt.StartsWith(_visionLoggedInTitle));
        }
        private static string _GetVisionExeFilePath()
        {
            return $@"{_visionDirectory}\{_visionProcessName}.exe";
        }

        /// <summary>
        /// The same failure is returned when the executable is missing, when it fails to launch,
        /// and when no instance appears in time.
        /// </summary>
        internal static Result _NotStartedFailResult()
        {
            return Result.Fail("Could not start Vision. Please start manually");
        }
    }

    /// <summary>
    /// Created only through the two factories. CreateSelected leaves the reason null, and
    /// CreateNoneSelected leaves the id null.
    /// </summary>
    public class VisionIdSelection
    {
        private VisionIdSelection(VisionId visionId, NoneSelectedReason? noneSelectedReason)
        {
            this.VisionId = visionId;
            this.NoneSelectedReason = noneSelectedReason;
        }

        public VisionId VisionId { get; }
        public NoneSelectedReason? NoneSelectedReason { get; }

        public static VisionIdSelection CreateSelected(VisionId visionId)
        {
            return new VisionIdSelection(visionId, null);
        }

        public static VisionIdSelection CreateNoneSelected(NoneSelectedReason reason)
        {
            return new VisionIdSelection(null, reason);
        }

    }
}
