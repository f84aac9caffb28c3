/*
 * Carries one booked appointment. Id, SlotType, StartTime and StructuredClinicians are marked
 * Required for DataAnnotations validation even though their types are nullable.
 */
using valviRel.Shared.DTO;

using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class Appointment
{
    [Required]
    public string? Id { get; set; }
    public int? AltatecSessionId { get; set; }
    [Required]
    public string? SlotType { get; set; }
    public string? SiteName { get; set; }
    [Required]
    public DateTimeOffset? StartTime { get; set; }

    public PatientDemographicDetails? BookedPatientDemographics { get; set; }

    /// <summary>
    /// Because this is a nullable ImmutableArray, an absent value and an empty array are different
    /// states.
    /// </summary>
    [Required]
    public ImmutableArray<Clinician>? StructuredClinicians { get; set; }
}
