/*
 * Body for posting commands, holding an organisation id, commit details and commands; each is
 * required, so every object initializer must set all three.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

using System.Collections.Immutable;

public class ContentPostObject
{
    public required int OrganisationId { get; set; }
    public required string CommitDetails { get; set; }
    public required ImmutableArray<object> Commands { get; set; }
}
