/*
 * Holds a specialty id and name compared by value, so two instances are equal when both fields
 * match, and then they also hash alike.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

// ReSharper disable CheckNamespace
namespace Valvirel.Account.PublicDto;
// ReSharper restore CheckNamespace

/// <summary>
/// Measure specialty the User represents
/// </summary>
public class Specialty
{
    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int Id { get; set; }

    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = true)]
    public string Name { get; set; }

    public override bool Equals(object obj)
    {
        var other = obj as Specialty;
        // A null or other-type argument makes other?.Id null, which never equals an int Id, so
        // that case returns false.
        return other?.Id == Id && other?.Name == Name;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode() ^ Name.GetHashCode();
    }
}
