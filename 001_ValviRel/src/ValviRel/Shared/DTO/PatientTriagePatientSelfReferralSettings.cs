/*
 * Holds a nullable self-referral flag and the self-referral message text.
 */
namespace valviRel.Shared.DTO
{
    public class PatientTriagePatientSelfReferralSettings
    {
        public bool? PatientSelfReferralEnabled { get; set; }
        public string PatientSelfReferralMessage { get; set; }
    }
}
