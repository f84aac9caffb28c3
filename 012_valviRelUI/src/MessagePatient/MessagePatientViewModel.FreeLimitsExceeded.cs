using System;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// The notice MessagePatientViewModel shows when the practice's free message limits are used
    /// up; closing it hands true back to the dialog that waits on it.
    /// </summary>
    public class FreeLimitsExceededViewModel : ViewModelBase
    {
        public FreeLimitsExceededViewModel(Action<bool> fnClose)
        {
            CloseCommand = new RelayCommand(() => fnClose(true));
        }

        public ICommand CloseCommand { get; }
    }
}
