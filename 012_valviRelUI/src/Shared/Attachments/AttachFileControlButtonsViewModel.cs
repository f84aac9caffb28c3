using System;
using System.Collections.Immutable;
using System.Windows.Media;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared.Dialogs;

namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// The attach button and its menu. AttachFileControlViewModel sets the state as attachments,
    /// limits and settings change; the view only reads it.
    /// </summary>
    public class AttachFileControlButtonsViewModel : ViewModelBase, IAttachFileControlButtonsViewModel
    {
        private readonly Action _onAttachButtonClick;

        /// <summary>
        /// With no record summary drop-down there is no summary button. The menu items already
        /// hold the NHS.UK entry when includeNhsChoices is set.
        /// </summary>
        public AttachFileControlButtonsViewModel(
            IDialogService dialogService,
            IRecordViewService recordViewService,
            IDropDownButtonMultiSelectViewModel patientRecordSummaryButton,
            ImmutableArray<DropDownMenuItem> menuItems,
            Action onAttachButtonClick,
            bool useLargeButton,
            bool includeNhsChoices,
            bool displayAsLinkButton)
        {
            _onAttachButtonClick = onAttachButtonClick;
            MenuItems = menuItems;
            IsLargeButton = useLargeButton;
            IsLinkButton = displayAsLinkButton;
            AttachPatientRecordSummaryButton = patientRecordSummaryButton != null
                ? new AttachPatientRecordSummaryButtonViewModel(dialogService, recordViewService, patientRecordSummaryButton)
                : null;
        }

        public bool IsSpinnerVisible { get; set; }
        public bool IsAttachmentButtonVisible { get; set; } = true;
        public ImmutableArray<DropDownMenuItem> MenuItems { get; }
        public string ButtonText { get; set; } = "Attach";
        public bool IsAddEnabled { get; set; } = true;
        public bool IsLargeButton { get; }
        public bool IsLinkButton { get; }
        public bool IsButtonTooltipEnabled { get; set; }
        public string ButtonTooltipText { get; set; }
        public bool HasUsedPatientRecordPreview { get; set; }
        public ImageSource DocumentIcon { get; } = SvgIconsHelper.GetIcon("Line.Document", BrushesHelper.Blue.Intensity100);
        public IRichLabelViewModel SmsLimitsLabel { get; set; }
        public string RemainingText { get; set; }
        public AttachPatientRecordSummaryButtonViewModel AttachPatientRecordSummaryButton { get; }

        public void OnAttachButtonClick() => _onAttachButtonClick?.Invoke();
    }
}
