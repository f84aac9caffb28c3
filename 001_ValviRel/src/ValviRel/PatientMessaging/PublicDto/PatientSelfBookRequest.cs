/*
 * Request to send a patient a self-booking invitation, extending the patient details request with
 * message text, slot and target details, clinician choice, a timeout, a send time, an availability
 * window, decline settings and a time precision.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using valviRel.Shared.DTO;

public class PatientSelfBookRequest : PatientDetailsRequest
{
    public string MessageBody { get; set; }

    public string MessageFooter { get; set; }

    public string ClientMessageId { get; set; }

    public string SlotType { get; set; }

    public string TargetOdsCode { get; set; }

    public SelfBookRequestType? Type { get; set; }

    public string SnomedConceptId { get; set; }

    public int? TimeoutDays { get; set; }

    public bool? SpecificClinicianEnabled { get; set; }

    public ImmutableList<int> ClinicianGroupIds { get; set; }

    public DateTimeOffset? SendTime { get; set; }

    public AvailabilityRestriction? AvailabilityRestriction { get; set; }

    public DeclineSettings? DeclineSettings { get; set; }

    public SelfBookTimePrecision? TimePrecision { get; set; }

    /// <summary>
    /// Telephone is the first member, so it is this enum's default value; Type itself is nullable,
    /// so a request that never sets it holds null.
    /// </summary>
    public enum SelfBookRequestType
    {
        Telephone,
        FaceToFace,
    }

    /// <summary>
    /// With the string converter, System.Text.Json writes this enum as "ExactTime" or "TimeWindow"
    /// instead of 0 or 1; SelfBookRequestType has no converter and is written as a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum SelfBookTimePrecision
    {
        ExactTime,
        TimeWindow
    }
}
