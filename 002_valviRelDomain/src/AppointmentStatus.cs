/*
 * Appointment states, implicitly numbered from None = 0 in the order declared.
 */
namespace valviRel.Domain
{
    public enum AppointmentStatus
    {
        None,
        Booked,
        Arrived,
        Left,
        SentIn,
        Started
    }
}
