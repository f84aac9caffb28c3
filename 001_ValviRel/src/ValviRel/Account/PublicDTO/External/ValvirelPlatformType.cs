/*
 * Enumerates three platforms, which System.Text.Json serializes as member names rather than
 * numbers.
 */
namespace Valvirel.Account.PublicDto.External
{
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ValvirelPlatformType
    {
        Web,
        Desktop,
        Mobile
    }
}
