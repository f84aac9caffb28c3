/*
 * Holds a mobile number whose key is always written, even when null.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class UserPhoneNumberUpdate
{
    [JsonPropertyName("mobileNumber")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string MobileNumber { get; set; }
}
