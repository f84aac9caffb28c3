/*
 * Signs out everywhere using a token that must be non-blank and is always written; the email is
 * optional and omitted from output when null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class SignOutEverywhereViaTokenRequest
{

    [JsonPropertyName("email")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string Email { get; set; }

    [JsonPropertyName("signoutEverywhereToken")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public string SignoutEverywhereToken { get; set; }
}
