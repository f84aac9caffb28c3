/*
 * Outcome of an integration action, serialised as its name, e.g. "Pending".
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum IntegrationActionStatus
    {
        Success,
        Failure,
        Pending
    }
}
