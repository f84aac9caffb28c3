/*
 * Holds one day's admin and medical hours plus its request limits. Day is serialised as its enum
 * name, not as a number.
 */
using System.Text.Json.Serialization;

namespace valviRel.Portal.PublicDto;

public record DailyAvailabilitySettings(
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    DayType Day,
    AvailableHours AdminAvailability,
    AvailableHours MedicalAvailability,
    RequestLimits RequestLimits);
