/*
 * Request that names a folder to view, with an optional organisation id and a continuation token.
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
