/*
 * Organisation payload with an id, a name, an ODS code, an address and two flags. The strings and
 * the address are always written to JSON, while the flags are written only when true.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class NhsOrganisationDto
    {
        /// <summary>
        /// Validation rejects a null id but allows an empty one. Name and OdsCode follow the same
        /// rule.
        /// </summary>
        [JsonPropertyName("id")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string Name { get; set; }

        [JsonPropertyName("odsCode")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public string OdsCode { get; set; }

        /// <summary>
        /// False is omitted from JSON, so readers have to treat a missing hasMembers as false. The
        /// same applies to supportsMultipleWorkspaces.
        /// </summary>
        [JsonPropertyName("hasMembers")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool HasMembers { get; set; }

        [JsonPropertyName("supportsMultipleWorkspaces")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool SupportsMultipleWorkspaces { get; set; }

        /// <summary>
        /// Starts as a new Address, so a newly built object passes the Required check and
        /// serializes a non-null address unless the property is overwritten.
        /// </summary>
        [JsonPropertyName("address")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required]
        public Address Address { get; set; } = new();
    }
}
