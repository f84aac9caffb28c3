/*
 * Read-only request naming one ticket to mark unread, with its organisation and the patient's
 * external identity. All three values are set only through the constructor and have no setters, so
 * the request cannot change after it is created.
 */
using valviRel.Shared.DTO;
using Valvirel.Ticket.PublicDto;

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
