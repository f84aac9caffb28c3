using System;
using System.Windows.Input;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.Login
{
    /// <summary>
    /// The sign-in window: the login steps, with links to register and to get help.
    /// </summary>
    public class LoginOrRegisterViewModel : ViewModelBase, ILoginOrRegisterViewModel
    {
        public LoginOrRegisterViewModel(ILoginService loginService, IUriOpenerService uriOpenerService, Action<bool> setTopMost, string workstationIdentifier)
        {
            Login = new LoginViewModel(loginService, uriOpenerService, setTopMost, workstationIdentifier);
            OnRegistrationPress = new RelayCommand(uriOpenerService.OpenRegister);
            OnHelpPress = new RelayCommand(uriOpenerService.OpenGetHelpPage);
        }

        public ILoginViewModel Login { get; }
        public ICommand OnRegistrationPress { get; }
        public ICommand OnHelpPress { get; }
    }
}
