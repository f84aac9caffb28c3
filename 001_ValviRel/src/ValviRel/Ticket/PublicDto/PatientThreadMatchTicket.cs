/*
 * Requests that match a ticket to a patient, either through a patient token or through an external
 * identity.
 */
using valviRel.Shared.DTO;
using System;
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public abstract class PatientThreadMatchTicket
    {
        public int? OrganisationId { get; set; }

        public TicketIdentity TicketIdentity { get; set; }

        public string LatestToken { get; set; }
    }

    public class PatientThreadMatchTicketWithToken : PatientThreadMatchTicket
    {
        /// <summary>
        /// Validation requires PatientToken only on this subtype; the base fields and the
        /// external-identity subtype carry no such attribute.
        /// </summary>
        [Required]
        public string PatientToken { get; set; }
    }

    public class PatientThreadMatchTicketWithExternalIdentity : PatientThreadMatchTicket
    {
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    }

}
