/*
 * Patient-initiated scheduling records: open and close strings, a day schedule type, and request
 * limits.
 */
using System.Text.Json.Serialization;

namespace valviRel.Portal.PublicDto;

public record Schedule(string OpenAt, string CloseAt);

public record AvailableHours (
    [property: JsonConverter(typeof(JsonStringEnumConverter))]DayScheduleType ScheduleType,
    Schedule Schedule
);

public record RequestLimits(
    int? DailyLimit,
    bool LimitIncludesMedical,
    bool LimitIncludesAdmin
);
