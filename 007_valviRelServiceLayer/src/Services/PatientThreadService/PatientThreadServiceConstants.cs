/*
 * Holds the ticket count used when automatically fetching more folder tickets.
 */
namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public static class PatientThreadServiceConstants
    {
        public const int AutoFetchMoreFolderTicketCount = 20;
    }
}
