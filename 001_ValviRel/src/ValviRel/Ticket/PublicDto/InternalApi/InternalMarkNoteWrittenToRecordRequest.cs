/*
 * Request body marking a note as written to record. JsonRequired makes deserialization fail when
 * any property is absent.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.InternalApi;

public class InternalMarkNoteWrittenToRecordRequest
{
    [JsonRequired]
    public required int WorkspaceId { get; set; }

    [JsonRequired]
    public required string ApplicationUserId { get; set; }

    [JsonRequired]
    public required WriteToRecordUpdate WriteToRecordUpdate { get; set; }
}
