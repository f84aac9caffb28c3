/*
 * Binding contract for composing an external email. It holds an editable Body, a recipient view
 * model, attachments, a template box and a list of SNOMED code texts, along with flags for
 * sending, referral layout, saving to the record, test flow and consultation warnings. Sending and
 * discarding both go through SendCommand and its three-state argument.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.ExternalEmail;

public interface IExternalEmailComposeViewModel
{
    string Body { get; set; }

    ISendToViewModel SendTo { get; }

    bool IsSending { get; }

    IAttachFileControlViewModel AttachFile { get; }

    /// <summary>
    /// Receives a key from the body text box together with the modifier keys held at that moment,
    /// so shortcut combinations can be told apart from plain keys.
    /// </summary>
    void OnBodyTextBoxKeyDown(Key key, ModifierKeys modifierKeys);

    // Determines Subject row visibility etc
    bool UseReferralView { get; }

    bool BodyHasContent { get; }

    AsyncRelayCommand<bool?>
        SendCommand { get; } // True means send, false means discard, null means not yet confirmed closing

    bool SaveToRecord { get; set; }

    bool CanSaveToRecord { get; }

    bool DisplayTestFlow { get; }

    bool DisplayConsultationsWarning { get; }

    ICommand DismissUploadInProgressWarningCommand { get; }

    ImmutableArray<string> SnomedCodeTexts { get; }

    bool HasSnomedCodeTexts { get; }

    TemplateBoxWithPopOverViewModel TemplateBoxWithPopOver { get; }
}
