/*
 * Enumerates contact field errors, which System.Text.Json serializes as member names.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ContactFieldError
    {
        Invalid,
        NotSecure,
        CannotBeNull,
    }
}
