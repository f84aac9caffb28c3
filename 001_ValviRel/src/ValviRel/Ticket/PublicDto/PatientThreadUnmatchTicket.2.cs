/*
 * Unmatch request that adds nothing to PatientTicketChangeStateBase; only its type differs.
 */
namespace Valvirel.Ticket.PublicDto {
    public class PatientThreadUnmatchTicket : PatientTicketChangeStateBase {}
}
