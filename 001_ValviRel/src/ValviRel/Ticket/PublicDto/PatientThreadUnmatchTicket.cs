/*
 * A ticket state change request for unmatching, adding nothing to its base.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadUnmatchTicket : PatientTicketChangeStateBase { }
}
