/*
 * The initial summary a client receives, combining organisation context with the unread items and
 * the users, patients and groups those items reference. It is either a minimal form for unapproved
 * users or a merge of a PatientThreadSummaryDetails and a PatientThreadInitialUnreadItems.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketSummary
    {
        /// <summary>
        /// Unlike the details version, this type has no PendingUsers, so the current user appears
        /// only in ActiveUsers. Every other array is set to empty rather than null.
        /// </summary>
        public static PatientThreadTicketSummary ForUnapprovedUsers(int organisationId, PatientThreadUser currentUser, OrganisationUserApprovalStatus status)
        {
            return new PatientThreadTicketSummary
            {
                CurrentUser = currentUser,
                CurrentOrganisationUserApprovalStatus = status,
                OrganisationId = organisationId,
                ActiveUsers = ImmutableArray.Create(currentUser),
                AllOrganisationUserGroups = ImmutableArray<PatientThreadUserGroupUserMembership>.Empty,
                Folders = ImmutableArray<PatientThreadTicketFolder>.Empty,
                UnreadItems = ImmutableArray<PatientThreadItemTransportPush>.Empty,
                ReferencedNotePatients = ImmutableArray<PatientThreadPatientId>.Empty,
                ReferencedNoteUsers = ImmutableArray<PatientThreadUser>.Empty,
                ReferencedNoteUserGroups = ImmutableArray<PatientThreadUserGroup>.Empty
            };
        }

        /// <summary>
        /// Copies fields across one for one, with details.ActiveUserGroups becoming
        /// AllOrganisationUserGroups. The details' PendingUsers and ConversationOutcomeLabels have
        /// no counterpart here and are dropped. Null arrays stay null because nothing is defaulted.
        /// A null details or items throws NullReferenceException.
        /// </summary>
        public static PatientThreadTicketSummary FromDetailsAndItems(PatientThreadSummaryDetails details, PatientThreadInitialUnreadItems items)
        {
            return new PatientThreadTicketSummary
            {
                OrganisationId = details.OrganisationId,
                CurrentUser = details.CurrentUser,
                CurrentOrganisationUserApprovalStatus = details.CurrentOrganisationUserApprovalStatus,
                ActiveUsers = details.ActiveUsers,
                AllOrganisationUserGroups = details.ActiveUserGroups,
                Folders = details.Folders,
                UnreadItems = items.UnreadItems,
                ReferencedNoteUsers = items.ReferencedNoteUsers,
                ReferencedNotePatients = items.ReferencedNotePatients,
                ReferencedNoteUserGroups = items.ReferencedNoteUserGroups
            };
        }

        public int? OrganisationId { get; set; }
        public PatientThreadUser CurrentUser { get; set; }
        public OrganisationUserApprovalStatus? CurrentOrganisationUserApprovalStatus { get; set; }
        public ImmutableArray<PatientThreadUser>? ActiveUsers { get; set; }
        /// <summary>
        /// Filled from the details' ActiveUserGroups, so despite the name it holds whatever that
        /// source held.
        /// </summary>
        public ImmutableArray<PatientThreadUserGroupUserMembership>? AllOrganisationUserGroups { get; set; }
        public ImmutableArray<PatientThreadTicketFolder>? Folders { get; set; }
        public ImmutableArray<PatientThreadItemTransportPush>? UnreadItems { get; set; }
        public ImmutableArray<PatientThreadUser>? ReferencedNoteUsers { get; set; }
        public ImmutableArray<PatientThreadPatientId>? ReferencedNotePatients { get; set; }
        public ImmutableArray<PatientThreadUserGroup>? ReferencedNoteUserGroups { get; set; }
    }
}
