/*
 * Medication status; Current is zero, so a default value means Current, not Unknown.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum MedicationStatus
    {
        Current,
        Past,
        Unknown
    }
}
