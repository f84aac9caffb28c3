using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>The unread count of each organisation the user is in.</summary>
    public class PatientThreadUnreadSummary
    {
        public PatientThreadUnreadSummary(ImmutableArray<OrgUnread> orgUnreadMessages) => OrgUnreadMessages = orgUnreadMessages;

        public ImmutableArray<OrgUnread> OrgUnreadMessages { get; }

        public record OrgUnread(OrgId Org, int Unreads);

        /// <summary>The unread item ids of one conversation.</summary>
        public record UnreadItemsInTicket(string TicketId, ImmutableArray<string> ItemIds);
    }
}
