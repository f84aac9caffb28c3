/*
 * Collects per-user message counts for a workspace; the array must be supplied at initialisation.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto.ConversationStatistics;

public class WorkspaceUserMessageStatistics
{
    public required ImmutableArray<UserMessageStatistics> UserMessageStatistics { get; init; }
}
