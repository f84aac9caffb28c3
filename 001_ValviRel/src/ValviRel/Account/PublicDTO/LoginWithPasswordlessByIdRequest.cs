/*
 * Identifies a user by id and carries a passwordless token and a correlation id for the login.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class LoginWithPasswordlessByIdRequest
    {
        /// <summary>
        /// Validation fails when the id or the token is null, empty or whitespace.
        /// </summary>
        [JsonPropertyName("applicationUserId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required]
        public string ApplicationUserId { get; set; }

        [JsonPropertyName("passwordlessToken")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required]
        public string PasswordlessToken { get; set; }

        /// <summary>
        /// Not required, but written to JSON even when it is null.
        /// </summary>
        [JsonPropertyName("loginCorrelationId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public string LoginCorrelationId { get; set; }
    }
}
