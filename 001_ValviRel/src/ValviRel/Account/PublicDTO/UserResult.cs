/*
 * Carries a user's identifier, analytics identifier, email address and full name as JSON, each
 * under its camelCase key. Every property is left out of the output when null, so a partly filled
 * result yields a shorter object instead of null values.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class UserResult
    {
        [JsonPropertyName("valviRelUserId")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string ValviRelUserId { get; set; }

        [JsonPropertyName("analyticsUserIdentifier")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string AnalyticsUserIdentifier { get; set; }

        [JsonPropertyName("email")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string Email { get; set; }

        [JsonPropertyName("fullName")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string FullName { get; set; }
    }
}
