/*
 * Enumerates two remote authentication destinations with lowercase member names, so
 * System.Text.Json writes them as "home" and "scribe".
 */
namespace Valvirel.Account.PublicDto
{
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum RemoteAuthDestinationName
    {
        [Display(Description = "home")]
        home = 0,
        [Display(Description = "scribe")]
        scribe = 1,
    }
}
