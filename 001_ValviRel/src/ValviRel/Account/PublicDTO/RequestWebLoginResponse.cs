/*
 * Returns a user id and web login token; both keys are always written, and Required with
 * AllowEmptyStrings lets empty strings validate while null fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class RequestWebLoginResponse
{
    [JsonPropertyName("userId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string UserId { get; set; }

    [JsonPropertyName("webLoginToken")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string WebLoginToken { get; set; }
}
