/*
 * Shapes the JSON sent for organisation lookups: a single organisation, a paged search result, and
 * a list of workspaces. Every property carries JsonIgnore Never, so each key appears in the output
 * even when its value is null, zero or false, which gives clients a fixed shape. The Required
 * attributes matter only to data-annotation validation, and with AllowEmptyStrings set an empty
 * string passes while null fails.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class NhsOrganisationsResponse
{
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? Name { get; set; }

    [JsonPropertyName("nationalCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? NationalCode { get; set; }

    [JsonPropertyName("supportsMultipleWorkspaces")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool SupportsMultipleWorkspaces { get; set; }

    [JsonPropertyName("metadata")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public NhsOrganisationMetadata? Metadata { get; set; }
}

public class NhsOrganisationsSearchResponse
{
    /// <summary>
    /// Must be assigned before serialization, because a default ImmutableArray cannot be enumerated
    /// and writing it would throw.
    /// </summary>
    [JsonPropertyName("nhsOrganisations")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<NhsOrganisationDto> NhsOrganisations { get; set; }

    [JsonPropertyName("totalCount")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int TotalCount { get; set; }

    /// <summary>
    /// Always written, so an empty result still reports zero here instead of dropping the key.
    /// </summary>
    [JsonPropertyName("totalPages")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int TotalPages { get; set; }

    [JsonPropertyName("appliedSearchTerm")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? AppliedSearchTerm { get; set; }

    [JsonPropertyName("appliedLimit")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int AppliedLimit { get; set; }

    [JsonPropertyName("currentPage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int CurrentPage { get; set; }
}

public class NhsOrganisationWorkspaces
{
    [JsonPropertyName("workspaces")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<CollaborativeWorkspaceResponse> Workspaces { get; set; }
}
