/*
 * Wraps a feature list in an immutable array under the features key, always written when
 * serialized.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;
public class SettingsFeaturesBase
{
    [JsonPropertyName("features")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<Feature> Features { get; set; }
}
