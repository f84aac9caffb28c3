using System;
using System.Windows.Input;

namespace valviRel.UI.Login
{
    /// <summary>
    /// The link was sent: the user is told to open it from their email, may send it again or go
    /// back to change the address.
    /// </summary>
    public class MagicLinkRequestedStepViewModel : ViewModelBase
    {
        public MagicLinkRequestedStepViewModel(string email, Action back, Action resend)
        {
            Email = email;
            BackCommand = new RelayCommand(back);
            ResendCommand = new RelayCommand(resend);
        }

        public string Email { get; }
        public string Message => $"We have sent a sign-in link to {Email}. Open it on this computer to continue.";
        public ICommand BackCommand { get; }
        public ICommand ResendCommand { get; }
    }
}
