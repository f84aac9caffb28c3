/*
 * Same two validity flags as the PascalCase response, but with camelCase keys; null flags are
 * omitted and false is written.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class ResetPasswordResponseV2
{
    [JsonPropertyName("userIdValid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? UserIdValid { get; set; }

    [JsonPropertyName("codeValid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? CodeValid { get; set; }
}
