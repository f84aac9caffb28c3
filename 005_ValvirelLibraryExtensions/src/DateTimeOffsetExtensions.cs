/*
 * Adds shifting, trimming and field-replacement helpers for DateTimeOffset. Most of them rely on
 * With, which rebuilds a value from its parts and swaps in any part supplied.
 */
using System;
using System.Globalization;

namespace Valvirel.Library.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        public static string To12HTimeAndDate(this DateTimeOffset dateTime)
        {
            var info = new DateTimeFormatInfo { AMDesignator = "am", PMDesignator = "pm" };

            return dateTime.ToString("h:mmtt dddd dd MMMM yyyy", info);
        }

        public static DateTimeOffset MinusDays(this DateTimeOffset dateTimeOffset, double days)
            => dateTimeOffset.AddDays(-1 * days);

        public static DateTimeOffset MinusMonths(this DateTimeOffset dateTimeOffset, int months)
            => dateTimeOffset.AddMonths(-1 * months);

        /// <summary>
        /// Subtracts the time of day and keeps the original offset.
        /// </summary>
        public static DateTimeOffset TrimToMidnight(this DateTimeOffset dto)
            => dto.Subtract(dto.TimeOfDay);

        public static DateTimeOffset TrimToMinutesGranularity(this DateTimeOffset dto)
            => dto.With(second: 0, millisecond: 0);

        public static DateTimeOffset TrimToHoursGranularity(this DateTimeOffset dto)
            => dto.With(minute: 0, second: 0, millisecond: 0);

        /// <summary>
        /// Unlike the other trims, the result has zero offset instead of the input's offset.
        /// </summary>
        public static DateTimeOffset TrimToStartOfYear(this DateTimeOffset dto)
            => new DateTimeOffset(dto.Year, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Replaced parts go through the DateTimeOffset constructor, so an invalid combination such
        /// as day 31 in a 30-day month throws. Ticks finer than a millisecond are dropped.
        /// </summary>
        public static DateTimeOffset With(this DateTimeOffset date,
            int? year = default, int? month = default, int? day = default,
            int? hour = default, int? minute = default, int? second = default,
            int? millisecond = default, TimeSpan? offset = default)
            => new DateTimeOffset(year ?? date.Year, month ?? date.Month, day ?? date.Day,
                hour ?? date.Hour, minute ?? date.Minute,
                second ?? date.Second, millisecond ?? date.Millisecond,
                offset ?? date.Offset);
    }
}
