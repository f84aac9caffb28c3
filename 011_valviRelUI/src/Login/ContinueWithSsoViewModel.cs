using System;
using System.Windows.Input;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.Login
{
    /// <summary>
    /// Single sign-on happens in the browser: continue opens the organisation's sign-in page for
    /// this login and drops the window's top-most, so the browser can come in front.
    /// </summary>
    public class ContinueWithSsoViewModel : ViewModelBase
    {
        private ContinueInBrowserPopupViewModel _popup;

        public ContinueWithSsoViewModel(IUriOpenerService uriOpenerService, string loginCorrelationId, Action<bool> setTopMost, Action back)
        {
            Action openBrowser = () => uriOpenerService.OpenSsoAuthenticationDesktop(loginCorrelationId);
            ContinueCommand = new RelayCommand(() =>
            {
                setTopMost?.Invoke(false);
                openBrowser();
                Popup = new ContinueInBrowserPopupViewModel(openBrowser);
            });
            BackCommand = new RelayCommand(back);
        }

        public ICommand ContinueCommand { get; }
        public ICommand BackCommand { get; }

        /// <summary>
        /// Set once the browser has been opened.
        /// </summary>
        public ContinueInBrowserPopupViewModel Popup
        {
            get => _popup;
            private set => SetProperty(ref _popup, value);
        }
    }
}
