/*
 * Request body with the new out-of-hours page message text.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriageUpdateOutOfHoursPageRequest
    {
        public string OutOfHoursPageMessage { get; set; }
    }
}
