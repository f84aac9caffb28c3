/*
 * Formats dates and times as display strings, including relative day names, English ordinal day
 * suffixes and fixed patterns. It also provides a subtraction that stops at DateTime.MinValue
 * instead of going below it.
 */
using System;
using System.Globalization;

namespace Valvirel.Library.Extensions
{
    public static class DateTimeExtensions
    {
        public static string To12HTimeAndDate(this DateTime dateTime)
        {
            // A new DateTimeFormatInfo is culture-independent, so day and month names are English
            // whatever the current culture, with lower-case am and pm.
            var info = new DateTimeFormatInfo { AMDesignator = "am", PMDesignator = "pm" };

            return dateTime.ToString("h:mmtt dddd dd MMMM yyyy", info);
        }

        public static string ToHumanDateFormat(this DateTime date, DateTime currentDate)
        {
            // Both sides are cut to midnight, so the time of day never shifts the result.
            var relativeDays = (int)Math.Round(date.Date.Subtract(currentDate.Date).TotalDays);

            var namedRelativeDay = new[] { "Yesterday", "Today", "Tomorrow" };

            // The values -1, 0 and 1 map to the three names by adding one to the index. Values 2
            // to 6 fall through to the weekday name, and anything else becomes the suffixed date.
            if (relativeDays >= -1 && relativeDays < 2)
            {
                return namedRelativeDay[relativeDays + 1];
            }

            if (relativeDays > 0 && relativeDays < 7)
            {
                return date.DayOfWeek.GetDescription();
            }

            return ToDateWithDaySuffix(date);
        }

        public static string ToDateWithDaySuffix(this DateTime date)
            => _ToDateWithDaySuffix(date, (d, day, suffix) => $"{day}{suffix}-{d:MMM-yyyy}");

        public static string ToLongDateWithDaySuffix(this DateTime date)
            => _ToDateWithDaySuffix(date, (d, day, suffix) => $"{day}{suffix} {d:MMMM yyyy}");

        public static string ToShortDisplayString(this DateTimeOffset date, DateTimeOffset? toCompare = default)
        {
            // The comparison time is moved into the date's own offset, so "same day" is judged on
            // the date's local calendar.
            var dateToCompare = (toCompare ?? DateTimeOffset.UtcNow).ToOffset(date.Offset);

            if (date.Date == dateToCompare.Date)
            {
                return date.ToString("h:mm tt");
            }

            if (date.Year == dateToCompare.Year)
            {
                return date.ToString("d MMM");
            }

            return date.ToString("MMM yyyy");
        }

        public static string GetDateTimeAsNhsApprovedString(this DateTime dateTime)
            => dateTime.ToString("dd-MMM-yyyy");

        public static string GetDateTimeAsNhsStringNoHyphens(this DateTime dateTime)
            => dateTime.ToString("dd MMM yyyy");

        public static string ToIsoExtendedDate(this DateTime dateTime) => dateTime.ToString("yyyy-MM-dd");

        public static string ToIsoExtendedDate(this DateTimeOffset dateTime) => dateTime.ToString("yyyy-MM-dd");

        public static string ToIsoDateTime(this DateTimeOffset dateTime) => dateTime.ToString("O");

        private static string _ToDateWithDaySuffix(DateTime date, Func<DateTime, int, string, string> fnApplyTemplate)
        {
            string suffix = _GetDaySuffix(date);
            int day = date.Day;
            return fnApplyTemplate(date, day, suffix);
        }

        private static string _GetDaySuffix(this DateTime date)
        {
            // The tens digit stops 11, 12 and 13 from taking st, nd or rd: 22 gives nd, 12 gives
            // th, 30 gives th.
            var day = date.Day % 10;
            var tensDigit = (date.Day / 10) % 10;
            var suffixes = new[] { "st", "nd", "rd" };
            return day > 0 && day <= 3 && tensDigit != 1 ? suffixes[day - 1] : "th";
        }

        /// <summary>
        /// Returns MinValue instead of throwing when the result would fall at or below it.
        /// </summary>
        public static DateTime SubtractSafe(this DateTime dt, TimeSpan ts)
            => dt > DateTime.MinValue.Add(ts)
                ? dt.Subtract(ts)
                : DateTime.MinValue;
    }
}
