/*
 * Reports the outcome of booking work. It has the same OrganisationId, RequestId, From and To
 * fields as AppointmentBookWork, plus the found appointments; only the organisation, request and
 * Success fields are Required.
 */
using valviRel.Shared.DTO;

using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class AppointmentBookWorkResult
{
    [Required]
    public int? OrganisationId { get; set; }
    [Required]
    public string? RequestId { get; set; }
    [Required]
    public bool? Success { get; set; }

    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }

    public ImmutableArray<Appointment>? Appointments { get; set; }

    public PrincipalSystemType? SourceSystemType { get; set; }
}
