/*
 * A bulk response holds one tracking entry per consultation, and each entry records timestamps of
 * the patient's progress, from the message being sent to last being seen in the call, plus the
 * number of people in the call.
 */
namespace Valvirel.Video.PublicDto;

#nullable enable

using System;
using System.Collections.Immutable;

public class BulkVideoTrackingResponse
{
    public ImmutableArray<VideoTrackingResponse> VideoTrackingResponses { get; set; }
}

public class VideoTrackingResponse
{
    /// <summary>
    /// The consultation id must be given at construction but keeps a public setter; every timestamp
    /// starts null and NumberOfPeopleInCall starts at 0.
    /// </summary>
    public VideoTrackingResponse(string consultationId)
    {
        ConsultationId = consultationId;
    }

    public string ConsultationId { get; set; }
    public DateTimeOffset? PatientMessageSent { get; set; }
    public DateTimeOffset? PatientMessageDelivered { get; set; }
    public DateTimeOffset? PatientClickedLink { get; set; }
    public DateTimeOffset? PatientSettingUpDevice { get; set; }
    public DateTimeOffset? PatientLastSeenInCall { get; set; }
    public int NumberOfPeopleInCall { get; set; }
}
