/*
 * Lists the outcomes of validating a single message: Valid, a Florey warning, or the problem
 * found.
 */
namespace valviRel.Desktop.Shared.MessageValidation
{
    public enum MessageValidityType
    {
        NoContent,
        TooManyLetters,
        IncompleteTemplate,
        InvalidClinicianMobile,
        DocumentUploadInProgress,
        PatientMissingDateOfBirth,
        Valid,
        InvalidFloreyTemplate,
        FloreyWarning,
    }
}
