/*
 * Identifies an inbox folder by the view it shows, scoped to a user, a user group, or neither.
 */
using Valvirel.Ticket.PublicDto.Conversations;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketFolder
    {
        public string UserId { get; set; }

        public string UserGroupId { get; set; }

        public View ViewType { get; set; }

        /// <summary>
        /// Values are numbered explicitly from 0 to 24 with no gaps. Reordering the members keeps
        /// the numbers, but changing a number alters any value already stored or sent as that
        /// number.
        /// </summary>
        public enum View
        {
            None = 0,
            OpenTickets = 1,
            Mentions = 2,
            PracticeInbox = 3,
            Sent = 4,
            Failed = 5,
            Done =6,
            Scheduled = 7,
            UserInbox = 8,
            UsersTeams = 9,
            OtherTeams = 10,
            PatientSingleResponse = 11,
            ToAssign = 12,
            UserSent = 13,
            UserFailed = 14,
            UserDone = 15,
            UserScheduled = 16,
            PatientTriage = 17,
            ToAssignTriageAdmin = 18,
            ToAssignTriageMedical = 19,
            PracticeInboxAndSent = 20,
            UserInboxMentionsAndSent = 21,
            PatientAppointmentRequest = 22,
            PracticeGroupTeams = 23,
            ToAssignTriageSelfReferral = 24
        }
    }
}
