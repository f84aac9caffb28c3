using System;
using System.Windows.Input;

namespace valviRel.UI.Login
{
    /// <summary>
    /// First step, beside the email input: ask for a sign-in link by email, or sign in through the
    /// organisation's single sign-on.
    /// </summary>
    public class MagicLinkRequestStepViewModel : ViewModelBase
    {
        public MagicLinkRequestStepViewModel(Action requestMagicLink, Action continueWithSso)
        {
            RequestMagicLinkCommand = new RelayCommand(requestMagicLink);
            ContinueWithSsoCommand = new RelayCommand(continueWithSso);
        }

        public ICommand RequestMagicLinkCommand { get; }
        public ICommand ContinueWithSsoCommand { get; }
    }
}
