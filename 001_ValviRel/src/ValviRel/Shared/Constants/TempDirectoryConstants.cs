/*
 * Names the temporary cache directories for medical records, patient reviews and slots.
 */
namespace valviRel.Shared.Constants
{
    public static class TempDirectoryConstants
    {
        public const string MedicalRecordCache = "MedicalRecordCache";
        public const string PatientReviewCache = "PatientReviewCache";

        public const string SlotCache = "SlotCache";
    }
}
