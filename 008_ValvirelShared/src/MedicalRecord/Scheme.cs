/*
 * Coding schemes a code may belong to; None is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum Scheme
    {
        None,
        READV2,
        SNOMED,
        ALTATEC,
        OTHER,
        CTV3,
        MULTILEX,
        DMD
    }
}
