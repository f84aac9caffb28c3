/*
 * Finds SystmOne by taking processes named java and keeping those with a window title starting
 * with SystmOne or "#2:" to "#4: SystmOne". It then reports on them for the current user or for
 * all users. Detection also reads the install path from the local-machine registry and searches
 * the drives for a run file, so files on disk alone can count as present for the current user. The
 * short-circuit check turns what is running into a status in a fixed order. The restart path kills
 * every matching process, launches the run file and waits for a current-user instance. The only
 * mutable state is a flag that limits the location warning to one per helper instance.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Constants;
using Serilog;

namespace valviRel.SystemProvider.SystmOne;

public class SystmOneDetectionHelper : IClincalSystemDetector
{
    private const string _systmOneProcessName = "java";
    private const string _systmOneWindowTitle = "SystmOne";
    private const string _systmOneDirectory = "Apps";
    private const string _systmOneRegistryKey = @"SOFTWARE\WOW6432Node\TPP\SystmOne";

    private readonly ISystemCalls _systemCalls;
    /// <summary>
    /// Set once the location warning is logged and never reset, so repeated detection calls log it
    /// at most once.
    /// </summary>
    private bool _hasRaisedProcessLocationWarning;

    public SystmOneDetectionHelper(ISystemCalls systemCalls) { _systemCalls = systemCalls; }

    public DateTime? GetProcessInstanceOpenTime()
    {
        // Processes with no start time are dropped; the first of the sorted remaining times is
        // returned.
        var processTimes = _GetSystmOneProcessesCurrentUser().Select(x => x.StartTime).WhereNotNull().OrderBySafe();
        return processTimes.FirstOrDefaultStruct<DateTime>();
    }

    public (bool detectedAnyInstances, bool detectedInstancesForCurrentUser, IPrincipalSystemInstances instances)
        DetectSystemOnMachine()
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        var principalSystemProcesses = _GetSystmOneProcessesAllUsers();
        watch.Stop();
        Log.Verbose("_GetSystmOneProcessesAllUsers took {elapsedMs} and returned {processCount} processes", watch.ElapsedMilliseconds, principalSystemProcesses.Length);
        var runningPaths = _GetProcessPaths(principalSystemProcesses);
        var registryVersion = _GetSystmOneRegistryValue("Version");
        var registryPath = _GetSystmOneRegistryValue("Path");

        Log.Verbose("SystmOne registry information - Version: {version}, Path: {path}", registryVersion, registryPath);

        // The run file path is resolved even when the registry has no Path value, because the Apps
        // folders on each drive are still searched.
        var runFilePath = _GetSystmOneRunFilePath(registryPath);
        var systemFilesOnMachine = _systemCalls.FileExists(runFilePath);

        // Warns when SystmOne is running from paths that exist on disk but no run file was found
        // at the resolved location.
        if (runningPaths.Any() && !systemFilesOnMachine && !_hasRaisedProcessLocationWarning)
        {
            Log.Warning(
                "SystmOne executable not found at: {runFilePath}\nSystmOne detected running at:\n{runningPaths}"
                , runFilePath, runningPaths.ToJoinedWithNewline());

            _hasRaisedProcessLocationWarning = true;
        }

        // The first flag counts processes of any user. The second flag is also true when only the
        // run file exists: with nothing running but rungen.bat found, the result is (false, true,
        // …).
        return (!principalSystemProcesses.IsEmpty
                , !principalSystemProcesses.IsEmpty || systemFilesOnMachine
                , PrincipalSystemInstances.FromProcessInfos(principalSystemProcesses));
    }

    public SystmOneShortCircuitType? GetShortCircuitRegistrationType()
    {
        var principalSystemProcesses = _GetSystmOneProcessesAllUsers();

        // Checks run in order and the first match wins. A process of another user gives the second
        // status even when the current user also has one. A null result means none of the four
        // cases applied.
        if (principalSystemProcesses.None(x => x.IsCurrentUserProcess)) return SystmOneShortCircuitType.SystmOneNotOpen;

        if (principalSystemProcesses.Any(x => !x.IsCurrentUserProcess)) return SystmOneShortCircuitType.SystmOneOtherUserHasOpen;

        if (principalSystemProcesses.None(_IsSystmOneProcessInstanceWhichCanBeConnectedViaApi)) return SystmOneShortCircuitType.SystmOneCannotConnectToCurrentInstance;

        if (principalSystemProcesses.None(_IsSystmOneProcessLoggedIn)) return SystmOneShortCircuitType.SystmOneWaitingLogin;

        return null;
    }

    public async Task<Result> RestartProcess()
    {
        var existing = _GetSystmOneProcessesAllUsers();

        if (existing.Any())
        {
            existing.ForEach(x => PerformSafe.Action(() => _systemCalls.KillProcessesWithId(x.Id), $"Kill SystmOne with id: {x.Id}"));
            TimeSpan allowTimeToExit = TimeSpan.FromSeconds(5);
            // Passes a 5-second window and 5 (its whole seconds) to the loop helper. Its result is
            // ignored, so the start below is attempted whatever the exit state.
            await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () => existing.All(x => _systemCalls.ProcessHasExitedSafe(x.Id)), allowTimeToExit, (int)allowTimeToExit.TotalSeconds);
        }

        var registryPath = _GetSystmOneRegistryValue("Path");
        var runFilePath = _GetSystmOneRunFilePath(registryPath);

        if (!_systemCalls.FileExists(runFilePath))
        {
            return _FailResult();
        }

        var process = _systemCalls.StartProcessSafe("Start SystmOne", runFilePath);

        if (process == null)
        {
            return _FailResult();
        }

        TimeSpan maxDuration = TimeSpan.FromMinutes(2);
        // Same helper, given 2 minutes and 120, with the condition that a current-user SystmOne
        // window appears. The outcome is checked again on the next line because the helper's
        // result is ignored.
        await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () => _GetSystmOneProcessesCurrentUser().Any(), maxDuration, (int) maxDuration.TotalSeconds);

        return _GetSystmOneProcessesCurrentUser().Any() ? Result.Succeed() : _FailResult();

        static Result _FailResult() => Result.Fail("Could not start SystmOne. Please start manually");
    }

    public bool IsSystemOpenAndLoggedInCurrentUser() => _GetSystmOneProcessesCurrentUser().Any(_IsSystmOneProcessLoggedIn);

    public int GetSystmOneInstanceCount() => _GetSystmOneProcessesCurrentUser().Length;

    public IPrincipalSystemInstances GetProcessInstances() => PrincipalSystemInstances.FromProcessInfos(_GetSystmOneProcessesCurrentUser());

    private ImmutableArray<ProcessInfoWindowTitles> _GetSystmOneProcessesCurrentUser() => _systemCalls.GetProcessesByNameForUserSafe(_systmOneProcessName).Pipe(_FindSystmOneProcesses);

    private ImmutableArray<ProcessInfoWindowTitles> _GetSystmOneProcessesAllUsers() => _systemCalls.GetProcessesByNameAllUsersSafe(_systmOneProcessName).Pipe(_FindSystmOneProcesses);

    /// <summary>
    /// A null process list from the system call is treated as empty.
    /// </summary>
    private ImmutableArray<ProcessInfoWindowTitles> _FindSystmOneProcesses(ImmutableArray<ProcessInfo>? processes) => _FilterToSystmOneProcesses(processes ?? []);

    /// <summary>
    /// Running locations that are null or are not existing files are dropped.
    /// </summary>
    private ImmutableArray<string> _GetProcessPaths(ImmutableArray<ProcessInfoWindowTitles> processes) => processes.Select(x => _systemCalls.GetProcessRunningLocationSafe(x)!).FilterToImmutableArray(x => x != null && _systemCalls.FileExists(x));

    private ImmutableArray<ProcessInfoWindowTitles> _FilterToSystmOneProcesses(ImmutableArray<ProcessInfo> processes) => _systemCalls.GetWindowTitlesForProcessesSafe(processes).Match(whenSome: xs => xs.FilterToImmutableArray(_IsSystmOneProcess), whenNone: () => []);

    /// <summary>
    /// Only the plain prefix and the #2 to #4 numbered forms are accepted; any other title is
    /// excluded.
    /// </summary>
    private static bool _IsSystmOneProcess(ProcessInfoWindowTitles process) => process.AllWindowTitles.Any(wt => wt is not null && (wt.StartsWith(_systmOneWindowTitle) || wt.StartsWith("#2: SystmOne") || wt.StartsWith("#3: SystmOne") || wt.StartsWith("#4: SystmOne")));

    /// <summary>
    /// Only titles starting with SystmOne itself pass, so a process seen only through a "#n:
    /// SystmOne" title fails this check.
    /// </summary>
    private static bool _IsSystmOneProcessInstanceWhichCanBeConnectedViaApi(ProcessInfoWindowTitles process) => process.AllWindowTitles.Any(wt => wt is not null && wt.StartsWith(_systmOneWindowTitle));

    /// <summary>
    /// Logged in is read from the title: it must start with SystmOne and contain a colon anywhere.
    /// </summary>
    private static bool _IsSystmOneProcessLoggedIn(ProcessInfoWindowTitles process) => process.AllWindowTitles.Any(wt => wt is not null && wt.StartsWith(_systmOneWindowTitle) && wt.Contains(":"));

    private string _GetSystmOneRunFilePath(string registryPath)
    {
        // Falls back to C:\ and D:\ when drive names are null or empty.
        var locations = _systemCalls.GetDriveNamesSafe() is { } roots && roots.Any() ? roots : ["C:\\", "D:\\"];
        var systemDirectories = locations.ToImmutableArray(x => _CombinePaths(x, _systmOneDirectory));

        // The registry path goes first so it is preferred. Nulls and duplicates are removed, then
        // each root is combined with every preference directory name.
        var allPaths = systemDirectories.Insert(0, registryPath).WhereNotNull().Distinct()
                                        .ToImmutableArrayMany(start => SystmOneConstants.SystmOnePreferenceDirectoryNames
                                                                                        .Select(dir => _CombinePaths(start, dir)));

        // The first candidate holding systmone.jaz wins. Otherwise the first candidate is used,
        // which is the registry path when it is present. For example, with no registry value and
        // only drive C:\, the result is C:\Apps\ plus the first preference name plus \rungen.bat.
        var dir = allPaths.FirstOrDefault(dir => _systemCalls.FileExists(dir + @"\systmone.jaz")) ?? allPaths[0];

        return dir + @"\rungen.bat";
    }

    private string _GetSystmOneRegistryValue(string keyName) => _systemCalls.ReadLocalMachineStringValueSafe(_systmOneRegistryKey, keyName);

    /// <summary>
    /// Any doubled backslash in the combined path is collapsed to one.
    /// </summary>
    private string _CombinePaths(string path1, string path2) => _systemCalls.PathCombine(path1, path2).Replace(@"\\", @"\");
}
