/*
 * Extends the user result with the login state and the two-factor state.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class IsLoggedInResponse : UserResult
    {
        [JsonPropertyName("isLoggedIn")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsLoggedIn { get; set; }

        /// <summary>
        /// Get-only mirror of is2FAed. Because it comes from a non-nullable bool, it is never null,
        /// so WhenWritingDefault never drops it.
        /// </summary>
        [JsonPropertyName("isTrustedDevice")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool? IsTrustedDevice => IsTwoFactorAuthenticated;

        [JsonPropertyName("is2FAed")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsTwoFactorAuthenticated { get; set; }
    }
}
