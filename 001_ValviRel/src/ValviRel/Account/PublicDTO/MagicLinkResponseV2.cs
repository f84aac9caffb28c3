/*
 * Has the same three nullable fields as MagicLinkResponse but uses camelCase JSON names. A false
 * flag is still written, because only null counts as the default.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class MagicLinkResponseV2
    {
        [JsonPropertyName("emailConfirmed")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? EmailConfirmed { get; set; }

        [JsonPropertyName("tokenValid")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? TokenValid { get; set; }

        [JsonPropertyName("launchUrl")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string LaunchUrl { get; set; }
    }
}
