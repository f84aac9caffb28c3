/*
 * Records a change in a ticket's state (assignment, done, reopened, matched, urgency or unmatched)
 * as a thread entry. The entry holds the acting user, the assignee, whether that assignee is the
 * latest one, and the per-user and per-group state arrays.
 */
using Valvirel.Ticket.PublicDto.Conversations;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketStateChangeNote : PatientThreadItem<PatientThreadContentTicketStateChangeNote>
    {
    }

    public class PatientThreadContentTicketStateChangeNote : PatientThreadContent
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.TicketStateChangeNote;
        public TicketState State { get; set; }
        public string CreatedByUserId { get; set; }
        public PatientThreadAssignee Assignee { get; set; }
        public bool IsLatestAssignee { get; set; }
        public ImmutableArray<NoteUserState>? UserStates { get; set; }
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }

        /// <summary>
        /// The numbers are set explicitly and 0 is None, so a value that was never set reads as
        /// None.
        /// </summary>
        public enum TicketState
        {
            None = 0,
            Assignment = 1,
            Done = 2,
            ReOpened = 3,
            PatientMatch = 4,
            Urgent = 5,
            NonUrgent = 6,
            UnmatchPatient = 7
        }
    }
}
