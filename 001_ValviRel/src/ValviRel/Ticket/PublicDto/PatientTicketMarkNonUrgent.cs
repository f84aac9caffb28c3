/*
 * Mark-non-urgent request that adds nothing to PatientTicketChangeStateBase; only its type
 * differs.
 */
namespace Valvirel.Ticket.PublicDto {
    public class PatientTicketMarkNonUrgent : PatientTicketChangeStateBase {}
}
