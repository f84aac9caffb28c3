/*
 * Describes one booking work request for an organisation over a From–To window, with a
 * caller-supplied Now; every field is optional.
 */
using System.Collections.Immutable;

namespace valviRel.Appointment.PublicDto;

public class AppointmentBookWork
{
    public int? OrganisationId { get; set; }
    public string? RequestId { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public DateTimeOffset? Now { get; set; }
}
