/*
 * Detects the ALTATEC Web client on this machine and reports its state through ISystemCalls. Most
 * queries look up processes by one fixed name and test their window titles for the signed-in
 * heading or for sign-in and lock prefixes. The organisation CDB comes first from the last word of
 * signed-in window titles, then from a config file found next to the running exe or in known
 * search directories. RestartProcess kills the matching processes, starts the exe from the running
 * path or a known install location, and then polls window titles until the signed-in heading
 * appears.
 */
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace valviRel.SystemProvider.ALTATEC
{
	/// <summary>
	/// Every check is limited to ALTATEC processes belonging to the current user, except
	/// RestartProcess and the config-path lookup, which look across all users.
	/// </summary>
	public class AltatecDetectionHelper : IClincalSystemDetector
	{
		/// <summary>
		/// Process name passed to every ISystemCalls lookup in this class.
		/// </summary>
		private const string _altatecProcessName = "AltatecWeb";
		/// <summary>
		/// Titles are tested with ContainsSafe rather than a prefix check, so any title holding
		/// this text counts as a signed-in window.
		/// </summary>
		private const string _altatecExpectedWindowTitleStart = "ALTATEC Web Health Care System";
		private readonly ISystemCalls _systemCalls;
		private readonly AltatecSingleRaiseLogger _singleRaiseLogger;
		private readonly AltatecLocationHelper _altatecLocationHelper;
		public AltatecDetectionHelper(ISystemCalls systemCalls)
		{
			_systemCalls = systemCalls;
			_singleRaiseLogger = new AltatecSingleRaiseLogger(systemCalls);
			_altatecLocationHelper = new AltatecLocationHelper(systemCalls);
		}

		public bool IsAltatecRunning()
		{
			return _IsAltatecRunning();
		}
		public bool IsAltatecRunningAsAdmin()
		{
			return _systemCalls.IsProcessRunningInAdminForUserSafe(_altatecProcessName, $"Is Altatec Running in Admin");
		}
		public DateTime? GetProcessInstanceOpenTime()
		{
			var processes = _GetAltatecProcessesForUser();
			// Gives the earliest start time among the user's ALTATEC processes, or null when none are
			// found or none has a start time.
			return processes?.Select(x => x.StartTime).WhereNotNull().OrderBySafe().FirstOrDefaultStruct();
		}
		public bool IsSystemOpenAndLoggedInCurrentUser()
		{
			var processes = _GetAltatecProcessesForUser();
			// A null lookup result is treated the same as no processes.
			if (processes == null)
			{
				return false;
			}
			return processes.Value.Any(x => x.MainWindowTitle.ContainsSafe(_altatecExpectedWindowTitleStart));
		}
		public ImmutableArray<ProcessInfo> GetAltatecProcesses()
		{
			var processes = _GetAltatecProcessesForUser();
			return processes ?? ImmutableArray<ProcessInfo>.Empty;
		}
		public bool IsAltatecProcess(int processId)
		{
			var processes = _GetAltatecProcessesForUser();
			if (processes == null)
			{
				return false;
			}
			// Only the user's ALTATEC processes are compared, so an ALTATEC process of another
			// user with the same id gives false.
			return processes.Value.Select(x => x.Id).Any(x => x == processId);
		}
		public bool IsAltatecRunningAndNotSignedIn()
		{
			// The predicate is applied to window titles of the user's ALTATEC processes.
			return _systemCalls.IsProcessRunningForUserWithWindow(_altatecProcessName, _WindowTitleIndicatesUserNotSignedIn);
		}
		public bool IsAltatecRunningAndLocked()
		{
			return _systemCalls.IsProcessRunningForUserWithWindow(_altatecProcessName, _WindowTitleIndicatesLocked);
		}
		/// <summary>
		/// True when an ALTATEC window has an empty title and none of the user's windows shows the
		/// signed-in heading.
		/// </summary>
		public bool IsOpenWithEmptyWindowOnly()
		{
			return
				_systemCalls.IsProcessRunningForUserWithWindow(_altatecProcessName, string.Empty) &&
				!_systemCalls.IsProcessRunningForUserWithWindow(_altatecProcessName, title => title.ContainsSafe(_altatecExpectedWindowTitleStart));
		}
		public bool AreMultipleInstances()
		{
			// Counts only the current user's processes, so two users each running one instance
			// gives false.
			return _systemCalls.GetNumberOfProcessesForUser(_altatecProcessName) > 1;
		}
		public int GetAltatecInstanceCount()
		{
			return _systemCalls.GetNumberOfProcessesForUser(_altatecProcessName);
		}
		public IPrincipalSystemInstances GetProcessInstances()
		{
			var processes = _GetAltatecProcessesForUser();
			return PrincipalSystemInstances.FromProcessInfos(processes ?? ImmutableArray<ProcessInfo>.Empty);
		}
		/// <summary>
		/// Window titles take precedence over the config file. For example, windows giving [1234]
		/// and a config value of 5678 log the mismatch and return 1234. With no window CDBs the
		/// config value is returned, or null if that is also missing.
		/// </summary>
		public int? TryDetectAltatecCdbFromProcessWindowOrConfig()
		{
			var cdbsFromProcessWindows = _GetAltatecCdbsFromWindowTitleSafe();
			var cdbFromConfigFile = _TryGetCdbFromConfigFileSafe();
			if (cdbsFromProcessWindows.Any() && cdbFromConfigFile != null && !cdbsFromProcessWindows.Contains(cdbFromConfigFile.Value))
			{
				Log.Information("ALTATEC OrgId Detection consistency. ProcessWindows: {cdbsFromProcessWindows}. ConfigFile: {cdbFromConfigFile}", 
					cdbsFromProcessWindows, cdbFromConfigFile);
			}
			return (cdbsFromProcessWindows.FirstOrDefaultStruct() ?? cdbFromConfigFile);
		}
		public ImmutableList<int> TryDetectAltatecCdbsFromProcessWindow() => _GetAltatecCdbsFromWindowTitleSafe();
		public async Task<Result> RestartProcess()
		{
			var altatecProcessFilePath = _GetAltatecProcessFilePath();
			// The running process path is used only if that file exists on disk; otherwise the
			// first exe found at a known install location is used.
			var altatecExePath = !altatecProcessFilePath.IsNullOrEmpty()
				? altatecProcessFilePath
				: _altatecLocationHelper.TryFindAltatecExePathsFromKnownInstallLocation().FirstOrDefault();
			var existing = _systemCalls.GetProcessesByNameAllUsersSafe(_altatecProcessName);
			if (existing != null && existing.Value.Any())
			{
				// Each kill is wrapped separately, so a failure on one id does not stop the others
				// from being attempted.
				existing.Value.ForEach(x => PerformSafe.Action(() => _systemCalls.KillProcessesWithId(x.Id), $"Kill ALTATEC with id: {x.Id}"));

				var endKillWait = TimeSpan.FromSeconds(5);
				// Waits up to 5 seconds, with 5 attempts, for every killed process to exit; the
				// outcome is not checked and the start step follows anyway.
				await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () => existing.Value.All(x => _systemCalls.ProcessHasExitedSafe(x.Id)), endKillWait, (int)endKillWait.TotalSeconds);

			}
			// The kill step runs even when no exe path was found, so ALTATEC may be left closed and
			// the restart reported as failed.
			if (altatecExePath.IsNullOrEmpty())
			{
				return _GetRestartFailed();
			}
			var startProcessDetails = _systemCalls.StartProcessSafe("Start ALTATEC", altatecExePath);
			if (startProcessDetails == null)
			{
				return _GetRestartFailed();
			}

			// Polls for up to 2 minutes with 120 attempts and stops early once any title contains
			// the signed-in heading.
			var endWaitTime = TimeSpan.FromMinutes(2);
			int noneRunningCount = 0;
			int maxNoneRunningCount = 10;
			await TaskHelpers.TryPerformOnLoopFor(_systemCalls, () =>
			{
				var windowTitles = _systemCalls.GetWindowTitlesForUserProcessSafe(_altatecProcessName);
				if (windowTitles.None())
				{
					// After more than 10 checks in a row with no ALTATEC window, about 11 seconds,
					// polling gives up; seeing any window resets the count.
					noneRunningCount++;
					return noneRunningCount > maxNoneRunningCount;
				}
				noneRunningCount = 0;
				return windowTitles.Any(x => x?.ContainsSafe(_altatecExpectedWindowTitleStart) ?? false);
			}, endWaitTime, (int)endWaitTime.TotalSeconds);

			// Success depends only on an ALTATEC process running for the user, so a timed-out wait
			// with the client still at its sign-in window still succeeds.
			return _IsAltatecRunning()
				? Result.Succeed()
				: _GetRestartFailed();
		}
		public InitialRegistrationResult.ErrorType ErrorTypeForAltatecInstanceCount()
		{
			// Maps the user's instance count: 0 gives not running, exactly 1 gives not logged in,
			// and 2 or more gives multiple instances.
			switch (_systemCalls.GetNumberOfProcessesForUser(_altatecProcessName))
			{
				case 0:
					return InitialRegistrationResult.ErrorType.AltatecNotRunning;
				case 1:
					return InitialRegistrationResult.ErrorType.AltatecNotLoggedIn;
				default:
					return InitialRegistrationResult.ErrorType.AltatecMultipleInstances;
			}
		}
		public (bool detectedAnyInstances, bool detectedInstancesForCurrentUser, IPrincipalSystemInstances instances) DetectSystemOnMachine()
		{
			var processStopWatch = System.Diagnostics.Stopwatch.StartNew();
			var processes = _altatecLocationHelper.GetAltatecProcesses();
			processStopWatch.Stop();
			Log.Verbose("_altatecLocationHelper.GetAltatecProcesses took {elapsedMs} and returned {processCount} processes", processStopWatch.ElapsedMilliseconds, processes.Length);
			var processPaths = _altatecLocationHelper.GetAltatecProcessRunningLocations();

			var foundOnDiskPaths = _altatecLocationHelper.TryFindAltatecExePathsFromKnownInstallLocation();
			// Paths are lower-cased on both sides so that the comparison below ignores case.
			var lowerPaths = foundOnDiskPaths.ToImmutableHashSet(x => x.ToLower());

			// Warns only when ALTATEC is running and none of its running paths matches a known
			// install location.
			if(processPaths.Any() 
				&& processPaths.None(x => lowerPaths.Contains(x.ToLower()))
				)
			{
				const string template = "Altatec install location mismatch on process and expect file paths: {processPaths} {foundOnDiskPaths}";
				_singleRaiseLogger.LogWarning(template, template, processPaths, foundOnDiskPaths);
			}
			
			// The exe path is needed only to decide whether ALTATEC is installed when no process
			// is running.
			var filePath = foundOnDiskPaths.FirstOrDefault();
			// Tuple elements are positional: isOpen fills detectedAnyInstances and isInstalled
			// fills detectedInstancesForCurrentUser.
			return (
				isOpen: processes.Any(),
				isInstalled: processes.Any() || !string.IsNullOrEmpty(filePath),
				instances: PrincipalSystemInstances.FromProcessInfos(processes)
				);
		}
		/// <summary>
		/// A null return means registration can proceed, and with a mock system the checks are
		/// skipped. Otherwise the first failing check wins, in this order: missing CDB, not
		/// running, not signed in.
		/// </summary>
		public SystemProviderResult<RegistrationResult> GetPrincipalSystemShortCutRegistrationResult(IReadAppSettings appSettings)
		{
			if (appSettings.UseMockPrincipalSystem)
			{
				return null;
			}
			if (appSettings.OrganisationAltatecCDB == null)
			{
				return SystemProviderResult.Error<RegistrationResult>("No ALTATEC Web organisation CDB entered", MessageType.NoAltatecCdb);
			}
			if (!IsAltatecRunning())
			{
				return SystemProviderResult.Error<RegistrationResult>("ALTATEC Web is not running", MessageType.AltatecNotRunning);
			}
			if (IsAltatecRunningAndNotSignedIn())
			{
				// Not being signed in returns a NotReady result rather than an error.
				return SystemProviderResult.Create(RegistrationResult.NotReady(MessageType.AltatecNotSignedIn));
			}
			return null;
		}
		private int? _TryGetCdbFromConfigFileSafe()
		{
			// First looks in the directory of the running exe, which may belong to any user.
			var fromProcess = PerformSafe.Perform(() =>
			{
				var altatecFilePath = _GetAltatecProcessFilePath();
				if (altatecFilePath.IsNullOrEmpty()) return null;
				var altatecDirectoryArray = _systemCalls.DirectoryFromFilePath(altatecFilePath);
				return _TryExtractAltatecCdbFromConfig(ImmutableArray.Create(altatecDirectoryArray));
			}, $"Error getting Altatec Org cdb. Search from ALTATEC Process");
			if (fromProcess != null) return fromProcess;

			var fromKnownDirectories = _TryExtractAltatecCdbFromConfig(ALTATECConstants.AltatecExeSearchDirectories);
			if (fromKnownDirectories != null) return fromKnownDirectories;

			// This directory is only checked for existence so that its absence can be logged as a
			// warning; no config is read from it.
			var sdsDirectory = @"C:\ProgramData\SDS\";
			if(!_systemCalls.DirectoryExists(sdsDirectory))
			{
				const string template = "Error getting Altatec Org cdb. Directory not found: {altatecDirectory}";
				_singleRaiseLogger.LogWarning(template, template, sdsDirectory);
			}
			return null;
		}
		private string _GetAltatecProcessFilePath()
		{
			var processes = _systemCalls.GetProcessesByNameAllUsersSafe(_altatecProcessName);
			// Returns the first running location that is non-null and exists on disk, or null when
			// there is none.
			return processes?
				.Select(x => _systemCalls.GetProcessRunningLocationSafe(x))
				.FirstOrDefault(x => x != null && _systemCalls.FileExists(x));
		}

		private ImmutableList<int> _GetAltatecCdbsFromWindowTitleSafe()
		{
			var altatecCdbs = _systemCalls.GetWindowTitlesForUserProcessSafe(_altatecProcessName)
				.Where(x => x != null && x.ContainsSafe(_altatecExpectedWindowTitleStart))
				.Select(title =>
				{
					// The CDB is taken as the last space-separated word, so "ALTATEC Web Health
					// Care System 1234" gives 1234. A last word that is not a number gives null
					// and is dropped.
					var lastText = title.Split(' ').LastOrDefault();
					if (lastText == null) return null;
					return lastText.TryParseInt();
				});
			return altatecCdbs.FilterNotNullImmutableList();
		}

		private int? _TryExtractAltatecCdbFromConfig(ImmutableArray<string> directories)
		{
			// Distinct stops the same config file from being read twice when search directories
			// overlap; the first file that yields a number gives the result.
			return directories
				.SelectMany(dir => _altatecLocationHelper.TryFindAltatecConfigFromPath(dir))
				.Distinct()
				.Select(filePath =>
				{
					return PerformSafe.Perform(() =>
					{
						var data = _systemCalls.FileReadAllText(filePath);
						if (data.IsNullOrEmpty())
						{
							return null;
						}
						// Only the text between the first and second occurrence of the marker is
						// searched. For example, SpokeClusterReference="4321" gives 4321, and a
						// file without the marker gives null.
						var parts = Regex.Split(data, "SpokeClusterReference");
						if (parts.Length <= 1)
						{
							return null;
						}
						var match = RegexHelpers.GetFirstIntegerFromString(parts[1]);
						if (match == null)
						{
							return null;
						}
						return match.TryParseInt();
					}, "Extract cdb from Altatec config file");
				})
				.WhereNotNull()
				.FirstOrDefaultStruct();
		}
		private ImmutableArray<ProcessInfo>? _GetAltatecProcessesForUser()
		{
			return _systemCalls.GetProcessesByNameForUserSafe(_altatecProcessName);
		}
		private bool _IsAltatecRunning()
		{
			return _systemCalls.IsProcessRunningForUserSafe(_altatecProcessName, "Is Altatec Running");
		}
		private static bool _WindowTitleIndicatesUserNotSignedIn(string title)
		{
			// Null or empty titles never count as a sign-in prompt.
			if (title.IsNullOrEmpty())
			{
				return false;
			}
			// StartsWith(string) is case-sensitive and culture-sensitive, so these prefixes must
			// match exactly.
			return title.StartsWith("Authentication") ||
				title.StartsWith("Smartcard sign in") ||
				title.StartsWith("Your password should");
		}
		private static bool _WindowTitleIndicatesLocked(string title)
		{
			return !title.IsNullOrEmpty() && title.StartsWith("Locked");
		}

		/// <summary>
		/// Shared by every failure path of RestartProcess so that they all report the same message.
		/// </summary>
		internal static Result _GetRestartFailed()
		{
			return Result.Fail("Could not start ALTATEC. Please start manually");
		}
	}
}
