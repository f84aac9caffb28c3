/*
 * Organisation-level context for the current user: approval status, active and pending users, user
 * groups, folders and outcome labels.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadSummaryDetails
    {
        /// <summary>
        /// Builds a minimal result for a user awaiting approval. The current user is the only
        /// member of both ActiveUsers and PendingUsers, and the group, folder and label arrays are
        /// empty, not null. If currentUser is null, the two user arrays each hold one null element.
        /// </summary>
        public static PatientThreadSummaryDetails ForUnapprovedUsers(int organisationId, PatientThreadUser currentUser, OrganisationUserApprovalStatus status)
        {
            return new PatientThreadSummaryDetails
            {
                CurrentUser = currentUser,
                CurrentOrganisationUserApprovalStatus = status,
                OrganisationId = organisationId,
                ActiveUsers = ImmutableArray.Create(currentUser),
                PendingUsers = ImmutableArray.Create(currentUser),
                ActiveUserGroups = ImmutableArray<PatientThreadUserGroupUserMembership>.Empty,
                Folders = ImmutableArray<PatientThreadTicketFolder>.Empty,
                ConversationOutcomeLabels = ImmutableArray<Label>.Empty
            };
        }

        public int? OrganisationId { get; set; }
        public PatientThreadUser CurrentUser { get; set; }
        public OrganisationUserApprovalStatus? CurrentOrganisationUserApprovalStatus { get; set; }
        public ImmutableArray<PatientThreadUser>? ActiveUsers { get; set; }
        public ImmutableArray<PatientThreadUser>? PendingUsers { get; set; }
        public ImmutableArray<PatientThreadUserGroupUserMembership>? ActiveUserGroups { get; set; }
        public ImmutableArray<PatientThreadTicketFolder>? Folders { get; set; }
        public ImmutableArray<Label>? ConversationOutcomeLabels { get; set; }
    }
}
