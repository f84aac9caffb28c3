/*
 * Holds two hash strings and a creation time for a user. All three are written to JSON even when
 * they are empty or zero.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class IntercomUser
    {
        /// <summary>
        /// Validation rejects null but lets an empty string through. UserIdHash follows the same
        /// rule.
        /// </summary>
        [JsonPropertyName("userHash")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string UserHash { get; set; }

        [JsonPropertyName("userIdHash")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string UserIdHash { get; set; }

        /// <summary>
        /// Counted in whole seconds since the Unix epoch, not milliseconds.
        /// </summary>
        [JsonPropertyName("createdAtUnixTimeSeconds")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public long CreatedAtUnixTimeSeconds { get; set; }
    }
}
