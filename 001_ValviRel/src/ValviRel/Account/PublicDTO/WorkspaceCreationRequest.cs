/*
 * Input for creating a workspace: a national code, a name, an optional description and specialty
 * ids, example and recommended flags, and a user email address. The first three are init-only and
 * fixed once the object is built, while the rest can still be changed after construction.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class WorkspaceCreationRequest
    {
        [JsonPropertyName("nationalCode")]
        public string NationalCode { get; init; }

        [JsonPropertyName("name")]
        public string WorkspaceName { get; init; }
        
        [JsonPropertyName("description")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string Description { get; init; }

        /// <summary>
        /// The JSON key is spelled specialities, while the property is named Specialties.
        /// </summary>
        [JsonPropertyName("specialities")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<int>? Specialties { get; set; }

        [JsonPropertyName("isExample")]
        public bool? IsExample { get; set; }

        [JsonPropertyName("isRecommended")]
        public bool? IsRecommended { get; set; }
        
        [JsonPropertyName("valvirelUserEmailAddress")]
        public string ValvirelUserEmailAddress { get; set; }
    }
}
