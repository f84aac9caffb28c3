/*
 * Mark-urgent request that adds nothing to PatientTicketChangeStateBase; only its type differs.
 */
namespace Valvirel.Ticket.PublicDto {
    public class PatientTicketMarkUrgent : PatientTicketChangeStateBase {}
}
