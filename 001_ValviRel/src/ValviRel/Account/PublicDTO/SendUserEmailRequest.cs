/*
 * Asks for an email to be sent: the address must be non-blank, resendType is always written even
 * when null, and product is left out of output when null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class SendUserEmailRequest
{
    [JsonPropertyName("email")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public string Email { get; set; }

    [JsonPropertyName("resendType")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public ResendType? ResendType { get; set; }

    [JsonPropertyName("product")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public RegisterAccountProductType? Product { get; set; }

}
