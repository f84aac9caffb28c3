/*
 * Folder-view request that names the patient by a required token string instead.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class GetPatientFolderTicketViewWithTokenRequest : GetTicketFolderViewRequest
    {
        [Required]
        public string PatientToken { get; set; }
    }
}
