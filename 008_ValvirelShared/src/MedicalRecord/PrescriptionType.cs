/*
 * Acute or repeat prescription; Acute is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum PrescriptionType
    {
        Acute,
        Repeat
    }
}
