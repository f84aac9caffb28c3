/*
 * Describes unread ticket counts: a total, a count for the current user and their groups, and
 * breakdowns per assigned user and per group. AssignedUser and AssignedUserGroup share
 * TicketsCounterBase, which holds the unread ticket identities and a count. Values are set once in
 * constructors and never checked against each other.
 */
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto {
    public class UnreadTickets {
        public UnreadTickets(int totalUnreadTicketCount,
                             int currentUserAndGroupsUnreadTicketCount,
                             ImmutableArray<AssignedUser> assignedUsers,
                             ImmutableArray<AssignedUserGroup> assignedUserGroups) {
            TotalUnreadTicketCount = totalUnreadTicketCount;
            CurrentUserAndGroupsUnreadTicketCount = currentUserAndGroupsUnreadTicketCount;
            AssignedUserGroups = assignedUserGroups;
            AssignedUsers = assignedUsers;
        }

        public int TotalUnreadTicketCount { get; }
        public int CurrentUserAndGroupsUnreadTicketCount { get; }
        public ImmutableArray<AssignedUserGroup> AssignedUserGroups { get; }
        public ImmutableArray<AssignedUser> AssignedUsers { get; }
    }

    public class AssignedUserGroup : TicketsCounterBase {
        /// <summary>
        /// Argument order differs from the base constructor: here the count comes before the ticket
        /// list, and the call swaps them.
        /// </summary>
        public AssignedUserGroup(string userGroupId, int unreadTicketsCount, ImmutableArray<TicketIdentity> unreadTickets) : base(unreadTickets, unreadTicketsCount) {
            UserGroupId = userGroupId;
        }

        public string UserGroupId { get; }
    }

    public class AssignedUser : TicketsCounterBase {
        public AssignedUser(string userId, int unreadTicketsCount, ImmutableArray<TicketIdentity> unreadTickets) : base(unreadTickets, unreadTicketsCount) {
            UserId = userId;
        }

        public string UserId { get; }
    }

    public abstract class TicketsCounterBase {
        /// <summary>
        /// The count is passed in, not derived from the list, so UnreadTicketsCount can differ from
        /// UnreadTickets.Length. For example, a count of 12 may arrive with 10 identities.
        /// </summary>
        public TicketsCounterBase(ImmutableArray<TicketIdentity> unreadTickets, int unreadTicketsCount) {
            UnreadTickets = unreadTickets;
            UnreadTicketsCount = unreadTicketsCount;
        }

        public ImmutableArray<TicketIdentity> UnreadTickets { get; }
        public int UnreadTicketsCount { get; }
    }
}
