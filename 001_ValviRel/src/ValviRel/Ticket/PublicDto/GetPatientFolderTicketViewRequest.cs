/*
 * Requests a folder ticket view for one patient, who is named by a required external identity.
 */
using System.ComponentModel.DataAnnotations;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class GetPatientFolderTicketViewRequest : GetTicketFolderViewRequest
    {
        [Required]
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    }
}
