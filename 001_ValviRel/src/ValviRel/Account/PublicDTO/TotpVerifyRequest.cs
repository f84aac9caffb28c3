/*
 * Adds an always-serialized setup key to the inherited code and rememberMe fields.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class TotpVerifyRequest : TotpValidateRequest
{
    [JsonPropertyName("setupKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string SetupKey { get; set; }
}
