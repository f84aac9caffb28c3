/*
 * Carries one organisation's details for JSON output. Unlike the search responses, most properties
 * use WhenWritingDefault, so keys whose values are null, zero or false are omitted, and clients
 * must treat missing keys as unset. Only workspaceSpecialties and status are written
 * unconditionally.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class Organisation
{
    /// <summary>
    /// Because this is nullable, only null is dropped, and an OrgId of 0 is still written.
    /// </summary>
    [JsonPropertyName("orgId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int? OrgId { get; set; }

    [JsonPropertyName("organisationName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? OrganisationName { get; set; }

    [JsonPropertyName("description")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? Description { get; set; }

    [JsonPropertyName("roleCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? RoleCode { get; set; }

    [JsonPropertyName("nationalCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? NationalCode { get; set; }

    [JsonPropertyName("organisationNodeName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? OrganisationNodeName { get; set; }

    [JsonPropertyName("settings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public FlemingSettings? Settings { get; set; }

    /// <summary>
    /// This is a plain int, so a value of 0 cannot be told apart from no default workspace, because
    /// the key is omitted in both cases.
    /// </summary>
    [JsonPropertyName("defaultWorkspaceId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int DefaultWorkspaceId { get; set; }

    /// <summary>
    /// Always written, so it must be assigned first, because serializing a default ImmutableArray
    /// throws.
    /// </summary>
    [JsonPropertyName("workspaceSpecialties")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<string> WorkspaceSpecialties { get; set; }

    /// <summary>
    /// Written even when the enum holds its default value, so the status key is always present.
    /// </summary>
    [JsonPropertyName("status")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public WorkspaceStatus Status { get; set; }

    [JsonPropertyName("statusLastUpdatedAt")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public DateTimeOffset? StatusLastUpdatedAt { get; set; }

    [JsonPropertyName("latestIntegratedSystem")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public PrincipalSystemDto? LatestIntegratedSystem { get; set; }

    [JsonPropertyName("patientInitiatedIdentifier")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string? PatientInitiatedIdentifier { get; set; }

    /// <summary>
    /// Initialised to an empty summary. WhenWritingDefault drops only null for reference types, so
    /// an address object is written unless this is set to null.
    /// </summary>
    [JsonPropertyName("address")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public AddressSummary Address { get; set; } = new();
}
