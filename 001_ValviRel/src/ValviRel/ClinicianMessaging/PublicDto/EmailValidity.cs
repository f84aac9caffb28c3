/*
 * Enumerates email validity with explicit values, serialized as names rather than numbers.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum EmailValidity
    {
        Invalid = 0,
        NotSecure = 1,
        Valid = 2
    }
}
