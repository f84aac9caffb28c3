/*
 * Wraps a list of example workspaces under an exampleWorkspaces key, which is written to JSON even
 * when the list is empty.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class NhsOrganisationExampleWorkspaces
{
    [JsonPropertyName("exampleWorkspaces")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required]
    public ImmutableArray<ExampleWorkspace> ExampleWorkspaces { get; set; }
}
