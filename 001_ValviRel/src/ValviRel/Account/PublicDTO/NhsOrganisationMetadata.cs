/*
 * Two organisation flags, for multiple-workspace support and mental-health-trust status. Both are
 * written explicitly even when false.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class NhsOrganisationMetadata
    {
        [JsonPropertyName("supportsMultipleWorkspaces")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool SupportsMultipleWorkspaces { get; set; }

        [JsonPropertyName("isMentalHealthTrust")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool IsMentalHealthTrust { get; set; }
    }
}
