using System;

namespace valviRel.Domain
{
    /// <summary>
    /// The working day that smart delay keeps messages within, and the hour a delayed message is
    /// sent at.
    /// </summary>
    public static class SmartDelayConstants
    {
        public static readonly TimeSpan BeginningOfWorkingHours = new TimeSpan(8, 0, 0);
        public static readonly TimeSpan EndOfWorkingHours = new TimeSpan(18, 30, 0);
        public static readonly TimeSpan ScheduleDefaultHour = new TimeSpan(8, 0, 0);
    }
}
