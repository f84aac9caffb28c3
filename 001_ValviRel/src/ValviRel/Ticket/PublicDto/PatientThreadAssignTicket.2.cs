using Valvirel.Ticket.PublicDto;

namespace valviRel.Ticket.PublicDto
{
    public class PatientThreadAssignTicket : PatientTicketChangeStateBase
    {
        public PatientThreadAssignee Assignee { get; set; }
    }
}
