/*
 * Describes a day's schedule: all day, working hours only, or closed.
 */
namespace valviRel.Portal.PublicDto
{
    public enum DayScheduleType
    {
        AllDay,
        WorkingHours,
        Closed,
    }
}
