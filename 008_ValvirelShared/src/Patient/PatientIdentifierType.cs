/*
 * Kinds of patient identifier, as used by IPatientIdentifer.Type; None is zero, so it is the
 * default.
 */
namespace valviRel.Shared.Patient
{
    public enum PatientIdentifierType
    {
        None,
        NhsNumber,
        AltatecId,
        SystmOnePseudoNumber,
        VisionId,
        ChiNumber
    }
}
