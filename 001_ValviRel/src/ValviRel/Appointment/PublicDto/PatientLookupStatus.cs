/*
 * Outcomes of a patient lookup: Success, which is also the zero default, or one of four failure
 * reasons.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace valviRel.Appointment.PublicDto
{
    public enum PatientLookupStatus
    {
        Success,
        PdsLookupFailed,
        MissingNhsNumber,
        MissingDateOfBirth,
        FailedOther,
    }
}
