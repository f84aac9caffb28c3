/*
 * Immutable summary of a running process: its id, name, main window title, optional start time, a
 * way to get its exit code, and whether it belongs to the current user. A process without a window
 * title or start time leaves those values null.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class ProcessInfo
    {
        /// <summary>
        /// Same as the constructor, except that only id and name are required; every other value
        /// has a default.
        /// </summary>
        public static ProcessInfo CreateWithDefaults(
            int id,
            string processName,
            string mainWindowTitle = null,
            DateTime? startTime = null,
            Func<int?> getExitCodeSafe = null,
            bool isCurrentUserProcess = false
        )
        {
            return new ProcessInfo(
                id,
                processName,
                mainWindowTitle,
                startTime,
                getExitCodeSafe,
                isCurrentUserProcess
            );
        }

        public ProcessInfo(
            int id,
            string processName,
            string mainWindowTitle,
            DateTime? startTime,
            Func<int?> getExitCodeSafe,
            bool isCurrentUserProcess
            )
        {
            Id = id;
            ProcessName = processName;
            MainWindowTitle = mainWindowTitle;
            StartTime = startTime;
            // A missing exit-code function is replaced with one that returns null, so callers can
            // always invoke GetExitCodeSafe without a null check.
            GetExitCodeSafe = getExitCodeSafe ?? (() => null);
            IsCurrentUserProcess = isCurrentUserProcess;
        }

        public int Id { get; }
        public string ProcessName { get; }
        public string MainWindowTitle { get; }
        public DateTime? StartTime { get; }
        public Func<int?> GetExitCodeSafe { get; }
        public bool IsCurrentUserProcess { get; }
    }
}
