/*
 * Implements IAdviceMessageViewModel with fixed sample values for the advice message screen:
 * canned letter text, counters, brushes and child mock view models for attachments, assignee and
 * the SMS limits label. No member reads or changes another. Update and Dispose do nothing, and the
 * query methods always return false, so the shown state never changes after construction.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using Valvirel.Library.Extensions;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class AdviceMessageMockViewModel : IAdviceMessageViewModel
    {
        public string TextMessageBody { get; set; } = "Dear sir,\nYou are proper ill.";

        public Brush TextMessageLetterInfoBrush { get; } = BrushesHelper.Green.Intensity100;

        public string TextMessageLetterInfoShort => "92/612 (2 fragments)";

        public string TextMessageLetterInfoExtended => "🤩\n\nCharacters: 92\nShort form: Yes\nFragments: 1\n";

        public string TextMessageGeneratedLinks { get; } = "Please click the link: valvirel.com/help";

        public string TextMessageGeneratedHeader { get; } = "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider";

        public string TextMessageSignoff { get; set; } = "All the best.";

        public string TextMessageTail { get; } = "Blackwell and Partners Surgery";

        /// <summary>
        /// Wraps Actions.Empty, so executing the command has no effect.
        /// </summary>
        public ICommand OpenWhatIsFragmentPage { get; set; } = new RelayCommand(Actions.Empty);

        public bool PatientResponseFeatureEnabled { get; } = true;

        public bool PatientResponseCheckboxState { get; set; } = true;
        public bool PatientResponseCheckboxAvailable { get; set; } = true;

        public string PatientResponseCheckboxText { get; } = "Allow response";

        public Brush PatientResponseBackground => BrushesHelper.GreyScale.White;

        public Brush PatientResponseBorder => BrushesHelper.GreyScale.Silver;

        public string PatientResponseOpacity => "1";

        public string PatientResponseCheckboxRemainingText { get; } = "5";

        public IRichLabelViewModel PatientResponseSmsLimitsLabel { get; } = new RichLabelMockViewModel();

        /// <summary>
        /// All three checks return false, so the mock reports no attachments, no failed attachments
        /// and no edited body.
        /// </summary>
        public bool AreDocumentsAttached() => false;

        public bool AreDocumentsInErrorStateAttached() => false;

        public bool EditedMessageBody() => false;

        public IAttachFileControlViewModel AttachFile { get; } = new AttachFileControlMockViewModel();

        /// <summary>
        /// No initializer, so this stays null, and so does AttachmentValidationObservable below.
        /// </summary>
        public ScheduleDateViewModel ScheduleDateViewModel { get; }

        public bool DocumentsFeatureEnabled { get; } = true;

        public IObservable<AttachmentValidationNotification> AttachmentValidationObservable { get; }

        public ISelectAssigneeViewModel AssignTo { get; } = new SelectAssigneeMockViewModel();

        /// <summary>
        /// Ignores both arguments, so the message text set above is never replaced.
        /// </summary>
        public void Update(AdviceMessage message, string messageTail)
        {
        }

        public void Dispose()
        {
        }
    }
}
