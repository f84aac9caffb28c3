/*
 * Carries password sign-up input with data-annotation rules and fixed camelCase JSON names; the
 * four identity and password fields are always written, even when null, while the referral,
 * product, UTM and terms fields are left out when unset.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

// ReSharper disable CheckNamespace
namespace Valvirel.Account.PublicDto;
// ReSharper restore CheckNamespace

/// <summary>
/// Used by the Chrome Extension and the Desktop Application to Register a new user.
/// 
/// Sunset - will no longer be used by Desktop Application or Chrome Extension 
/// </summary>
public class RegisterRequest
{
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    [StringLength(int.MaxValue, MinimumLength = 2)]
    public string Name { get; set; }

    /// <summary>
    /// AllowEmptyStrings lets an empty email pass Required, so only null fails here; no format
    /// check is applied.
    /// </summary>
    [JsonPropertyName("email")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string Email { get; set; }

    [JsonPropertyName("confirmEmail")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string ConfirmEmail { get; set; }

    /// <summary>
    /// Each lookahead must hold over the whole value: eight or more characters, a digit, an
    /// uppercase and a lowercase letter, so Passw0rd passes and password1 fails.
    /// </summary>
    [JsonPropertyName("password")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    [StringLength(int.MaxValue, MinimumLength = 8)]
    [RegularExpression(@"(?=^.{8,}$)(?=.*[0-9])(?=.*[A-Z])(?=.*[a-z]).*$")]
    public string Password { get; set; }

    /// <summary>
    /// Only length is enforced on the confirmation, with no pattern.
    /// </summary>
    [JsonPropertyName("confirmPassword")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    [StringLength(int.MaxValue, MinimumLength = 8)]
    public string ConfirmPassword { get; set; }

    [JsonPropertyName("referralSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string ReferralSource { get; set; }

    [JsonPropertyName("product")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public RegisterAccountProductType? Product { get; set; }

    [JsonPropertyName("utmParameters")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public UtmParameters UtmParameters { get; set; }

    /// <summary>
    /// Nullable, so WhenWritingDefault drops only null; an explicit false is still written.
    /// </summary>
    [JsonPropertyName("hasAcceptedTermsService")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? HasAcceptedTermsService { get; set; }
}
