/*
 * Returns working-hours settings as a read-only object. It holds the same per-day hours,
 * bank-holiday hours and enum policies as the request, plus three admin and out-of-hours flags and
 * an optional suspension header and body. Every value is fixed by the primary constructor.
 */
using System.Text.Json.Serialization;

namespace valviRel.Portal.PublicDto;

public class WorkingHoursSettingsResponse(
    bool allowAdminOutOfHours,
    bool excludeAdminFromLimit,
    bool suspendRequestsOutOfHours,
    WorkingHoursDaySettings[] workingHours,
    BankHolidayWorkingHours bankHolidayWorkingHours,
    AllowedOutOfHoursRequests allowedOutOfHoursRequests,
    DailyLimitRequests dailyLimitRequests,
    string? suspensionMessageBody,
    string? suspensionMessageHeader)
{
    /// <summary>
    /// These enums are written by name, using the same converter as the request type.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public AllowedOutOfHoursRequests AllowedOutOfHoursRequests { get; } = allowedOutOfHoursRequests;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DailyLimitRequests DailyLimitRequests { get; } = dailyLimitRequests;

    /// <summary>
    /// The three flags are returned exactly as given and are not checked against the enum policies.
    /// </summary>
    public bool AllowAdminOutOfHours { get; } = allowAdminOutOfHours;
    public bool ExcludeAdminFromLimit { get; } = excludeAdminFromLimit;
    public bool SuspendRequestsOutOfHours { get; } = suspendRequestsOutOfHours;
    public WorkingHoursDaySettings[] WorkingHours { get; } = workingHours;
    public BankHolidayWorkingHours BankHolidayWorkingHours { get; } = bankHolidayWorkingHours;
    public string? SuspensionMessageBody { get; } = suspensionMessageBody;
    public string? SuspensionMessageHeader { get; } = suspensionMessageHeader;
}
