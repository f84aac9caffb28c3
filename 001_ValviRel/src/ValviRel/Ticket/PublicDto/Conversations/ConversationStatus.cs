/*
 * Open or Done; JSON holds the name, e.g. "Done", not its number.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConversationStatus
    {
        Open,
        Done,
    }
}
