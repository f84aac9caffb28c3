/*
 * Holds the single medical concept id for an e-consultation.
 */
namespace valviRel.Shared.MedicalCodes
{
    public static class PatientTriageConceptIds
    {
        public const string EConsultation = "1068881000000101";
    }
}
