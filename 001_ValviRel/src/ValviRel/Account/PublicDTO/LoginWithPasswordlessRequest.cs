/*
 * Passwordless login input where only the token is required. The email may be null, and it is then
 * omitted from JSON output.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class LoginWithPasswordlessRequest
    {
        [JsonPropertyName("email")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string Email { get; set; }

        [JsonPropertyName("passwordlessToken")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required]
        public string PasswordlessToken { get; set; }
    }
}
