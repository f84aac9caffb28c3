/*
 * Works out when a scheduled action should run for an organisation. If the given moment falls on a
 * bank holiday, on a weekend or after working hours, it rolls forward a day at a time to the
 * default hour and reports why. Holidays come from the calendar for the national code, or an empty
 * set if none is found.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;

namespace valviRel.Domain
{
    public class SmartDelayService : ISmartDelayService
    {
        private static readonly IImmutableSet<DayOfWeek> _weekend = ImmutableHashSet.Create(DayOfWeek.Saturday, DayOfWeek.Sunday);

        public DelayResult? GetSmartDelay(string nationalCode, DateTime now)
        {
            var bankHolidays = BankHolidays.GetHolidaysByNationalCode(nationalCode).Holidays ?? ImmutableHashSet<DateTime>.Empty;
            // reason starts null and ends as the highest-ranked reason met during the rollover.
            var current = (now, reason: default(DelayReason?));
            
            // Each pass moves to the next day at ScheduleDefaultHour, so a Friday evening before a
            // bank-holiday Monday rolls through Saturday, Sunday and Monday before stopping on
            // Tuesday.
            while (true)
            {
                if (bankHolidays.Contains(current.now.Date)) 
                    current = _MoveToNextDay(current, DelayReason.BankHoliday);
                else if (_weekend.Contains(current.now.DayOfWeek)) 
                    current = _MoveToNextDay(current, DelayReason.Weekend);
                else if (current.now.TimeOfDay > SmartDelayConstants.EndOfWorkingHours) 
                    current = _MoveToNextDay(current, DelayReason.OutOfHours);
                else 
                    break;
            }

            if (current.reason is {} r)
                return DelayResult.Create(current.now, r);

            // Reached only when no rollover happened. Before BeginningOfWorkingHours, the same
            // day's default hour is returned as out of hours; within working hours, null means no
            // delay.
            return now.TimeOfDay < SmartDelayConstants.BeginningOfWorkingHours
                ? DelayResult.CreateOutOfHours(now.Date.Add(SmartDelayConstants.ScheduleDefaultHour))
                : default(DelayResult?);
        }

        private static (DateTime now, DelayReason? reason) _MoveToNextDay((DateTime now, DelayReason? previousReason) current, DelayReason preference)
        {
            DateTime NextDayTime(DateTime time) => time.Date.AddDays(1).Add(SmartDelayConstants.ScheduleDefaultHour);
            
            var updated =
                (time: NextDayTime(current.now),
                 reason: current.previousReason is {} r && r > preference ? r : preference);
            return updated;
        }
    }
}
