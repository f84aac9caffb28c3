/*
 * Describes the current user's organisation context: the user, their approval status, the active
 * users and user groups, the available folders and the conversation outcome labels.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadSummaryDetails
    {
        /// <summary>
        /// Builds a minimal summary in which the current user is the only active user, and user
        /// groups, folders and outcome labels are empty arrays, so nothing else from the
        /// organisation is listed. The given approval status and organisation id are passed through
        /// unchanged.
        /// </summary>
        public static PatientThreadSummaryDetails ForUnapprovedUsers(
            int organisationId,
            PatientThreadUser currentUser,
            OrganisationUserApprovalStatus status)
        {
            return new PatientThreadSummaryDetails
            {
                CurrentUser = currentUser,
                CurrentOrganisationUserApprovalStatus = status,
                OrganisationId = organisationId,
                ActiveUsers = ImmutableArray.Create(currentUser),
                ActiveUserGroups = ImmutableArray<PatientThreadUserGroupUserMembership>.Empty,
                Folders = ImmutableArray<PatientThreadTicketFolder>.Empty,
                ConversationOutcomeLabels = ImmutableArray<Label>.Empty
            };
        }


        public int? OrganisationId { get; set; }
        public PatientThreadUser CurrentUser { get; set; }
        public OrganisationUserApprovalStatus? CurrentOrganisationUserApprovalStatus { get; set; }
        public ImmutableArray<PatientThreadUser>? ActiveUsers { get; set; }
        public ImmutableArray<PatientThreadUserGroupUserMembership>? ActiveUserGroups { get; set; }
        public ImmutableArray<PatientThreadTicketFolder>? Folders { get; set; }
        public ImmutableArray<Label>? ConversationOutcomeLabels { get; set; }
    }
}
