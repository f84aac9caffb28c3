/*
 * Lists the video consultation ids whose tracking data is requested in one call.
 */
namespace Valvirel.Video.PublicDto;

#nullable enable

using System.Collections.Immutable;

public class BulkVideoTrackingRequest
{
    public ImmutableArray<string>? ConsultationIds { get; set; }
}
