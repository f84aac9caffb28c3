/*
 * Scales TimeSpans by whole numbers through their tick counts, drops the sub-second part, and
 * folds a span into a time of day within one day.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Multiply(this TimeSpan ts, long scale)
        {
            return TimeSpan.FromTicks(ts.Ticks * scale);
        }

        public static TimeSpan Divide(this TimeSpan ts, long denominator)
        {
            return TimeSpan.FromTicks(ts.Ticks / denominator);
        }

        public static TimeSpan TrimToSeconds(this TimeSpan ts)
        {
            return new TimeSpan(ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
        }

        public static TimeSpan TimeOfDay(this TimeSpan delay)
        {
            // Days truncates toward zero, so minus 1.5 hours keeps Days at 0 and leaves a negative
            // rest; adding one day turns it into 22:30.
            var ts = delay - TimeSpan.FromDays(delay.Days);
            return ts >= TimeSpan.Zero ? ts : TimeSpan.FromDays(1).Add(ts);
        }
    }
}
