/*
 * Outcome of swapping patients, either Success or a reason for failure, where None (0) is the
 * default.
 */
namespace valviRel.Domain
{
    public enum SwapPatientState
    {
        None,
        Success,
        UnknownFailure,
        NoPatientSpecified,
        UnsavedPatientData,
        ALTATECLocked,
        ALTATECNotRunning,
        SystmOneDialogOrWindowCurrentlyOpen
    }
}
