/*
 * Request body carrying a two-factor access code and an optional remember flag.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class VerifyTwoFactorRequest
    {
        [JsonPropertyName("accessCode")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public string AccessCode { get; set; }

        /// <summary>
        /// Nullable, so an absent choice stays distinct from false; a null value is not written.
        /// </summary>
        [JsonPropertyName("rememberTwoFactor")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public bool? RememberTwoFactor { get; set; }
    }
}
