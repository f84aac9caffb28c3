/*
 * Patient gender; Unknown is zero, so an unset Gender reads as Unknown.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
