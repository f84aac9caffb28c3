/*
 * Turns an optional scheduled send time into a short label relative to the supplied current time,
 * such as "Now", "Today at 3pm", "Tomorrow at 9am", a weekday name two days ahead, or a formatted
 * date further out.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.UI.MessagePatient
{
    public static class HumanFriendlyTimeSpan
    {
        private const string _nowString = "Now";

        public static string GetShortSendTime(DateTime? sendTime, DateTime now)
        {
            if (sendTime == null) return _nowString;

            var today = now.Date;
            var dueDate = sendTime.Value;

            var sentDate = dueDate.Date;

            // Only whole hours are compared, so any time in the current hour counts as now: 14:30
            // today with now at 14:05 gives "Now".
            if (sentDate <= today && dueDate.Hour <= now.Hour) return _nowString;

            var dayDescription = sentDate == today ? "Today" :
                sentDate == today.AddDays(1) ? "Tomorrow" :
                sentDate == today.AddDays(2) ? dueDate.Date.DayOfWeek.GetDescription() :
                dueDate.GetDateTimeAsNhsApprovedString().Replace('-', ' ');

            return $"{dayDescription} at {_TimeDisplay(dueDate)}";
        }

        /// <summary>
        /// Minutes are dropped, so 15:45 shows as "3pm".
        /// </summary>
        private static string _TimeDisplay(DateTime sendTime) => $"{sendTime:htt}".ToLower();
    }
}
