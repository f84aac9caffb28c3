/*
 * Holds content fetched for one organisation: a version string, its commits and the latest command
 * id, each nullable.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

using System.Collections.Immutable;

public class ContentGetObject
{
    public int? OrganisationId { get; set; }

    public string? Version { get; set; }

    public ImmutableArray<ContentCommit>? Commits { get; set; }

    public int? LatestCommandId { get; set; }
}
