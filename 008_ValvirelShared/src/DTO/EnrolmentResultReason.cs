/*
 * Enrolment outcomes; Success sits between failure values, so test for Success directly rather
 * than by a range of values.
 */
namespace valviRel.Shared.DTO;

public enum EnrolmentResultReason
{
    Unknown,

    FailedMustBeTestPatient,
    FailedMustBeInternalUser,
    FailedNotYetImplemented,
    FailedUnexpectedMaturity,
    Success,
    FailOther,
    FailAlreadyEnrolled
}
