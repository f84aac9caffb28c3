/*
 * Serializable workspace entry with a name, a list of specialties and a recommended flag. Every
 * property is written to JSON, even when it is empty or false.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class ExampleWorkspace
    {
        /// <summary>
        /// Validation rejects a null name but accepts an empty one.
        /// </summary>
        [JsonPropertyName("name")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonPropertyName("specialties")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required]
        public ImmutableArray<Specialty> Specialties { get; set; }

        /// <summary>
        /// Written as false rather than left out when it is not set.
        /// </summary>
        [JsonPropertyName("isRecommended")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsRecommended { get; set; }
    }
}
