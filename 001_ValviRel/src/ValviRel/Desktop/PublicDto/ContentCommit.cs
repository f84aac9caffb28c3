/*
 * Pairs an optional commit identity with an optional immutable array of untyped command objects.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

using System.Collections.Immutable;

public class ContentCommit
{
    public CommitIdentity? Identity { get; set; }
    public ImmutableArray<object>? Commands { get; set; }
}
