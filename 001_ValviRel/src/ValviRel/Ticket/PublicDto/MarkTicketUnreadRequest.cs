/*
 * Immutable request to mark one ticket unread; the constructor sets the nullable organisation id,
 * the ticket identity and the patient identity, and none of them can change afterwards.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class MarkTicketUnreadRequest
    {
        public MarkTicketUnreadRequest(int? organisationId, TicketIdentity ticketIdentity, PatientExternalIdentityDto patientExternalIdentity)
        {
            OrganisationId = organisationId;
            TicketIdentity = ticketIdentity;
            PatientExternalIdentity = patientExternalIdentity;
        }
        public int? OrganisationId { get; }
        public TicketIdentity TicketIdentity { get; }
        public PatientExternalIdentityDto PatientExternalIdentity { get; }
    }
}
