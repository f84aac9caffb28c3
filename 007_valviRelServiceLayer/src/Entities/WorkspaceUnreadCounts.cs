using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>What the inbox web page reports as unread in a workspace.</summary>
    public record WorkspaceUnreadCounts(
        int WorkspaceId,
        ImmutableArray<PatientThreadUnreadSummary.UnreadItemsInTicket> Tickets,
        int TicketCount,
        bool? IsConnectedToSignalR);
}
