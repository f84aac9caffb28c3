/*
 * The one integration action kind, SaveToRecord, serialised to JSON by name.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum IntegrationActionType
    {
        SaveToRecord,
    }
}
