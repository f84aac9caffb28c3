/*
 * Enumerates two sort directions, which System.Text.Json serializes as member names.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ConversationSortDirection
    {
        Ascending,
        Descending,
    }
}
