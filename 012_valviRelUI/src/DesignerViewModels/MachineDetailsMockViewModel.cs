/*
 * Shows the machine details form at design time with sample location and extension text and a
 * fixed error string.
 */
using valviRel.UI.Settings;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class MachineDetailsMockViewModel : IMachineDetailsViewModel
    {
        public MachineDetailsMockViewModel()
        {
            // The object initializer runs after the button's constructor, turning the spinner on
            // and disabling the button. The preview therefore shows the busy, unclickable state.
            SubmitChange = new ButtonSpinnerViewModel(null, true, "OK", "", true)
            {
                IsSpinnerActive = true,
                Enabled = false
            };
        }

        public ButtonSpinnerViewModel SubmitChange { get; }
    
        public string ComputerLocation { get; set; } = "Location";

        public string TelephoneExtension { get; set; } = "Some telephone";

        public string SubmitError { get; } = "Some Error";
    }
}
