/*
 * Inbound patient search criteria, with a free-text term and specific identity fields, all given
 * as plain strings.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class SearchPatientsRequest()
{
    public string SearchTerm { get; set; }

    public string NhsNumber { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string DateOfBirth { get; set; }
}
