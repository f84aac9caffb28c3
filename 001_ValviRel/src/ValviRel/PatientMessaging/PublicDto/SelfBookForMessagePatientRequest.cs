/*
 * Self-booking settings attached to a patient message, reusing the enums nested in
 * PatientSelfBookRequest.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System.Collections.Immutable;

public record SelfBookForMessagePatientRequest
{
    public string? SlotType { get; set; }

    public bool? CanPatientSelectClinician { get; set; }

    public ImmutableList<int> ClinicianGroupIds { get; set; }

    public string TargetOdsCode { get; set; }

    /// <summary>
    /// Unlike PatientSelfBookRequest, TimeoutDays is not nullable here, so an unset value reads as
    /// 0.
    /// </summary>
    public int TimeoutDays { get; set; }

    public PatientSelfBookRequest.SelfBookRequestType? Type { get; set; }

    public AvailabilityRestriction? AvailabilityRestriction { get; set; }

    public DeclineSettings? DeclineSettings { get; set; }

    public PatientSelfBookRequest.SelfBookTimePrecision? TimePrecision { get; set; }
}
