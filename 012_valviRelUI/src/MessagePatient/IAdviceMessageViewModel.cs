using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared.Attachments;
using valviRel.UI.Shared;
using System.Windows.Media;
using System.Windows.Input;
using System;
using System.Collections.Immutable;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// Contract for one message editor; disposable, so its owner must dispose it.
    /// </summary>
    public interface IAdviceMessageViewModel : IDisposable
    {
        string TextMessageBody { get; set; }
        Brush TextMessageLetterInfoBrush { get; }
        /// <summary>
        /// Tail, links and signoff are shown around the editable body.
        /// </summary>
        string TextMessageTail { get; }
        string TextMessageGeneratedLinks { get; }
        string TextMessageSignoff { get; set; }
        bool PatientResponseFeatureEnabled { get; }
        /// <summary>
        /// Checkbox state only applies while the checkbox is available.
        /// </summary>
        bool PatientResponseCheckboxAvailable { get; }
        bool PatientResponseCheckboxState { get; set; }
        string PatientResponseCheckboxText { get; }
        string PatientResponseCheckboxRemainingText { get; }
        Brush PatientResponseBorder { get; }
        Brush PatientResponseBackground { get; }
        /// <summary>
        /// Opacity given as a string so XAML can bind it directly.
        /// </summary>
        string PatientResponseOpacity { get; }
        /// <summary>
        /// Enabled only for ward round actions + SMS + BACS.
        /// </summary>
        IRichLabelViewModel PatientResponseSmsLimitsLabel { get; }
        ScheduleDateViewModel ScheduleDateViewModel { get; }
        bool DocumentsFeatureEnabled { get; }
        IAttachFileControlViewModel AttachFile { get; }
        /// <summary>
        /// Short and extended versions of the length info; the brush shows its state.
        /// </summary>
        string TextMessageLetterInfoShort { get; }
        string TextMessageLetterInfoExtended { get; }
        ISelectAssigneeViewModel AssignTo { get; }

        /* ValidationObservable signals when validation happens - part of an unused (to begin with) approach that aims to draw criticism away from
         * 'IsValid'. Could be extended to take us off SetErrorState tracking all over the view, and build a custom TextBox if needed.
         */
        IObservable<AttachmentValidationNotification> AttachmentValidationObservable { get; }
        ICommand OpenWhatIsFragmentPage { get; set; }

        /// <summary>
        /// True when any document is attached.
        /// </summary>
        bool AreDocumentsAttached();

        /// <summary>
        /// True when any attached document is in an error state.
        /// </summary>
        bool AreDocumentsInErrorStateAttached();

        /// <summary>
        /// True when the body was edited by the user.
        /// </summary>
        bool EditedMessageBody();

        /* Making the assumption that the callee doesn't care about Documents which can't be saved. As in, will always save them all.
         */
        void Update(AdviceMessage message, string messageTail);
    }
}
