/*
 * Reports whether a user id and code were valid, using PascalCase JSON keys; a null flag is
 * omitted, but false is still written.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class ResetPasswordResponse
{
    [JsonPropertyName("UserIdValid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? UserIdValid { get; set; }

    [JsonPropertyName("CodeValid")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool? CodeValid { get; set; }
}
