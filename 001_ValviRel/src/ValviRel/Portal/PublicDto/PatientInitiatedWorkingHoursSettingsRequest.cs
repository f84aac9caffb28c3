/*
 * Carries working-hours settings: per-day hours, bank-holiday hours and two enum policies.
 * JsonStringEnumConverter makes both enums use names in JSON. JsonRequired makes System.Text.Json
 * reject a payload that omits either enum. Every property has a setter, unlike the response type.
 */
using System.Text.Json.Serialization;

namespace valviRel.Portal.PublicDto;

public class PatientInitiatedWorkingHoursSettingsRequest(WorkingHoursDaySettings[] workingHours, BankHolidayWorkingHours bankHolidayWorkingHours, AllowedOutOfHoursRequests allowedOutOfHoursRequests, DailyLimitRequests dailyLimitRequests)
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonRequired]
    public AllowedOutOfHoursRequests AllowedOutOfHoursRequests { get; set; } = allowedOutOfHoursRequests;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [JsonRequired]
    public DailyLimitRequests DailyLimitRequests { get; set; } = dailyLimitRequests;

    public WorkingHoursDaySettings[] WorkingHours { get; set; } = workingHours;

    public BankHolidayWorkingHours BankHolidayWorkingHours { get; set; } = bankHolidayWorkingHours;
}
