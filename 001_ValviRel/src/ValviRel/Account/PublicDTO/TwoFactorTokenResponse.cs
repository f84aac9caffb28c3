/*
 * Returns a two-factor token and a launch URL, both keys always written even when their values are
 * null.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;
public class TwoFactorTokenResponse
{
    [JsonPropertyName("token")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string Token { get; set; }

    [JsonPropertyName("launchUrl")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string LaunchUrl { get; set; }
}
