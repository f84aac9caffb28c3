/*
 * Two severity levels; Minor is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum Severity
    {
        Minor,
        Significant
    }
}
