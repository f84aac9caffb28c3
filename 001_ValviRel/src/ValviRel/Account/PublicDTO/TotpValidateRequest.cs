/*
 * Takes a required non-blank code and an optional flag read from the rememberMe key into
 * RememberTwoFactor, omitted from output when null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class TotpValidateRequest
{
    [JsonPropertyName("code")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required()]
    public string Code { get; set; }

    [JsonPropertyName("rememberMe")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? RememberTwoFactor { get; set; }
}
