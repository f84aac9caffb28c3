/*
 * Request body with the new submission page message text.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriageUpdateSubmissionPageRequest
    {
        public string SubmissionPageMessage { get; set; }
    }
}
