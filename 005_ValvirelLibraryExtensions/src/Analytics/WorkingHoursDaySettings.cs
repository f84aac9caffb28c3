/*
 * Working hours for one day of the week. The constructor takes the day first, then limit, from and
 * to.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics;

public class WorkingHoursDaySettings : WorkingHours
{
    public DayOfWeek Day { get; }

    public WorkingHoursDaySettings(DayOfWeek day, int? limit, int? from, int? to) : base(limit, from, to)
    {
        Day = day;
    }
}
