using System.ComponentModel.DataAnnotations;
using System.Linq;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI;
using valviRel.UI.ChainWarnings;
using valviRel.UI.Login;
using Xunit;

namespace valviRel.Tests
{
    public class UiBaseTests
    {
        [Fact]
        public void EmailInputRefusesEmptyAndMalformedAddressesAndContinuesWithAValidOne()
        {
            string continuedWith = null;
            var input = new EmailInputViewModel(null, email => continuedWith = email);

            input.ContinueCommand.Execute(null);
            Assert.Equal(EmailInputViewModel.EmptyEmailMessage, input.ErrorMessage);

            input.Email = "clinician@";
            input.ContinueCommand.Execute(null);
            Assert.Equal(EmailInputViewModel.InvalidEmailMessage, input.ErrorMessage);
            Assert.Null(continuedWith);

            input.Email = " clinician@clinic.example ";
            input.ContinueCommand.Execute(null);
            Assert.Null(input.ErrorMessage);
            Assert.Equal("clinician@clinic.example", continuedWith);
        }

        private class Named : ValidatableBindableBase
        {
            private string _name;

            [Required(ErrorMessage = "A name is needed")]
            public string Name { get => _name; set => SetProperty(ref _name, value); }
        }

        [Fact]
        public void ValidatableBindableBaseReportsAndClearsErrors()
        {
            var named = new Named();
            var changed = 0;
            named.ErrorsChanged += (_, __) => changed++;

            named.Name = "";
            Assert.True(named.HasErrors);
            Assert.Equal(new[] { "A name is needed" }, named.GetErrors(nameof(Named.Name)).Cast<string>());

            named.Name = "Ada";
            Assert.False(named.HasErrors);
            Assert.Null(named.GetErrors(nameof(Named.Name)));
            Assert.Equal(2, changed);
        }

        [Fact]
        public void RelayCommandCanExecuteFollowsItsPredicateElseItsAction()
        {
            var allowed = false;
            var command = new RelayCommand(() => { }, () => allowed);
            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));

            Assert.True(new RelayCommand(() => { }).CanExecute(null));
            Assert.False(new RelayCommand(null).CanExecute(null));
        }

        private class RecordingUriOpener : IUriOpenerService
        {
            public string Opened;

            public bool Open(string uri)
            {
                Opened = uri;
                return true;
            }

            public void OpenInstallHelp() => throw new NotSupportedException();
            public void OpenForgotPassword(string email) => throw new NotSupportedException();
            public void OpenRegister() => throw new NotSupportedException();
            public void OpenWebLogin(string loginCorrelationId) => throw new NotSupportedException();
            public void OpenSsoAuthenticationDesktop(string loginCorrelationId) => Opened = "sso:" + loginCorrelationId;
            public void OpenEmasManagerDetailedInstructions() => throw new NotSupportedException();
            public void OpenGetHelpPage() => throw new NotSupportedException();
            public void OpenMultipleALTATECWindowsPage() => throw new NotSupportedException();
            public void OpenDataProcessingAgreement() => throw new NotSupportedException();
            public void OpenTermsAndConditions() => throw new NotSupportedException();
            public void OpenUnapprovedOrganisationUserPage() => throw new NotSupportedException();
            public void OpenPatientIdentityVerificationHelpPage() => throw new NotSupportedException();
            public void OpenSupportHomePage() => throw new NotSupportedException();
            public void OpenSNOMEDRequestPage() => throw new NotSupportedException();
            public void OpenArchivingOldUserAccountsPage() => throw new NotSupportedException();
            public void OpenVideoConsultViaDesktopSupportPage() => throw new NotSupportedException();
            public void OpenSolvelinReadOnlyInformationPage() => throw new NotSupportedException();
            public void OpenSmsLimitWarningsSupportPage() => throw new NotSupportedException();
            public void OpenWhatIsSelfBookPage(Action<string> fnTrack) => throw new NotSupportedException();
            public void OpenSelfBookTelephoneIntroductionPage(Action<string> fnTrack) => throw new NotSupportedException();
            public void OpenSelfBookFaceToFaceIntroductionPage(Action<string> fnTrack) => throw new NotSupportedException();
            public void OpenSelfBookHavingProblemsPage(Action<string> fnTrack) => throw new NotSupportedException();
            public bool OpenDraftEmail(string[] tos = null, string[] ccs = null, string[] bccs = null, string subject = null, string body = null) => throw new NotSupportedException();
            public void OpenWhatsAFragmentSupportPage() => throw new NotSupportedException();
        }

        [Fact]
        public void UnsupportedChainVersionOffersTheRepairDownloadFromTheWebServer()
        {
            var opener = new RecordingUriOpener();
            var constants = new ApiConstants();
            var warning = UnsupportedChainVersionViewModel.CreateChainInvalid(opener, constants);

            Assert.Equal(UnsupportedChainVersionViewModel.ChainVersionHeader, warning.Header);
            Assert.True(warning.IsChainVersionUpgrade);
            Assert.False(warning.IsFrameworkUpgrade);

            warning.RepairChain.Execute(null);
            Assert.Equal(constants.WebServerUrl + "/api/desktop/download/utilityexe", opener.Opened);
        }

        private class AnsweringLoginService : ILoginService
        {
            public bool Answer;
            public string Requested;

            public Task<bool> RequestRegisterOrPasswordlessLogin(string email)
            {
                Requested = email;
                return Task.FromResult(Answer);
            }

            public Task<bool> IsLoggedIn() => throw new NotSupportedException();
            public Task<Result> LoginWithPassword(string username, string password) => throw new NotSupportedException();
            public Task<Result> LoginWithPasswordWith2FaForPlayWrightTests(string username, string password) => throw new NotSupportedException();
            public Task<bool> LoginWithPasswordless(string email, string token, PasswordlessType passwordlessType) => throw new NotSupportedException();
            public Task<bool> LoginWithPasswordlessById(string applicationUserId, string token, PasswordlessType passwordlessType, string loginCorrelationId) => throw new NotSupportedException();
            public bool CanShowMagicLink() => throw new NotSupportedException();
            public Task<bool> Logout() => throw new NotSupportedException();
            public IObservable<AuthorisedUserState> PerformLoginWithObservableUserState() => throw new NotSupportedException();
        }

        [Fact]
        public void LoginMovesToMagicLinkRequestedWhenTheServiceAnswersAndBackOnAFailedLink()
        {
            var service = new AnsweringLoginService();
            var login = new LoginViewModel(service, null, null, "workstation");
            var requestStep = Assert.IsType<MagicLinkRequestStepViewModel>(login.CurrentChild);
            login.EmailInput.Email = "gp@clinic.example";

            requestStep.RequestMagicLinkCommand.Execute(null);
            Assert.Equal("gp@clinic.example", service.Requested);
            Assert.Same(requestStep, login.CurrentChild);
            Assert.Equal(LoginViewModel.RequestFailedMessage, login.EmailInput.ErrorMessage);

            service.Answer = true;
            requestStep.RequestMagicLinkCommand.Execute(null);
            var requested = Assert.IsType<MagicLinkRequestedStepViewModel>(login.CurrentChild);
            Assert.Equal("gp@clinic.example", requested.Email);
            Assert.False(login.EmailInput.IsVisible);

            login.UpdateFromMagicLinkStatus(MagicLinkStatus.Attempting);
            Assert.True(login.ShowMagicLinkProgress);
            login.UpdateFromMagicLinkStatus(MagicLinkStatus.Error);
            Assert.False(login.ShowMagicLinkProgress);
            Assert.Same(requestStep, login.CurrentChild);
            Assert.True(login.EmailInput.IsVisible);
            Assert.Equal(LoginViewModel.MagicLinkFailedMessage, login.EmailInput.ErrorMessage);
        }

        [Fact]
        public void SingleSignOnOpensTheBrowserForThisWorkstationAndGoesBack()
        {
            var opener = new RecordingUriOpener();
            bool? topMost = null;
            var login = new LoginViewModel(new AnsweringLoginService(), opener, x => topMost = x, "workstation-7");
            var requestStep = Assert.IsType<MagicLinkRequestStepViewModel>(login.CurrentChild);

            requestStep.ContinueWithSsoCommand.Execute(null);
            var sso = Assert.IsType<ContinueWithSsoViewModel>(login.CurrentChild);
            sso.ContinueCommand.Execute(null);
            Assert.Equal("sso:workstation-7", opener.Opened);
            Assert.False(topMost);
            Assert.NotNull(sso.Popup);

            sso.BackCommand.Execute(null);
            Assert.Same(requestStep, login.CurrentChild);
            Assert.True(login.EmailInput.IsVisible);
        }
    }
}
