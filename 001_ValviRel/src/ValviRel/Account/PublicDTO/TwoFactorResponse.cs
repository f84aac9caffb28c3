/*
 * Lists two-factor details as masked phone and secondary-email strings and a TOTP flag; each is
 * dropped from JSON when null, while a false TOTP flag is still written.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class TwoFactorResponse
{
    [JsonPropertyName("obfuscatedPhoneNumber")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string ObfuscatedPhoneNumber { get; set; }

    [JsonPropertyName("obfuscatedSecondaryEmail")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string ObfuscatedSecondaryEmail { get; set; }

    [JsonPropertyName("hasTotpEnabled")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? HasTotpEnabled { get; set; }
}
