/*
 * Record describing a user's link to an organisation node, compared by value, with id and role
 * always serialized.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public record OrganisationNodeUser
{
    /// <summary>
    /// The required modifier forces object initializers to set this, yet null is allowed and is
    /// then omitted from the JSON.
    /// </summary>
    [JsonPropertyName("nationalCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public required string? NationalCode { get; set; }

    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public required string? Name { get; set; }

    [JsonPropertyName("role")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public OrganisationNodeUserRole Role { get; set; }
}
