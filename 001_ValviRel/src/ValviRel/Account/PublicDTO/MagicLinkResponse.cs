/*
 * Magic-link result that uses PascalCase JSON names. Each nullable field is dropped from the
 * output while null, so clients only see the values that were set.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class MagicLinkResponse
    {
        [JsonPropertyName("EmailConfirmed")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? EmailConfirmed { get; set; }

        [JsonPropertyName("TokenValid")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? TokenValid { get; set; }

        [JsonPropertyName("LaunchUrl")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string LaunchUrl { get; set; }
    }
}
