/*
 * Shared fields for ticket state-change requests: organisation, ticket identity and a LatestToken
 * string, all optional.
 */
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto {
    public abstract class PatientTicketChangeStateBase {
        public int? OrganisationId { get; set; }
        public TicketIdentity? TicketIdentity { get; set; }
        public string LatestToken { get; set; }
    }
}
