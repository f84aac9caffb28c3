/*
 * Immutable pair of a workspace name and one PatientThreadTicket, set only through the
 * constructor, with no null checks.
 */
namespace Valvirel.Ticket.PublicDto.Patient {
    public class PatientTicketViewResponse {
        public PatientTicketViewResponse(string workspaceName, PatientThreadTicket ticket) {
            WorkspaceName = workspaceName;
            Ticket = ticket;
        }
        
        public string WorkspaceName { get; }
        public PatientThreadTicket Ticket { get; }
    }
}
