/*
 * Reports whether the data protection agreement is accepted and whether the user can accept it;
 * both flags are always serialized, including false.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class UserDataProtectionAgreementResponse
{

    [JsonPropertyName("accepted")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool Accepted { get; set; }

    [JsonPropertyName("userCanAccept")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool UserCanAccept { get; set; }
}
