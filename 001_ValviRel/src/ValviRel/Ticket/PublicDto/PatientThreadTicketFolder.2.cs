/*
 * Identifies a ticket folder by view type, optionally narrowed to one user or user group by string
 * id.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketFolder
    {
        public enum View
        {
            /// <summary>
            /// None takes the default value 0, so a folder whose ViewType is never set reads as
            /// None. The other members have explicit numbers, which must stay unchanged wherever
            /// they are stored or sent as numbers.
            /// </summary>
            None,
            OpenTickets = 1,
            Mentions = 2,
            PracticeInbox = 3,
            Sent = 4,
            Failed = 5,
            Done = 6,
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
            ToAssignTriageSelfReferral = 24,
        }
        public View ViewType { get; set; }

        public string UserId { get; set; }

        public string UserGroupId { get; set; }
    }
}
