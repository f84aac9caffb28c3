/*
 * Request body with the new welcome page message text.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriageUpdateWelcomePageRequest
    {
        public string WelcomePageMessage { get; set; }
    }
}
