/*
 * A ticket state-change request that also carries the assignee.
 */
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadAssignTicket : PatientTicketChangeStateBase
    {
        public PatientThreadAssignee Assignee { get; set; }
    }
}
