/*
 * Holds the single medical concept id for a video consultation.
 */
namespace valviRel.Shared.MedicalCodes
{
    public static class VideoConsultConceptIds
    {
        public const string Consultation = "325921000000107";
    }
}
