/*
 * Implements the self-book setup popup with constants that keep it on the EditSaveConfirm step,
 * with the buttons pane and back button visible and every error flag true at once. All commands
 * wrap Actions.Empty, and only the slot type, the telephone and face-to-face flags and the
 * specific clinician flag can be set.
 */
using Valvirel.Library.Extensions;
using valviRel.UI.Commands;
using valviRel.UI.MessagePatient;
using valviRel.UI.Shared.Attachments;
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class SelfBookSetupPopupMockViewModel : ISelfBookSetupPopupViewModel
    {
        /// <summary>
        /// Fixed, so the popup cannot move to another step; NextCommand and BackCommand do nothing.
        /// </summary>
        public SelfBookSetupStep CurrentStep => SelfBookSetupStep.EditSaveConfirm;
        public bool IsButtonsPaneVisible => true;
        public bool ShowLoadingOverlay => false;
        public string NextButtonText => "Next";
        public bool ShowSlotNotSelectedErrorMessage => true;
        public string CurrentSlotTypes => "GP Routine Telephone Appointment Online";
        public string SelectedSlotType { get; set; } = "Routine telephone GP";
        /// <summary>
        /// IsTelephone starts true while IsFaceToFace below keeps its false default.
        /// </summary>
        public bool IsTelephone { get; set; } = true;
        public ICommand CloseCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand NextCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand BackCommand { get; } = new RelayCommand(Actions.Empty);
        public bool IsBackButtonVisible => true;
        public string Title => "Setting up Self-Book";
        public bool IsFaceToFace { get; set; }
        public bool ShowChooseSlotType => true;
        public int WeeksAvailable => 6;
        /// <summary>
        /// Returns null, as does SelectedTargetOdsCode below; AvailableOds is an empty array and
        /// offers no choices.
        /// </summary>
        public ISearchableMenuViewModel SlotTypeSelector => null;
        public bool IsSpecificClinicianEnabled { get; set; }
        public bool ShowSpecificClinicianCheckbox => true;
        public bool ShowChooseTargetOdsDropdown => true;
        public ImmutableArray<OdsCodeAndName> AvailableOds => ImmutableArray<OdsCodeAndName>.Empty;
        public bool ShowAppointmentTypeNotAvailableErrorMessage => true;
        public bool ShowNoAppointmentsAvailableErrorMessage => true;
        public string SelectedTargetOdsCode => null;
        public ICommand OpenWhatIsSelfBookCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand OpenSelfBookIntroductionPageCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand OpenSelfBookHavingProblemsPageCommand { get; } = new RelayCommand(Actions.Empty);
    }

}
