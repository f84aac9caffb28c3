/*
 * Shapes the JSON for a paged pharmacy search, giving each pharmacy's id, name, code, address and
 * a membership flag. As in the organisation responses, most keys are written even when empty.
 * HasMembers is the exception and is left out whenever it is false.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class NhsPharmaciesResponse
{
    /// <summary>
    /// Assign before serializing, because a default ImmutableArray throws when enumerated.
    /// </summary>
    [JsonPropertyName("nhsPharmacies")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<NhsPharmacy> NhsPharmacies { get; set; }

    [JsonPropertyName("totalCount")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int TotalCount { get; set; }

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

public class NhsPharmacy
{
    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? Name { get; set; }

    [JsonPropertyName("odsCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string? OdsCode { get; set; }

    /// <summary>
    /// WhenWritingDefault drops the key for false, so a client sees hasMembers only when it is true
    /// and must treat its absence as false.
    /// </summary>
    [JsonPropertyName("hasMembers")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool HasMembers { get; set; }

    /// <summary>
    /// Starts as an empty Address, so the required key is present without the caller building one.
    /// </summary>
    [JsonPropertyName("address")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public Address Address { get; set; } = new();
}
