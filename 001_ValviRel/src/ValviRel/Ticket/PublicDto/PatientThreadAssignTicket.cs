/*
 * Ticket state-change request that carries the assignee to set.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadAssignTicket: PatientTicketChangeStateBase
    {
        public PatientThreadAssignee Assignee { get; set; }
    }
}
