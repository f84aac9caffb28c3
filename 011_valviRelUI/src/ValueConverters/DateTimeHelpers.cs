/*
 * Turns dates into short display strings for the UI. Each method converts offsets to local time
 * and compares them with DateTime.Now. Times are formatted with "h:mm tt" and then rewritten by
 * _ToCustomDateTimeDisplay.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ValueConverters
{
    public static class DateTimeHelpers
    {
        public static string ToDisplayDateAndTime(DateTimeOffset? readAt)
        {
            // Builds the full string first and then rewrites the AM/PM suffix; a null input yields
            // an empty string that passes through unchanged.
            return _ToDisplayDateAndTime(readAt)._ToCustomDateTimeDisplay();
        }

        public static string ToSummaryDateDisplay(this DateTimeOffset? dateTimeOffset)
        {
            if (dateTimeOffset == null)
            {
                return string.Empty;
            }
            return ToSummaryDateDisplay(dateTimeOffset.Value);
        }

        public static string ToSummaryDateDisplay(this DateTimeOffset dateTimeOffset)
        {
            var localDate = dateTimeOffset.LocalDateTime;
            var now = DateTime.Now;
            // Counts calendar days, not elapsed hours. For example, 23:50 yesterday against 00:10
            // today gives 1, and future dates give negative numbers.
            var daysAgo = (int)(now.Date - localDate.Date).TotalDays;

            switch (daysAgo)
            {
                case 0:
                    return string.Format("{0:h:mm tt}", localDate)._ToCustomDateTimeDisplay();
                case 1:
                    return "Yesterday";
                case -1:
                    return "Tomorrow";
                default:
                    // Dates within six days in either direction show the weekday name, such as
                    // "Tue". Anything further away shows a day/month/year date.
                    if (ValueExtensions.Abs(daysAgo) < 7)
                    {
                        return string.Format("{0:ddd}", localDate);
                    }
                    return string.Format("{0:dd/MM/yyyy}", localDate);
            }
        }

        public static string ToTimeDisplay(DateTimeOffset dateTimeOffset)
        {
            var localDate = dateTimeOffset.LocalDateTime;
            return string.Format("{0:h:mm tt}", localDate)._ToCustomDateTimeDisplay();
        }

        public static string ToInformationDisplayDate(DateTime date)
        {
            var now = DateTime.Now;
            // Checks run from the broadest difference to the narrowest: a different year adds the
            // year, a different day in the same year shows the weekday, day and month, and the
            // same day shows "Today".
            if (date.Year != now.Year)
            {
                return string.Format("{0:ddd d} {1:MMM yyyy}", date, date);
            }
            if (date.Date != now.Date)
            {
                return string.Format("{0:ddd d} {1:MMM}", date, date);
            }
            return "Today";
        }

        private static string _ToDisplayDateAndTime(DateTimeOffset? readAt)
        {
            if (readAt == null)
            {
                return string.Empty;
            }

            var localDate = readAt.Value.LocalDateTime;
            var now = DateTime.Now;

            if (localDate.Year != now.Year)
            {
                return string.Format("{0:h:mm tt ddd d} {1:MMM yyyy}", localDate, localDate);
            }
            if (localDate.Month != now.Month)
            {
                return string.Format("{0:h:mm tt ddd d} {1:MMM}", localDate, localDate);
            }
            // This is reached only when the year and month already match, so it catches another
            // day in the current month. It uses the same format as the month branch above.
            if (localDate.Day != now.Day)
            {
                return string.Format("{0:h:mm tt ddd d} {1:MMM}", localDate, localDate);
            }
            return string.Format("{0:h:mm tt}", localDate);
        }

        private static string _ToCustomDateTimeDisplay(this string dateText)
        {
            // Matches only the space-prefixed designators, so "3:05 PM" becomes "3:05pm". Text
            // from a culture whose designator is not AM/PM is left unchanged.
            return dateText.Replace(" AM", "am").Replace(" PM", "pm");
        }
    }
}
