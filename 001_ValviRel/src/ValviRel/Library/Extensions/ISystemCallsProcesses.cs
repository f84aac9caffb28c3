namespace Valvirel.Library.Extensions
{
    using System;
    using System.Collections.Immutable;

    /// <summary>
    /// Declares process queries and control for the current user or for all users: finding,
    /// starting, closing and killing processes, and reading their windows, paths and command lines.
    /// It also reports memory and resource use. Most methods take a process name; the rest take a
    /// ProcessInfo or a process id.
    /// </summary>
    public interface ISystemCallsProcesses
    {
        string ExecutingAssemblyDirectory { get; }

        bool IsProcessRunningForUser(string processName);

        bool IsAnyProcessRunningWithAdminForUser(string processName);

        /// <summary>
        /// optionalNameCheck defaults to null, so no name is checked unless one is given.
        /// </summary>
        bool ProcessHasExited(int processId, string optionalNameCheck = null);

        /// <summary>
        /// Matches a window title given as a string; the next overload takes a predicate for custom
        /// matching.
        /// </summary>
        bool IsProcessRunningForUserWithWindow(
            string processName,
            string windowTitle);
        
        bool IsProcessRunningForUserWithWindow(
            string processName,
            Func<string, bool> fnMatchesWindowTitle);

        bool IsDebugConfigurationOrDebuggerAttached();

        ProcessInfo GetCurrentProcessInfo();

        int GetNumberOfProcessesForUser(string processName);

        ImmutableArray<ProcessInfo> GetProcessesByNameAllUsers(string processName);

        ImmutableArray<ProcessInfo> GetProcessesByNameForUser(string processName);

        bool ProcessCloseMainWindow(int processId);

        /// <summary>
        /// One of two ways to read an executable path from a ProcessInfo, through P/Invoke; the
        /// next uses a management object.
        /// </summary>
        string GetExecutablePathPInvoke(ProcessInfo process);

        string GetExecutablePathManagementObject(ProcessInfo process);

        string GetCommandLineLaunchArgsForProcess(ProcessInfo process);

        ImmutableArray<string> GetWindowTitlesForUserProcess(string processName);

        /// <summary>
        /// Takes the OutOfMemoryException being handled and returns a memory report for the current
        /// process.
        /// </summary>
        ProcessMemoryReport GetOutOfMemoryReportForCurrentProcess(
            OutOfMemoryException exception);

        Valvirel.Desktop.PublicDto.MachineAndProcessResourceReport GetMachineAndProcessResourceReport();

        ProcessDataSet GetProcessesForUserDataSet(string processName);

        /// <summary>
        /// Exe path or null if info not available or an administrator is running the process
        /// </summary>
        /// <returns></returns>
        string GetCurrentProcessFilePath();

        /// <summary>
        /// Only checks for another instances of running processes running as the same user with the same executable path
        /// </summary>
        bool IsAnotherInstanceAlreadyRunning();

        void CloseProcessesWithId(int processId);

        void KillProcessesWithId(int processId);

        /// <summary>
        /// The wait limit is given in milliseconds, and the result is a bool.
        /// </summary>
        bool KillProcessesForUserWithName(string processName, int totalWaitLimitMs);

        /// <summary>
        /// Only filePath is required; the defaults give no arguments, no elevation and a visible
        /// window.
        /// </summary>
        ProcessInfo StartProcess(
            string filePath,
            string arguments = null,
            bool runAsAdmin = false,
            bool useHiddenWindow = false);

        ImmutableArray<ProcessInfo> GetProcessesLockingFile(string filePath);

        /// <summary>
        /// Returns a nullable array, so callers must handle null as well as an empty result.
        /// </summary>
        ImmutableArray<ProcessInfoWindowTitles>? GetWindowTitlesForProcessesSafe(
            ImmutableArray<ProcessInfo> processes);

        long GetProcessMemoryInBytes(int processId);

        void CompactLargeObjectHeapOnce();

        ImmutableArray<string> GetMicrophoneNames();
    }
}
