/*
 * Wraps an array of per-day availability settings sent as one request.
 */
namespace valviRel.Portal.PublicDto;

public record PatientInitiatedAvailabilitySettingsRequest(
    DailyAvailabilitySettings[] WeeklyAvailability);
