/*
 * Inbound payload listing unread item ids grouped by ticket. Both values are nullable, so a
 * message can leave them out, and handlers must check HasValue before reading the array or the
 * flag.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Enums;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class ForwardUnreadItemsRequest
{
    public ForwardUnreadItemsRequest(ImmutableArray<UnreadItemsInTicket>? tickets, bool? isConnectedToSignalR)
    {
        Tickets = tickets;
        IsConnectedToSignalR = isConnectedToSignalR;
    }

    public ImmutableArray<UnreadItemsInTicket>? Tickets { get; }

    public bool? IsConnectedToSignalR { get; }
}

/// <summary>
/// Each ticket id is paired with the ids of its unread items.
/// </summary>
public record UnreadItemsInTicket(string TicketId, ImmutableArray<string> ItemIds);
