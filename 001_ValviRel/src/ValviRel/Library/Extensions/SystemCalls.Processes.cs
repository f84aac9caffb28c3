using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Services;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Processes, their windows and the clipboard. "For user" means processes in the current
    /// process's Windows session, which on a terminal server is the current user's.
    /// </summary>
    public partial class SystemCalls
    {
        // One key per running program, so process data sets from the same instance can be grouped.
        private static readonly Guid _applicationInstanceKey = Guid.NewGuid();

        public string ExecutingAssemblyDirectory => ExecutingAssemblyDirectoryStatic;

        /// <summary>
        /// For code that runs before any SystemCalls is made, such as the WebView2 loader set-up.
        /// </summary>
        public static string ExecutingAssemblyDirectoryStatic => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public bool IsProcessRunningForUser(string processName) => GetProcessesByNameForUser(processName).Any();

        public bool IsAnyProcessRunningWithAdminForUser(string processName) =>
            _GetProcessesForUser(processName).Any(_IsElevated);

        public bool ProcessHasExited(int processId, string optionalNameCheck = null)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                // No process has this id any more.
                return true;
            }

            using (process)
            {
                // The id was reused by another program, so the one asked about has exited.
                if (optionalNameCheck != null && !string.Equals(process.ProcessName, optionalNameCheck, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return process.HasExited;
            }
        }

        public bool IsProcessRunningForUserWithWindow(string processName, string windowTitle) =>
            IsProcessRunningForUserWithWindow(processName, title => title == windowTitle);

        public bool IsProcessRunningForUserWithWindow(string processName, Func<string, bool> fnMatchesWindowTitle) =>
            GetWindowTitlesForUserProcess(processName).Any(fnMatchesWindowTitle);

        public bool IsDebugConfigurationOrDebuggerAttached()
        {
#if DEBUG
            return true;
#else
            return Debugger.IsAttached;
#endif
        }

        public ProcessInfo GetCurrentProcessInfo() => _ToProcessInfo(Process.GetCurrentProcess(), true);

        public int GetNumberOfProcessesForUser(string processName) => GetProcessesByNameForUser(processName).Length;

        public ImmutableArray<ProcessInfo> GetProcessesByNameAllUsers(string processName) =>
            Process.GetProcessesByName(processName).Select(x => _ToProcessInfo(x, _IsCurrentUserProcess(x))).ToImmutableArray();

        public ImmutableArray<ProcessInfo> GetProcessesByNameForUser(string processName) =>
            _GetProcessesForUser(processName).Select(x => _ToProcessInfo(x, true)).ToImmutableArray();

        public bool ProcessCloseMainWindow(int processId)
        {
            using (var process = Process.GetProcessById(processId))
            {
                return process.CloseMainWindow();
            }
        }

        public string GetExecutablePathPInvoke(ProcessInfo process)
        {
            var handle = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception();
            }

            try
            {
                var buffer = new StringBuilder(1024);
                var size = buffer.Capacity;
                return NativeMethods.QueryFullProcessImageName(handle, 0, buffer, ref size) ? buffer.ToString() : null;
            }
            finally
            {
                NativeMethods.CloseHandle(handle);
            }
        }

        public string GetExecutablePathManagementObject(ProcessInfo process) =>
            _QueryWmiFirst($"SELECT ExecutablePath FROM Win32_Process WHERE ProcessId = {process.Id}")?["ExecutablePath"] as string;

        public string GetCommandLineLaunchArgsForProcess(ProcessInfo process) =>
            _QueryWmiFirst($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {process.Id}")?["CommandLine"] as string;

        public ImmutableArray<string> GetWindowTitlesForUserProcess(string processName) =>
            _GetWindowTitles(_GetProcessesForUser(processName).Select(x => x.Id).ToImmutableHashSet());

        public ProcessMemoryReport GetOutOfMemoryReportForCurrentProcess(OutOfMemoryException exception)
        {
            using (var process = Process.GetCurrentProcess())
            {
                var span = DateTime.Now - process.StartTime;
                return new ProcessMemoryReport(
                    "Out of memory",
                    Environment.ProcessorCount,
                    span,
                    span.ToString(@"d\.hh\:mm\:ss"),
                    _ToMb(process.WorkingSet64),
                    _ToMb(process.PeakWorkingSet64),
                    _PrivateWorkingSetMb(process),
                    process.Threads.Count,
                    exception?.ToString());
            }
        }

        public MachineAndProcessResourceReport GetMachineAndProcessResourceReport()
        {
            // Win32_OperatingSystem gives its memory figures in kilobytes.
            var os = _QueryWmiFirst("SELECT TotalVisibleMemorySize, FreePhysicalMemory, TotalVirtualMemorySize, FreeVirtualMemory FROM Win32_OperatingSystem");
            int? KbToMb(string name) => os?[name] == null ? null : (int)(Convert.ToInt64(os[name]) / 1024);

            using (var process = Process.GetCurrentProcess())
            {
                return new MachineAndProcessResourceReport
                {
                    MachineProcessorCount = Environment.ProcessorCount,
                    MachineTotalVisibleMemoryMb = KbToMb("TotalVisibleMemorySize"),
                    MachineFreePhysicalMemoryMb = KbToMb("FreePhysicalMemory"),
                    MachineTotalVirtualMemoryMb = KbToMb("TotalVirtualMemorySize"),
                    MachineFreeVirtualMemoryMb = KbToMb("FreeVirtualMemory"),
                    ProcessThreadCount = process.Threads.Count,
                    ProcessMemoryWorkingSetMb = _ToMb(process.WorkingSet64),
                    ProcessMemoryPeakWorkingSetMb = _ToMb(process.PeakWorkingSet64),
                    ProcessMemoryPrivateWorkingSetMb = _PrivateWorkingSetMb(process),
                };
            }
        }

        public ProcessDataSet GetProcessesForUserDataSet(string processName) =>
            new ProcessDataSet
            {
                Id = Guid.NewGuid(),
                ApplicationInstanceKey = _applicationInstanceKey,
                UserName = CurrentWindowsUserName(),
                CurrentTime = DateTimeNow,
                ProcessData = _GetProcessesForUser(processName).Select(_ToProcessData).ToImmutableArray(),
            };

        public string GetCurrentProcessFilePath()
        {
            try
            {
                using (var process = Process.GetCurrentProcess())
                {
                    return process.MainModule?.FileName;
                }
            }
            catch (Win32Exception)
            {
                return null;
            }
        }

        public bool IsAnotherInstanceAlreadyRunning()
        {
            var current = GetCurrentProcessInfo();
            var currentPath = GetCurrentProcessFilePath();
            return GetProcessesByNameForUser(current.ProcessName)
                .Where(x => x.Id != current.Id)
                .Any(x => string.Equals(this.GetProcessRunningLocationSafe(x), currentPath, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Asks the process to close through its main window; KillProcessesWithId ends it.
        /// </summary>
        public void CloseProcessesWithId(int processId) => ProcessCloseMainWindow(processId);

        public void KillProcessesWithId(int processId)
        {
            using (var process = Process.GetProcessById(processId))
            {
                process.Kill();
            }
        }

        public bool KillProcessesForUserWithName(string processName, int totalWaitLimitMs) => throw new NotImplementedException();

        public ProcessInfo StartProcess(string filePath, string arguments = null, bool runAsAdmin = false, bool useHiddenWindow = false)
        {
            var startInfo = new ProcessStartInfo(filePath, arguments ?? string.Empty)
            {
                // Elevation goes through the shell's "runas" verb.
                UseShellExecute = true,
                Verb = runAsAdmin ? "runas" : string.Empty,
                WindowStyle = useHiddenWindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal,
                CreateNoWindow = useHiddenWindow,
            };
            var process = Process.Start(startInfo);
            return process == null ? null : _ToProcessInfo(process, true);
        }

        public ImmutableArray<ProcessInfo> GetProcessesLockingFile(string filePath) =>
            FileLockHelper.WhoIsLockingSafe(filePath).Select(x => _ToProcessInfo(x, _IsCurrentUserProcess(x))).ToImmutableArray();

        public ImmutableArray<ProcessInfoWindowTitles>? GetWindowTitlesForProcessesSafe(ImmutableArray<ProcessInfo> processes)
        {
            try
            {
                return processes.Select(x => ProcessInfoWindowTitles.CreateFromInfo(x, _GetWindowTitles(ImmutableHashSet.Create(x.Id)))).ToImmutableArray();
            }
            catch (Exception e)
            {
                Serilog.Log.Warning(e, "Could not get window titles for processes");
                return null;
            }
        }

        public long GetProcessMemoryInBytes(int processId)
        {
            using (var process = Process.GetProcessById(processId))
            {
                return process.PrivateMemorySize64;
            }
        }

        /// <summary>
        /// Compacts the large object heap on the next full collection, which is forced here.
        /// </summary>
        public void CompactLargeObjectHeapOnce()
        {
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        public ImmutableArray<string> GetMicrophoneNames() =>
            Enumerable.Range(0, NAudio.Wave.WaveIn.DeviceCount)
                .Select(x => NAudio.Wave.WaveIn.GetCapabilities(x).ProductName)
                .ToImmutableArray();

        #region Windows

        public void MinimizeProcessWindow(int processId) => throw new NotImplementedException();

        public void MaximizeProcessWindow(int processId) => throw new NotImplementedException();

        public void RestoreProcessWindow(int processId) => throw new NotImplementedException();

        #endregion

        #region Clipboard

        /// <summary>
        /// Puts the text on the clipboard and sends Ctrl+V to the window that has the focus. The
        /// clipboard needs a single-threaded apartment, so the work runs on a thread of its own.
        /// </summary>
        public bool PasteTextUsingClipboard(string text)
        {
            var success = false;
            var thread = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetText(text);
                    System.Windows.Forms.SendKeys.SendWait("^v");
                    success = true;
                }
                catch (Exception e)
                {
                    Serilog.Log.Warning(e, "Could not paste text using the clipboard");
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return success;
        }

        #endregion

        private static Process[] _GetProcessesForUser(string processName) =>
            Process.GetProcessesByName(processName).Where(_IsCurrentUserProcess).ToArray();

        private static bool _IsCurrentUserProcess(Process process)
        {
            using (var current = Process.GetCurrentProcess())
            {
                // A process that exits while the list is read has no session any more.
                return _TryGetStruct(() => process.SessionId) == current.SessionId;
            }
        }

        /// <summary>
        /// A process of this session whose token cannot be opened runs with rights above ours.
        /// </summary>
        private static bool _IsElevated(Process process)
        {
            try
            {
                if (!NativeMethods.OpenProcessToken(process.Handle, NativeMethods.TOKEN_QUERY, out var token))
                {
                    return true;
                }

                try
                {
                    return NativeMethods.GetTokenInformation(token, NativeMethods.TokenElevation, out var elevation, sizeof(int), out _) && elevation != 0;
                }
                finally
                {
                    NativeMethods.CloseHandle(token);
                }
            }
            catch (Win32Exception)
            {
                return true;
            }
        }

        private static ProcessInfo _ToProcessInfo(Process process, bool isCurrentUserProcess) =>
            new ProcessInfo(
                process.Id,
                // A short-lived process may have exited already, leaving its name unreadable.
                _TryGet(() => process.ProcessName),
                _TryGet(() => process.MainWindowTitle),
                _TryGetStruct(() => process.StartTime),
                () => _TryGetStruct(() => process.HasExited ? process.ExitCode : (int?)null),
                isCurrentUserProcess);

        /// <summary>
        /// Visible top-level windows owned by the given processes, including ones with an empty title.
        /// </summary>
        private static ImmutableArray<string> _GetWindowTitles(ImmutableHashSet<int> processIds)
        {
            var titles = ImmutableArray.CreateBuilder<string>();
            NativeMethods.EnumWindows((hWnd, _) =>
            {
                NativeMethods.GetWindowThreadProcessId(hWnd, out var processId);
                if (processIds.Contains((int)processId) && NativeMethods.IsWindowVisible(hWnd))
                {
                    var buffer = new StringBuilder(NativeMethods.GetWindowTextLength(hWnd) + 1);
                    NativeMethods.GetWindowText(hWnd, buffer, buffer.Capacity);
                    titles.Add(buffer.ToString());
                }

                return true;
            }, IntPtr.Zero);
            return titles.ToImmutable();
        }

        private static int _ToMb(long bytes) => (int)(bytes / 1024 / 1024);

        /// <summary>
        /// Null when the machine's performance counters cannot be read, so the rest of a report is
        /// still sent.
        /// </summary>
        private static int? _PrivateWorkingSetMb(Process process) =>
            _TryGetStruct(() =>
            {
                using (var counter = new PerformanceCounter("Process", "Working Set - Private", process.ProcessName, true))
                {
                    return _ToMb(counter.RawValue);
                }
            });

        private static ProcessData _ToProcessData(Process x) =>
            new ProcessData
            {
                EnableRaisingEvents = _TryGetStruct(() => x.EnableRaisingEvents),
                HasExited = _TryGetStruct(() => x.HasExited),
                PriorityBoostEnabled = _TryGetStruct(() => x.PriorityBoostEnabled),
                Responding = _TryGetStruct(() => x.Responding),
                ExitTime = _TryGetStruct(() => x.ExitTime),
                StartTime = _TryGetStruct(() => x.StartTime),
                BasePriority = _TryGetStruct(() => x.BasePriority),
                ExitCode = _TryGetStruct(() => x.ExitCode),
                HandleCount = _TryGetStruct(() => x.HandleCount),
                Id = x.Id,
                SessionId = _TryGetStruct(() => x.SessionId),
                Handle = _TryGetStruct(() => x.Handle.ToInt64()),
                MainWindowHandle = _TryGetStruct(() => x.MainWindowHandle.ToInt64()),
                MaxWorkingSet = _TryGetStruct(() => x.MaxWorkingSet.ToInt64()),
                MinWorkingSet = _TryGetStruct(() => x.MinWorkingSet.ToInt64()),
                ProcessorAffinity = _TryGetStruct(() => x.ProcessorAffinity.ToInt64()),
                NonpagedSystemMemorySize64 = _TryGetStruct(() => x.NonpagedSystemMemorySize64),
                PagedMemorySize64 = _TryGetStruct(() => x.PagedMemorySize64),
                PagedSystemMemorySize64 = _TryGetStruct(() => x.PagedSystemMemorySize64),
                PeakPagedMemorySize64 = _TryGetStruct(() => x.PeakPagedMemorySize64),
                PeakVirtualMemorySize64 = _TryGetStruct(() => x.PeakVirtualMemorySize64),
                PeakWorkingSet64 = _TryGetStruct(() => x.PeakWorkingSet64),
                PrivateMemorySize64 = _TryGetStruct(() => x.PrivateMemorySize64),
                VirtualMemorySize64 = _TryGetStruct(() => x.VirtualMemorySize64),
                WorkingSet64 = _TryGetStruct(() => x.WorkingSet64),
                MainModule = _TryGet(() => x.MainModule?.FileName),
                Modules = _TryGet(() => x.Modules.Cast<ProcessModule>().Select(m => m.FileName).ToArray()),
                PriorityClass = _TryGet(() => x.PriorityClass.ToString()),
                StartInfo = _TryGet(() => _ToStartInfoData(x.StartInfo)),
                Threads = _TryGetStruct(() => x.Threads.Cast<ProcessThread>().Select(_ToThreadData).ToImmutableArray()) ?? default,
                MachineName = _TryGet(() => x.MachineName),
                MainWindowTitle = _TryGet(() => x.MainWindowTitle),
                ProcessName = _TryGet(() => x.ProcessName),
                PrivilegedProcessorTime = _TryGetStruct(() => x.PrivilegedProcessorTime),
                TotalProcessorTime = _TryGetStruct(() => x.TotalProcessorTime),
                UserProcessorTime = _TryGetStruct(() => x.UserProcessorTime),
            };

        private static ProcessStartInfoData _ToStartInfoData(ProcessStartInfo x) =>
            new ProcessStartInfoData
            {
                EnvironmentVariables = x.EnvironmentVariables.Keys.Cast<string>()
                    .Select(k => new System.Collections.Generic.KeyValuePair<string, string>(k, x.EnvironmentVariables[k])).ToImmutableArray(),
                Verbs = _TryGet(() => x.Verbs),
                WorkingDirectory = x.WorkingDirectory,
                Verb = x.Verb,
                UserName = x.UserName,
                FileName = x.FileName,
                Domain = x.Domain,
                Arguments = x.Arguments,
                Password = x.PasswordInClearText,
                WindowStyle = x.WindowStyle.ToString(),
                ErrorDialogParentHandle = x.ErrorDialogParentHandle.ToInt64(),
                Environment = x.Environment.ToImmutableArray(),
                StandardOutputEncoding = x.StandardOutputEncoding?.WebName,
                StandardErrorEncoding = x.StandardErrorEncoding?.WebName,
                UseShellExecute = x.UseShellExecute,
                RedirectStandardOutput = x.RedirectStandardOutput,
                RedirectStandardInput = x.RedirectStandardInput,
                RedirectStandardError = x.RedirectStandardError,
                LoadUserProfile = x.LoadUserProfile,
                ErrorDialog = x.ErrorDialog,
                CreateNoWindow = x.CreateNoWindow,
            };

        private static ProcessThreadData _ToThreadData(ProcessThread x) =>
            new ProcessThreadData
            {
                BasePriority = _TryGetStruct(() => x.BasePriority),
                CurrentPriority = _TryGetStruct(() => x.CurrentPriority),
                Id = _TryGetStruct(() => x.Id),
                PriorityBoostEnabled = _TryGetStruct(() => x.PriorityBoostEnabled),
                PriorityLevel = _TryGet(() => x.PriorityLevel.ToString()),
                PrivilegedProcessorTime = _TryGetStruct(() => x.PrivilegedProcessorTime),
                StartAddress = _TryGetStruct(() => x.StartAddress.ToInt64()),
                StartTime = _TryGetStruct(() => x.StartTime),
                ThreadState = _TryGet(() => x.ThreadState.ToString()),
                TotalProcessorTime = _TryGetStruct(() => x.TotalProcessorTime),
                UserProcessorTime = _TryGetStruct(() => x.UserProcessorTime),
                // The wait reason is only defined while the thread waits.
                WaitReason = _TryGet(() => x.WaitReason.ToString()),
            };

        /// <summary>
        /// Process values throw once the process has exited or when access is denied; such a value
        /// is left null.
        /// </summary>
        private static T _TryGet<T>(Func<T> fnGet) where T : class
        {
            try
            {
                return fnGet();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static T? _TryGetStruct<T>(Func<T> fnGet) where T : struct
        {
            try
            {
                return fnGet();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static T? _TryGetStruct<T>(Func<T?> fnGet) where T : struct
        {
            try
            {
                return fnGet();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
