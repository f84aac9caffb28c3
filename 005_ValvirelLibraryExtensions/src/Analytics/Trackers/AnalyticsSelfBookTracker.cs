/*
 * Turns self-book appointment settings into analytics properties. SelfBookAnalytics carries the
 * settings, and the AddSelfBookAnalytics extension appends them to an existing AnalyticsProperties
 * chain. Caller-supplied properties are kept and extended.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public record SelfBookAnalytics(
    string SlotType,
    SelfBookAnalyticsPropertyValues.SelfBookRequestType AppointmentType,
    SelfBookAnalyticsPropertyValues.SelfBookTimePrecision TimePrecision,
    int? AppointmentAvailabilityDays,
    int DefaultAppointmentAvailabilityDays,
    int? CountClinicianGroupId,
    string DeclineSnomedCode,
    bool SpecificClinicianEnabled);

public static class AnalyticsSelfBookTracker
{
    /// <summary>
    /// Returns the properties unchanged when no settings are given.
    /// </summary>
    public static AnalyticsProperties AddSelfBookAnalytics(this AnalyticsProperties properties, SelfBookAnalytics selfBookAnalytics)
    {
        if (selfBookAnalytics is null) return properties;
        // Derives flags from optional values. When AppointmentAvailabilityDays is null,
        // WithAppointmentAvailability is false and the days property is left out; when it is 14,
        // the flag is true and 14 is added. DeclineSnomedCode drives WithDeclineOption in the same
        // way.
        return properties.AddProperty(Properties.SlotName, selfBookAnalytics.SlotType)
            .AddProperty(Properties.AppointmentType, selfBookAnalytics.AppointmentType)
            .AddProperty(Properties.AppointmentTimePrecisionOption, selfBookAnalytics.TimePrecision)
            .AddProperty(Properties.WithAppointmentAvailability, selfBookAnalytics.AppointmentAvailabilityDays is not null )
            .AddProperty(Properties.WithSelectClinicianOption, selfBookAnalytics.SpecificClinicianEnabled)
            .AddProperty(Properties.DefaultAppointmentAvailabilityDays, selfBookAnalytics.DefaultAppointmentAvailabilityDays)
            .AddPropertyIfValueNotNull(Properties.AppointmentAvailabilityDays, selfBookAnalytics.AppointmentAvailabilityDays)
            .AddPropertyIfValueNotNull(Properties.CountClinicianGroupId, selfBookAnalytics.CountClinicianGroupId)
            .AddProperty(Properties.WithDeclineOption, selfBookAnalytics.DeclineSnomedCode is not null)
            .AddPropertyIfValueNotNull(Properties.DeclineSnomedCode, selfBookAnalytics.DeclineSnomedCode);
    }
}
