/*
 * Immutable record of one memory and thread reading for a process. It holds a context label,
 * processor count, a time span and its display text, three working-set figures, a thread count and
 * exception text. Every number is nullable, so a figure that was not available stays null.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class ProcessMemoryReport
    {
        public ProcessMemoryReport(
            string context,
            int? processorCount,
            TimeSpan span,
            string durationDisplay,
            int? workingSetMb,
            int? peakWorkingSetMb,
            int? privateWorkingSetMb,
            int? threadCount,
            string exceptionStr
        )
        {
            Context = context;
            ProcessorCount = processorCount;
            // The constructor parameter span is stored under the name ProcessSpan.
            ProcessSpan = span;
            DurationDisplay = durationDisplay;
            WorkingSetMb = workingSetMb;
            PeakWorkingSetMb = peakWorkingSetMb;
            PrivateWorkingSetMb = privateWorkingSetMb;
            ThreadCount = threadCount;
            // Holds exception text as a plain string, if any was given.
            ExceptionStr = exceptionStr;
        }

        public string Context { get; }
        public int? ProcessorCount { get; }
        public TimeSpan ProcessSpan { get; }
        public string DurationDisplay { get; }
        public int? WorkingSetMb { get; }
        public int? PeakWorkingSetMb { get; }
        public int? PrivateWorkingSetMb { get; }
        public int? ThreadCount { get; }
        public string ExceptionStr { get; }
    }
}
