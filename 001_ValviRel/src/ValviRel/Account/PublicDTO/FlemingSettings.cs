/*
 * Adds two user-status flags to the base settings payload. Both flags are always serialized, so
 * false appears explicitly in the JSON.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class FlemingSettings : SettingsFeaturesBase
    {
        [JsonPropertyName("isApprovedUser")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsApprovedUser { get; set; }

        [JsonPropertyName("isAdminUser")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsAdminUser { get; set; }
    }
}
