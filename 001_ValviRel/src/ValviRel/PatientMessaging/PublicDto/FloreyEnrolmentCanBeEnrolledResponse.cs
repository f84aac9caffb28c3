/*
 * Answers the can-be-enrolled check with a yes/no flag, the reason for it, candidate schedules and
 * an enrolment duration.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

using valviRel.Shared.DTO;

namespace Valvirel.PatientMessaging.PublicDto;

public class FloreyEnrolmentCanBeEnrolledResponse
{
    [Required]
    public bool? CanBeEnrolled { get; set; }

    [Required]
    public ImmutableArray<EnrolmentSchedule>? EnrolmentSchedules { get; set; }

    [Required]
    public TimeSpan? EnrolmentDuration { get; set; }

    [Required]
    public EnrolmentResultReason? EnrolmentResultReason { get; set; }
}

/// <summary>
/// Either bound may be null, and nothing here forces StartDate to come before EndDate.
/// </summary>
public class EnrolmentSchedule
{
    public DateTimeOffset? StartDate { get; set; }

    public DateTimeOffset? EndDate { get; set; }
}
