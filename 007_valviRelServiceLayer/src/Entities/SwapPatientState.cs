/*
 * Outcomes of swapping the selected patient in the clinical system. Each member carries a
 * description used as its message text.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum SwapPatientState
    {
        /// <summary>
        /// None and Success carry empty descriptions, while each failure member carries a readable
        /// message.
        /// </summary>
        [EnumDescription("")]
        None,
        [EnumDescription("")]
        Success,
        [EnumDescription("Failed to swap patient")]
        UnknownFailure,
        [EnumDescription("No patient specified")]
        NoPatientSpecified,
        /// <summary>
        /// UnsavedPatientData, ALTATECLocked and ALTATECNotRunning report ALTATEC conditions; the
        /// last member reports a SystmOne one.
        /// </summary>
        [EnumDescription("Unsaved data in ALTATEC")]
        UnsavedPatientData,
        [EnumDescription("ALTATEC is locked")]
        ALTATECLocked,
        [EnumDescription("ALTATEC is not running")]
        ALTATECNotRunning,
        [EnumDescription("Dialog or window currently open in SystmOne")]
        SystmOneDialogOrWindowCurrentlyOpen

    }
}
