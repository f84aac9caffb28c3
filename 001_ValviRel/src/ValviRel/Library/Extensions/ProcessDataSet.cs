/*
 * Plain mutable classes for a snapshot of running processes. Each snapshot holds an id, an
 * application instance key, a user name, a time and one entry per process. Each process entry
 * holds its start settings and its threads. Almost every value is nullable or a string, so a field
 * that could not be read can simply be left unset. Enum-like values such as priority, state and
 * window style are stored as strings.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public class ProcessDataSet
    {
        public Guid Id { get; set; }
        public Guid ApplicationInstanceKey { get; set; }
        public string UserName { get; set; }
        public DateTime CurrentTime { get; set; }
        /// <summary>
        /// An ImmutableArray that is never assigned stays in its default state. Enumerating it then
        /// throws, so whoever fills this object should always set it.
        /// </summary>
        public ImmutableArray<ProcessData> ProcessData { get; set; }
    }

    /// <summary>
    /// Figures for one process. Times, memory sizes, handles and counts are nullable, so a missing
    /// reading shows up as null rather than zero.
    /// </summary>
    public class ProcessData
    {
        public bool? EnableRaisingEvents { get; set; }
        public bool? HasExited { get; set; }
        public bool? PriorityBoostEnabled { get; set; }
        public bool? Responding { get; set; }
        public DateTime? ExitTime { get; set; }
        public DateTime? StartTime { get; set; }
        public int? BasePriority { get; set; }
        public int? ExitCode { get; set; }
        public int? HandleCount { get; set; }
        public int? Id { get; set; }
        public int? SessionId { get; set; }
        /// <summary>
        /// Handles and processor affinity are stored as long numbers, not as platform handle types.
        /// </summary>
        public long? Handle { get; set; }
        public long? MainWindowHandle { get; set; }
        public long? MaxWorkingSet { get; set; }
        public long? MinWorkingSet { get; set; }
        public long? ProcessorAffinity { get; set; }
        public long? NonpagedSystemMemorySize64 { get; set; }
        public long? PagedMemorySize64 { get; set; }
        public long? PagedSystemMemorySize64 { get; set; }
        public long? PeakPagedMemorySize64 { get; set; }
        public long? PeakVirtualMemorySize64 { get; set; }
        public long? PeakWorkingSet64 { get; set; }
        public long? PrivateMemorySize64 { get; set; }
        public long? VirtualMemorySize64 { get; set; }
        public long? WorkingSet64 { get; set; }
        public string MainModule { get; set; }
        /// <summary>
        /// Modules are kept only as strings, one per module.
        /// </summary>
        public string[] Modules { get; set; }
        public string PriorityClass { get; set; }
        public ProcessStartInfoData StartInfo { get; set; }
        /// <summary>
        /// Like ProcessData on the snapshot, this array must be assigned or left in the default
        /// state that throws on enumeration.
        /// </summary>
        public ImmutableArray<ProcessThreadData> Threads { get; set; }
        public string MachineName { get; set; }
        public string MainWindowTitle { get; set; }
        public string ProcessName { get; set; }
        public TimeSpan? PrivilegedProcessorTime { get; set; }
        public TimeSpan? TotalProcessorTime { get; set; }
        public TimeSpan? UserProcessorTime { get; set; }
    }

    /// <summary>
    /// Launch settings for a process. Environment entries are kept as string key/value pairs, and
    /// encodings and window style are kept as strings.
    /// </summary>
    public class ProcessStartInfoData
    {
        public ImmutableArray<System.Collections.Generic.KeyValuePair<string, string>> EnvironmentVariables { get; set; }
        public string[] Verbs { get; set; }
        public string WorkingDirectory { get; set; }
        public string Verb { get; set; }
        public string UserName { get; set; }
        public string FileName { get; set; }
        public string Domain { get; set; }
        public string Arguments { get; set; }
        public string Password { get; set; }
        public string WindowStyle { get; set; }
        public long? ErrorDialogParentHandle { get; set; }
        public ImmutableArray<System.Collections.Generic.KeyValuePair<string, string>> Environment { get; set; }
        public string StandardOutputEncoding { get; set; }
        public string StandardErrorEncoding { get; set; }
        public bool? UseShellExecute { get; set; }
        public bool? RedirectStandardOutput { get; set; }
        public bool? RedirectStandardInput { get; set; }
        public bool? RedirectStandardError { get; set; }
        public bool? LoadUserProfile { get; set; }
        public bool? ErrorDialog { get; set; }
        public bool? CreateNoWindow { get; set; }
    }

    /// <summary>
    /// Figures for one thread of a process. Priority level, state and wait reason are strings, and
    /// the start address is a long.
    /// </summary>
    public class ProcessThreadData
    {
        public int? BasePriority { get; set; }
        public int? CurrentPriority { get; set; }
        public int? Id { get; set; }
        public bool? PriorityBoostEnabled { get; set; }
        public string PriorityLevel { get; set; }
        public TimeSpan? PrivilegedProcessorTime { get; set; }
        public long? StartAddress { get; set; }
        public DateTime? StartTime { get; set; }
        public string ThreadState { get; set; }
        public TimeSpan? TotalProcessorTime { get; set; }
        public TimeSpan? UserProcessorTime { get; set; }
        public string WaitReason { get; set; }
    }
}
