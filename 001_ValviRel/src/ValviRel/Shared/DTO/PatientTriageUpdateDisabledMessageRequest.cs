/*
 * Request body with new heading and body text for the disabled message.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriageUpdateDisabledMessageRequest
    {
        public string DisabledMessageHeading { get; set; }
        public string DisabledMessageBody { get; set; }
    }
}
