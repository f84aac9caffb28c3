using valviRel.Shared.DTO;

using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class SelfBookScrapeBookWorkResult
{
    [Required]
    public int? OrganisationId { get; set; }
    [Required]
    public string? RequestId { get; set; }
    [Required]
    public bool? Success { get; set; }

    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }

    public ImmutableArray<BookableAppointment>? Appointments { get; set; }

    public PrincipalSystemType? SourceSystemType { get; set; }

    /// <summary>
    /// These are integer ids, matching the int AltatecSessionId on BookableAppointment rather than its
    /// string Id.
    /// </summary>
    public ImmutableArray<int>? FailedSessionIds { get; set; }
}
