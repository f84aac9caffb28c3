/*
 * Request body with the new submission SMS text.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriageUpdateSubmissionSmsRequest
    {
        public string SubmissionPageSms { get; set; }
    }
}
