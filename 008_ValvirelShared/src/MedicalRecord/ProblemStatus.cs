/*
 * Problem status; Past is zero, so an unset value reads as Past, not Unknown.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum ProblemStatus
    {
        Past,
        Active,
        HealthAdmin,
        PotentialProblem,
        Unknown
    }
}
