/*
 * Body holding one secondary email address; its key is written even when the value is null.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class UserSecondaryEmailUpdate
    {
        [JsonPropertyName("secondaryEmail")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public string SecondaryEmail { get; set; }
    }
}
