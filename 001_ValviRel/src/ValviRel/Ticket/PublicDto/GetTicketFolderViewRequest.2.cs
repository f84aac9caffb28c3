/*
 * Base folder-view request: an optional organisation, the folder to list and a continuation token.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class GetTicketFolderViewRequest
    {
        public int? OrganisationId { get; set; }
        public PatientThreadTicketFolder Folder { get; set; }
        public string ContinuationToken { get; set; }
    }
}
