/*
 * Builds the ticket summary for one organisation and its current user. One factory method serves
 * users who are not yet approved: it lists only that user as active and leaves every other list
 * empty. The other factory merges summary details with the initial unread items. Properties stay
 * public, settable and nullable, so other code may also fill or change them directly.
 */
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class PatientThreadTicketSummary {
        /// <summary>
        /// Every list is set to an empty array rather than left null, so readers can enumerate them
        /// without null checks. ActiveUsers holds exactly one element, currentUser, and the
        /// approval status is taken as passed.
        /// </summary>
        public static PatientThreadTicketSummary ForUnapprovedUsers(int organisationId, PatientThreadUser currentUser, OrganisationUserApprovalStatus status ) {
            return new PatientThreadTicketSummary() {
                CurrentUser = currentUser,
                CurrentOrganisationUserApprovalStatus = status,
                OrganisationId = organisationId,
                ActiveUsers = ImmutableArray.Create(new[] { currentUser }),
                AllOrganisationUserGroups = ImmutableArray<PatientThreadUserGroupUserMembership>.Empty,
                Folders = ImmutableArray<PatientThreadTicketFolder>.Empty,
                UnreadItems = ImmutableArray<PatientThreadItemTransportPush>.Empty,
                ReferencedNotePatients = ImmutableArray<PatientThreadPatientId>.Empty,
                ReferencedNoteUsers = ImmutableArray<PatientThreadUser>.Empty,
                ReferencedNoteUserGroups =  ImmutableArray<PatientThreadUserGroup>.Empty,
            };
        }

        /// <summary>
        /// Copies the organisation, user, approval status, active users, groups and folders from
        /// details, and the unread items and the three referenced-note lists from items.
        /// AllOrganisationUserGroups is filled from details.ActiveUserGroups.
        /// </summary>
        public static PatientThreadTicketSummary FromDetailsAndItems(
            PatientThreadSummaryDetails details,
            PatientThreadInitialUnreadItems items) {

            return new PatientThreadTicketSummary {
                OrganisationId = details.OrganisationId,
                CurrentUser = details.CurrentUser,
                CurrentOrganisationUserApprovalStatus = details.CurrentOrganisationUserApprovalStatus,
                ActiveUsers = details.ActiveUsers,
                AllOrganisationUserGroups = details.ActiveUserGroups,
                Folders = details.Folders,
                UnreadItems = items.UnreadItems,
                ReferencedNoteUsers = items.ReferencedNoteUsers,
                ReferencedNotePatients = items.ReferencedNotePatients,
                ReferencedNoteUserGroups = items.ReferencedNoteUserGroups,
            };
        }

        public int? OrganisationId { get; set; }
        public PatientThreadUser? CurrentUser { get; set; }
        public OrganisationUserApprovalStatus? CurrentOrganisationUserApprovalStatus { get; set; }
        public ImmutableArray<PatientThreadUser>? ActiveUsers { get; set; }
        public ImmutableArray<PatientThreadUserGroupUserMembership>? AllOrganisationUserGroups { get; set; }
        public ImmutableArray<PatientThreadTicketFolder>? Folders { get; set; }
        public ImmutableArray<PatientThreadItemTransportPush>? UnreadItems { get; set; }
        public ImmutableArray<PatientThreadUser>? ReferencedNoteUsers { get; set; }
        public ImmutableArray<PatientThreadPatientId>? ReferencedNotePatients { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? ReferencedNoteUserGroups { get; set; }
    }
}
