/*
 * Requests a scan of bookable slots for an organisation between From and To, with a
 * caller-supplied Now and optional SlotTypes.
 */
using System.Collections.Immutable;

namespace valviRel.Appointment.PublicDto;

public class SelfBookScrapeWork
{
    public int? OrganisationId { get; set; }
    public string? RequestId { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    public DateTimeOffset? Now { get; set; }
    public ImmutableArray<string>? SlotTypes { get; set; }
}
