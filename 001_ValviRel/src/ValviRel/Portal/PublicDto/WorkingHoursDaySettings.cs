/*
 * Adds a DayOfWeek and passes limit, from and to on to the base constructor.
 */
namespace valviRel.Portal.PublicDto;

public class WorkingHoursDaySettings(DayOfWeek day, int? limit, string from, string to) : PatientInitiatedWorkingHours(limit, from, to)
{
    public DayOfWeek Day { get; } = day;
}
