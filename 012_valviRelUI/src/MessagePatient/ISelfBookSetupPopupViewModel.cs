/*
 * Binding contract for a step-by-step self-book setup popup. CurrentStep holds the
 * SelfBookSetupStep being shown, and Next, Back and Close commands move through the steps, with
 * NextButtonText and IsBackButtonVisible changing the footer to suit. The slot-type step uses a
 * settable SelectedSlotType string, telephone and face-to-face flags, the current slot types and
 * the number of weeks available. Error flags cover a missing slot choice, no available
 * appointments and an unavailable appointment type. Optional controls allow a specific clinician
 * and a target ODS code chosen from AvailableOds.
 */
using System.Collections.Immutable;
using valviRel.UI.EntryPoint;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public interface ISelfBookSetupPopupViewModel
    {
        string Title { get; }

        SelfBookSetupStep CurrentStep { get; }

        bool IsButtonsPaneVisible { get; }

        ICommand CloseCommand { get; }

        ICommand NextCommand { get; }

        ICommand BackCommand { get; }

        string NextButtonText { get; }

        ICommand OpenWhatIsSelfBookCommand { get; }

        ICommand OpenSelfBookIntroductionPageCommand { get; }

        bool ShowSlotNotSelectedErrorMessage { get; }

        bool ShowNoAppointmentsAvailableErrorMessage { get; }

        string SelectedSlotType { get; set; }

        bool ShowLoadingOverlay { get; }

        string CurrentSlotTypes { get; }
            
        bool IsBackButtonVisible { get; }

        bool IsTelephone { get; }

        bool IsFaceToFace { get; }

        bool ShowChooseSlotType { get; }

        int WeeksAvailable { get; }
        
        bool IsSpecificClinicianEnabled { get; set; }
        
        bool ShowSpecificClinicianCheckbox { get; }
        
        bool ShowChooseTargetOdsDropdown { get; }
        
        ImmutableArray<OdsCodeAndName> AvailableOds { get; }
        
        string SelectedTargetOdsCode { get; }
        
        bool ShowAppointmentTypeNotAvailableErrorMessage { get; }
    }
    
    /// <summary>
    /// Members take implicit values 0 to 4 in declaration order, starting with None, so inserting
    /// or reordering members changes every numeric value after that point.
    /// </summary>
    public enum SelfBookSetupStep
    {
        None,
        ChooseSlotType,
        SetupExample,
        EditSaveConfirm,
        FinishAndClose
    }
}
