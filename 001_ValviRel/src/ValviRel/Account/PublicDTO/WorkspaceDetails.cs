/*
 * Immutable summary of one workspace: id, name, status, creation time, specialty names and
 * description.
 */
using System.Collections.Immutable;

namespace Valvirel.Account.PublicDto
{
    public record WorkspaceDetails(
        int Id,
        string Name,
        WorkspaceStatus Status,
        System.DateTimeOffset CreatedAt,
        ImmutableArray<string> Specialty,
        string Description
    );
}
