/*
 * Availability response as an array of daily settings, plus bank-holiday working hours.
 */
using System.Text.Json.Serialization;

namespace valviRel.Portal.PublicDto;

public record AvailabilitySettingsResponse(DailyAvailabilitySettings[] WeeklyAvailability);

public class BankHolidayWorkingHours : PatientInitiatedWorkingHours
{
    /// <summary>
    /// Passes the limit and the from/to strings unchanged to the base constructor.
    /// </summary>
    public BankHolidayWorkingHours(int? limit, string from, string to) : base(limit, from, to)
    {
    }
}
