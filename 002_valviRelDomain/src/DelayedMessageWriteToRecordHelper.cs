/*
 * Builds the sentence written to the record for a delayed or scheduled send.
 * GetDelayedSendWriteToRecordText uses the first schedule entry to decide whether anything went
 * out at once. _GenerateForSchedule then picks singular or plural wording from the number of
 * remaining entries. The first entry is written with its time and date, and any later entries with
 * their date only.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Domain {
    public class DelayedMessageWriteToRecordHelper {
        public static string GetScheduledSendWriteToRecordText(DateTime overrideSendTime) {
            return "Scheduled to send on " + _FormatTimeAndDate(overrideSendTime);
        }

        /// <summary>
        /// If the first entry is still in the future, nothing has gone yet and the whole schedule
        /// is described. Otherwise that entry counts as already sent and is dropped. For example,
        /// with two entries and the first already past, one entry remains and the singular "Future
        /// message" wording is used.
        /// </summary>
        public static string GetDelayedSendWriteToRecordText(ImmutableArray<DateTime> schedule, ISystemCalls systemCalls) {

            if (schedule.IsEmpty) {
                return null;
            }

            if (schedule[0] > systemCalls.DateTimeNow) {
                return _GenerateForSchedule(
                    schedule,
                    "Scheduled to send on",
                    "Scheduled to send on");
            }
            
            return _GenerateForSchedule(
                schedule.Skip(1).ToImmutableArray(),
                "Initial message sent immediately. Future message scheduled for",
                "Initial message sent immediately. Future messages scheduled for");
        }

        private static string _GenerateForSchedule(ImmutableArray<DateTime> schedule,
            string singular,
            string plural) {
            // Returns null when nothing is left, for example a one-entry schedule whose only entry
            // has already passed.
            if (schedule.IsEmpty) {
                return null;
            }

            var timeFormatted = _FormatTimeAndDate(schedule[0]);
            switch (schedule.Length) {
                case 1:
                    return $"{singular} {timeFormatted}";
                case 2:
                    var dateFormatted = _FormatDate(schedule[1]);
                    return $"{plural} {timeFormatted} and {dateFormatted}";
                default:
                    var dateTimes = schedule.Skip(1).Select(_FormatDate).ToSeperatedStringDifferentFinal(", ", " and ");
                    return $"{plural} {timeFormatted} {dateTimes}";
            }

        }

        /// <summary>
        /// Renders the time as hour without padding, minutes and AM/PM, as in "3:05PM on ",
        /// followed by the date as two-digit day, two-digit month and four-digit year.
        /// </summary>
        private static string _FormatTimeAndDate(DateTime time) => $"{time:h:mmtt} on {time:dd/MM/yyyy}";

        private static string _FormatDate(DateTime time) => $"{time:dd/MM/yyyy}";
    }
}
