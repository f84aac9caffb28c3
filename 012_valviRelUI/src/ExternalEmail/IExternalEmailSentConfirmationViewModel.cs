namespace valviRel.UI.ExternalEmail;

/// <summary>
/// Contract for the screen shown after an email is sent.
/// </summary>
public interface IExternalEmailSentConfirmationViewModel
{
    string SuccessMessage { get; }

    /// <summary>
    /// Controls whether the prompt to assign the conversation is shown.
    /// </summary>
    bool DisplayAssignMessage { get; }

    // Hacky - using an internal VM for internal view.
    object CurrentDisplay { get; }

    bool DisplayTestFlowBanner { get; }
}
