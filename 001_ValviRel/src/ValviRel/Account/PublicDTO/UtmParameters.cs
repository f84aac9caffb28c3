/*
 * Groups the campaign-tracking values of a visit into one JSON object: the five UTM fields plus an
 * external referrer, a next value and a user source. Every property is an optional string that is
 * dropped from the output when null, so only the parameters actually captured are sent.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class UtmParameters
    {
        [JsonPropertyName("utmSource")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UtmSource { get; set; }

        [JsonPropertyName("utmMedium")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UtmMedium { get; set; }

        [JsonPropertyName("utmCampaign")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UtmCampaign { get; set; }

        [JsonPropertyName("utmTerm")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UtmTerm { get; set; }

        [JsonPropertyName("utmContent")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UtmContent { get; set; }

        [JsonPropertyName("externalReferrer")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string ExternalReferrer { get; set; }

        /// <summary>
        /// Written under the short key next; this type holds whatever string it is given and does
        /// no checks on it.
        /// </summary>
        [JsonPropertyName("next")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string Next { get; set; }

        [JsonPropertyName("userSource")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UserSource { get; set; }
    }
}
