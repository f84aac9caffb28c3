/*
 * Has the same credential fields as LoginRequest plus a nullable simulateMfa switch. Product and
 * simulateMfa are left out of JSON only while they are null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class LoginRequestWithMfaOption
{
    /// <summary>
    /// Validation rejects a null, empty or whitespace user name, and the password follows the same
    /// rule.
    /// </summary>
    [JsonPropertyName("userName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public string UserName { get; set; }

    [JsonPropertyName("password")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public string Password { get; set; }

    [JsonPropertyName("product")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public RegisterAccountProductType? Product { get; set; }

    /// <summary>
    /// For a bool? only null counts as the default, so false is still written to JSON.
    /// </summary>
    [JsonPropertyName("simulateMfa")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? SimulateMfa { get; set; }
}
