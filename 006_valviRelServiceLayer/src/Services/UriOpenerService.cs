/*
 * Opens help, account and legal web pages, an arbitrary URI, or a draft email for the user. Page
 * addresses are either fixed strings or built by ValviRelDotCom from the configured WebServerUrl,
 * with the login pages carrying a correlation id. Every browser open goes through _Open, which
 * hands the URI to DefaultBrowserExtensions together with the system-calls and default-browser
 * helpers. The tracked variants first pass the address to a callback supplied by the caller. Email
 * drafts are built as a mailto URI and started as a process.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Services
{
    public class UriOpenerService : IUriOpenerService
    {
        private readonly ISystemCalls _systemCalls;
        private readonly IApiConstants _apiConstants;
        private readonly IDefaultBrowserHelper _defaultBrowserHelper;

        public UriOpenerService(
            ISystemCalls systemCalls,
            IApiConstants apiConstants,
            IDefaultBrowserHelper defaultBrowserHelper)
        {
            _systemCalls = systemCalls;
            _apiConstants = apiConstants;
            _defaultBrowserHelper = defaultBrowserHelper;
        }

        public void OpenInstallHelp() => _Open("https://www.vendor.example/install-help");
        
        /// <summary>
        /// Pages built here follow the configured WebServerUrl, while the fixed pages do not change
        /// with it.
        /// </summary>
        public void OpenForgotPassword(string email) => _Open(ValviRelDotCom.BuildForgotPassword(_apiConstants.WebServerUrl, email));

        public void OpenRegister() => _Open(ValviRelDotCom.BuildRegisterPage(_apiConstants.WebServerUrl));

        public void OpenWebLogin(string loginCorrelationId) => _Open(ValviRelDotCom.BuildWebLoginPage(_apiConstants.WebServerUrl, loginCorrelationId));

        public void OpenSsoAuthenticationDesktop(string loginCorrelationId) => _Open(ValviRelDotCom.BuildSsoAuthenticationDesktopUrl(_apiConstants.WebServerUrl, loginCorrelationId));

        public void OpenEmasManagerDetailedInstructions() => _Open("https://support.vendor.example/en/articles/2259011-how-do-i-enable-staff-in-emas-manager");

        public void OpenSolvelinReadOnlyInformationPage() => _Open("https://support.vendor.example");

        public void OpenGetHelpPage() => _Open("https://www.vendor.example/get-help");

        public void OpenMultipleALTATECWindowsPage() => _Open("https://support.vendor.example/en/articles/2259055-using-multiple-altatec-web-windows");

        public void OpenDataProcessingAgreement() => _Open("https://www.vendor.example/data-processing-agreement");
        
        public void OpenTermsAndConditions() => _Open("https://www.vendor.example/terms-and-conditions");

        public void OpenUnapprovedOrganisationUserPage() => _Open("https://support.vendor.example/en/articles/2290931-approving-new-users-in-your-practice");

        public void OpenPatientIdentityVerificationHelpPage() => _Open("https://support.vendor.example/en/articles/4247693-patient-triage-how-does-patient-identification-work");

        public void OpenSupportHomePage() => _Open("https://support.vendor.example/en/");

        public void OpenSNOMEDRequestPage() => _Open("https://forms.gle/WhLWuczWsniGqAUUA");

        public void OpenArchivingOldUserAccountsPage() => _Open("https://support.vendor.example/en/articles/2949637-archiving-old-user-accounts");

        public void OpenVideoConsultViaDesktopSupportPage() => _Open("https://support.vendor.example/en/articles/3779225-can-i-do-video-consultations-from-my-desktop-computer");

        public void OpenSmsLimitWarningsSupportPage() => _Open("https://support.vendor.example/en/articles/4797123-what-do-the-limit-notifications-mean-in-valvirel-desktop");

        public void OpenWhatsAFragmentSupportPage() => _Open("https://support.vendor.example/en/articles/6922338-sms-costs-what-is-a-fragment");

        /// <summary>
        /// Tracked variants return nothing, so the open result from _TrackAndOpen is dropped.
        /// </summary>
        public void OpenWhatIsSelfBookPage(Action<string> fnTrack) => _TrackAndOpen("https://support.vendor.example/en/articles/7172521-self-book-an-overview-of-how-to-send-booking-links-to-patients", fnTrack);

        public void OpenSelfBookTelephoneIntroductionPage(Action<string> fnTrack) => _TrackAndOpen("https://support.vendor.example/en/articles/5728510-self-book-what-is-it-and-how-does-it-work", fnTrack);

        public void OpenSelfBookFaceToFaceIntroductionPage(Action<string> fnTrack) => _TrackAndOpen("https://support.vendor.example/en/articles/6295205-an-introduction-to-self-book-for-face-to-face-appointments", fnTrack);

        public void OpenSelfBookHavingProblemsPage(Action<string> fnTrack) => _TrackAndOpen("https://support.vendor.example/en/articles/6303035-self-book-face-to-face-appointments-having-trouble", fnTrack);
        
        /// <summary>
        /// Public entry for arbitrary URIs; unlike the named page methods, it returns whether the
        /// open succeeded.
        /// </summary>
        public bool Open(string uri) => _Open(uri);
        
        /// <summary>
        /// The single-address extension passes null for any omitted recipient list, so each array
        /// here may be null; subject and body default to null.
        /// </summary>
        public bool OpenDraftEmail(string[] tos, string[] ccs, string[] bccs, string subject = null, string body = null)
        {
            var mailToUri = UriHelpers.BuildMailtoUri(tos, ccs, bccs, subject, body);
            // The mailto URI is passed to StartProcessInfoResultSafe along with a failure message,
            // and only StartSuccess from its result reaches the caller.
            var resp = _systemCalls.StartProcessInfoResultSafe("Could not open default email client", mailToUri);
            return resp.StartSuccess;
        }
        
        /// <summary>
        /// All browser opens in this class share this path, so changing how URLs are launched here
        /// changes every page method.
        /// </summary>
        private bool _Open(string uri)
            => DefaultBrowserExtensions.OpenUrlPreferModernBrowser(_systemCalls, _defaultBrowserHelper, uri, nameof(_Open));

        /// <summary>
        /// fnTrack runs before the open and regardless of its outcome; a null fnTrack throws before
        /// anything is opened.
        /// </summary>
        private bool _TrackAndOpen(string uri, Action<string> fnTrack)
        {
            fnTrack(uri);
            return _Open(uri);
        }
    }
}
