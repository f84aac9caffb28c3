namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// The kind of appointment or booking-invitation update an analytics event reports; sent as the
/// UpdateType property.
/// </summary>
public enum AppointmentUpdateType
{
    Update,
    Error
}
