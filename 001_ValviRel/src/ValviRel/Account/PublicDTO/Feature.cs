/*
 * Named on/off flag. Both properties are left out of JSON while they hold defaults, so a disabled
 * feature with no name serializes as an empty object.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class Feature
    {
        [JsonPropertyName("name")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Name { get; set; }

        [JsonPropertyName("isEnabled")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool IsEnabled { get; set; }
    }
}
