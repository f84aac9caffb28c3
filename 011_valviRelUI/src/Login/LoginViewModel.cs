using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.Login
{
    /// <summary>
    /// Leads the sign-in: email entry, then the magic link sent by the identity service, or single
    /// sign-on in the browser. Magic-link progress reported by the process that opened the link
    /// shows here.
    /// </summary>
    public class LoginViewModel : ViewModelBase, ILoginViewModel, IUpdateFromMagicLinkStatus
    {
        public const string RequestFailedMessage = "We could not send a sign-in link. Please try again.";
        public const string MagicLinkFailedMessage = "The sign-in link could not be used. Please request a new one.";

        private readonly ILoginService _loginService;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly Action<bool> _setTopMost;
        private readonly string _loginCorrelationId;
        private readonly EmailInputViewModel _emailInput;
        private readonly MagicLinkRequestStepViewModel _requestStep;
        private ViewModelBase _currentChild;
        private bool _showMagicLinkProgress;

        /// <summary>
        /// The workstation identifier is the login correlation id that the browser hands back to
        /// this machine.
        /// </summary>
        public LoginViewModel(ILoginService loginService, IUriOpenerService uriOpenerService, Action<bool> setTopMost, string workstationIdentifier)
        {
            _loginService = loginService;
            _uriOpenerService = uriOpenerService;
            _setTopMost = setTopMost;
            _loginCorrelationId = workstationIdentifier;
            _emailInput = new EmailInputViewModel(null, email => _ = _RequestMagicLink(email));
            _requestStep = new MagicLinkRequestStepViewModel(() => _emailInput.ContinueCommand.Execute(null), _ContinueWithSso);
            _currentChild = _requestStep;
        }

        public ViewModelBase CurrentChild
        {
            get => _currentChild;
            private set => SetProperty(ref _currentChild, value);
        }

        public IEmailInputViewModel EmailInput => _emailInput;

        public bool ShowMagicLinkProgress
        {
            get => _showMagicLinkProgress;
            private set => SetProperty(ref _showMagicLinkProgress, value);
        }

        /// <summary>
        /// Asks the identity service to email a sign-in link; when it has, the requested step
        /// replaces the email entry.
        /// </summary>
        private async Task _RequestMagicLink(string email)
        {
            if (!await _loginService.RequestRegisterOrPasswordlessLogin(email))
            {
                _emailInput.SetErrorMessage(RequestFailedMessage);
                return;
            }

            _emailInput.IsVisible = false;
            CurrentChild = new MagicLinkRequestedStepViewModel(email, _BackToEmailEntry, () => _ = _RequestMagicLink(email));
        }

        public void UpdateFromMagicLinkStatus(MagicLinkStatus magicLinkStatus)
        {
            ShowMagicLinkProgress = magicLinkStatus == MagicLinkStatus.Attempting;
            if (magicLinkStatus != MagicLinkStatus.Error) return;

            _BackToEmailEntry();
            _emailInput.SetErrorMessage(MagicLinkFailedMessage);
        }

        private void _BackToEmailEntry()
        {
            _emailInput.ResetEmailValid();
            _emailInput.IsVisible = true;
            CurrentChild = _requestStep;
        }

        private void _ContinueWithSso()
        {
            _emailInput.IsVisible = false;
            CurrentChild = new ContinueWithSsoViewModel(_uriOpenerService, _loginCorrelationId, _setTopMost, _BackToEmailEntry);
        }
    }
}
