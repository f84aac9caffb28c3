/*
 * Login credentials with an optional product type, which is omitted from JSON output while null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class LoginRequest
    {
        /// <summary>
        /// Required without AllowEmptyStrings, so validation fails when the user name or the
        /// password is null, empty or whitespace.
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
    }
}
