using System;
using System.Windows.Input;

namespace valviRel.UI.Login
{
    /// <summary>
    /// Tells the user to finish in the browser, and opens the page again if it did not appear.
    /// </summary>
    public class ContinueInBrowserPopupViewModel : ViewModelBase
    {
        public ContinueInBrowserPopupViewModel(Action openBrowser)
        {
            OpenBrowserAgainCommand = new RelayCommand(openBrowser);
        }

        public ICommand OpenBrowserAgainCommand { get; }
    }
}
