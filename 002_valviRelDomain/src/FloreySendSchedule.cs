/*
 * Builds the send schedule for a Florey questionnaire from the patient advice status and turns it
 * into extra text for the record. An empty list of schedule times becomes a null schedule, which
 * makes the record text null as well.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class FloreySendSchedule
    {
        public static FloreySendSchedule Create(PatientAdviceStatus status)
        {
            var advice = status.AdviceFlorey;

            if (advice.ScheduleTimes.Any())
                return new FloreySendSchedule(advice.ScheduleTimes
                    .ToImmutableArray(x => new DateTimeOffset(x)));

            return new FloreySendSchedule(null);
        }

        private FloreySendSchedule(ImmutableArray<DateTimeOffset>? scheduleTimes)
        {
            ScheduleTimes = scheduleTimes;
        }

        public ImmutableArray<DateTimeOffset>? ScheduleTimes { get; }

        /// <summary>
        /// The line the record gets about when the questionnaire goes out; null with no schedule.
        /// </summary>
        public string GetWriteToRecordExtraText(ISystemCalls systemCalls) =>
            ScheduleTimes is { } times
                ? DelayedMessageWriteToRecordHelper.GetDelayedSendWriteToRecordText(times.ToImmutableArray(x => x.DateTime), systemCalls)
                : null;
    }
}
