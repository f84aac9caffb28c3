/*
 * Stands in for a save and cancel pair in the designer. SaveButton is labelled Save, has no
 * command and has its spinner active, and SaveError holds a fixed message so the error state
 * renders.
 */
using System.Windows.Input;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;


namespace valviRel.UI.DesignerViewModels
{
    public class SaveCancelMockViewModel : ISaveCancelViewModel
    {
        public SaveCancelMockViewModel()
        {
            SaveButton = new ButtonSpinnerViewModel(default(ICommand), true, "Save")
            {
                IsSpinnerActive = true,
            };

            SaveError = "Some Error";
        }

        public ButtonSpinnerViewModel SaveButton { get; }

        public string SaveError { get; }

        public ICommand CancelCommand { get; }
    }
}
