/*
 * Conversation kind, serialised to JSON by name rather than by number.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConversationType
    {
        Professional,
        Patient,
    }
}
