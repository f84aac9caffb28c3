/*
 * Describes one slot that can be booked. Unlike Appointment, its Id is optional and it carries no
 * patient details, but it adds plain-string Clinicians and an optional Duration.
 */
using valviRel.Shared.DTO;

using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class BookableAppointment
{
    public string? Id { get; set; }
    public int? AltatecSessionId { get; set; }
    [Required]
    public string? SlotType { get; set; }
    public string? SiteName { get; set; }
    [Required]
    public DateTimeOffset? StartTime { get; set; }
    public ImmutableArray<string>? Clinicians { get; set; }
    public ImmutableArray<Clinician>? StructuredClinicians { get; set; }
    public TimeSpanDto? Duration { get; set; }
}
