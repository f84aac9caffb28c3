/*
 * Folder view request that must also carry a patient token to pass validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Valvirel.Ticket.PublicDto
{
    public class GetPatientFolderTicketViewWithTokenRequest: GetTicketFolderViewRequest
    {
        [Required]
        public string PatientToken { get; set; }
    }
}
