/*
 * A patient identity counts as unmatched only when it is null.
 */
namespace valviRel.Shared.Patient
{
    public static class MatchablePatientIdentityExtensions
    {
        public static bool IsUnmatched(this PatientIdentity identity) => identity == null;
    }
}
