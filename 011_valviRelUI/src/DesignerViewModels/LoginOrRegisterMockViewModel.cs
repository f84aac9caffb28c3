/*
 * Implements the login-or-register interface; both commands stay null, and each Login read builds
 * a new mock.
 */
using System.Windows.Input;
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class LoginOrRegisterMockViewModel : ILoginOrRegisterViewModel
    {
        public ILoginViewModel Login => new LoginMockViewModel();
        public ICommand OnRegistrationPress { get; }
        public ICommand OnHelpPress { get; }
    }
}
