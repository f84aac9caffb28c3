/*
 * Simple message content plus a required array of linked items, such as attachments.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto.Conversations.Contents;

public record LinkedMessageContent : SimpleMessageContent
{
    public required ImmutableArray<LinkedItem> LinkedItems { get; init; }
}
