/*
 * Implements IAttachFileControlButtonsViewModel with constant settings: a visible, small, enabled
 * Attach button with one drop-down entry, sample nested button and label view models, and a
 * document icon. Properties without initializers keep their defaults (null or false), and
 * OnAttachButtonClick does nothing.
 */
using valviRel.UI.Shared;
using System.Collections.Immutable;
using valviRel.UI.Shared.Attachments;
using SvgIconsHelper = valviRel.UI.SvgIconsHelper;
using BrushesHelper = valviRel.UI.BrushesHelper;

namespace valviRel.UI.DesignerViewModels
{
    public class AttachFileControlButtonsMockViewModel : IAttachFileControlButtonsViewModel
    {
        public bool IsAttachmentButtonVisible { get; } = true;
        public string ButtonText { get; } = "Attach";
        public bool IsLargeButton => false;
        public bool IsAddEnabled { get; } = true;
        /// <summary>
        /// Expression-bodied, so each read calls _CreateMockMenuItems and builds a new one-element
        /// array instead of returning a cached one.
        /// </summary>
        public ImmutableArray<DropDownMenuItem> MenuItems => _CreateMockMenuItems();
        public IDropDownButtonMultiSelectViewModel PatientRecordSummaryButton { get; } = new MedicalRecordDropDownButtonMultiSelectMockViewModel();
        public bool IsEnableRecordViewVisible { get; } = true;
        public IRichLabelViewModel SmsLimitsLabel { get; } = new RichLabelMockViewModel();
        public string RemainingText { get; }
        public bool IsSpinnerVisible { get; }
        public bool IsLinkButton { get; }

        public void OnAttachButtonClick()
        {
        }

        public AsyncRelayCommand GetStartedWithRecordViewCommand { get; }
        public bool IsButtonTooltipEnabled { get; }
        public bool IsPatientRecordSummaryVisible { get; }
        public AttachPatientRecordSummaryButtonViewModel AttachPatientRecordSummaryButton { get; } = new AttachPatientRecordSummaryButtonMockViewModel();

        /// <summary>
        /// The single entry has a description but its OnSelectAction is null.
        /// </summary>
        private static ImmutableArray<DropDownMenuItem> _CreateMockMenuItems()
        {
            return ImmutableArray.Create(new DropDownMenuItem()
            {
                Description = "File from desktop",
                OnSelectAction = null
            });
        }

        /// <summary>
        /// Rebuilt on every read by asking SvgIconsHelper for the named icon tinted with a blue
        /// brush.
        /// </summary>
        public System.Windows.Media.ImageSource DocumentIcon =>
            SvgIconsHelper.GetIcon("Line.Document", BrushesHelper.Blue.Intensity100);

        public string ButtonTooltipText { get; } = null;
        public bool HasUsedPatientRecordPreview { get; }
    }
}
