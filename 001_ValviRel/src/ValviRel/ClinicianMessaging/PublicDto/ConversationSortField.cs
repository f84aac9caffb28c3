/*
 * Enumerates conversation sort fields; LastUpdated is the only member.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConversationSortField
    {
        LastUpdated,
    }
}
