/*
 * Opens help, support, legal and login pages, as well as arbitrary URIs and draft emails.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IUriOpenerService
    {
        void OpenInstallHelp();

        void OpenForgotPassword(string email);

        void OpenRegister();

        /// <summary>
        /// Web login and SSO login both take a loginCorrelationId.
        /// </summary>
        void OpenWebLogin(string loginCorrelationId);

        void OpenSsoAuthenticationDesktop(string loginCorrelationId);

        void OpenEmasManagerDetailedInstructions();

        void OpenGetHelpPage();

        void OpenMultipleALTATECWindowsPage();

        void OpenDataProcessingAgreement();

        void OpenTermsAndConditions();

        void OpenUnapprovedOrganisationUserPage();

        void OpenPatientIdentityVerificationHelpPage();

        void OpenSupportHomePage();

        void OpenSNOMEDRequestPage();

        void OpenArchivingOldUserAccountsPage();

        void OpenVideoConsultViaDesktopSupportPage();

        void OpenSolvelinReadOnlyInformationPage();

        void OpenSmsLimitWarningsSupportPage();

        /// <summary>
        /// Each self-book page method takes an fnTrack callback that receives a string.
        /// </summary>
        void OpenWhatIsSelfBookPage(Action<string> fnTrack);

        void OpenSelfBookTelephoneIntroductionPage(Action<string> fnTrack);

        void OpenSelfBookFaceToFaceIntroductionPage(Action<string> fnTrack);

        void OpenSelfBookHavingProblemsPage(Action<string> fnTrack);

        /// <summary>
        /// Unlike the fixed-page methods, Open and OpenDraftEmail return a bool.
        /// </summary>
        bool Open(string uri);

        /// <summary>
        /// Every parameter is optional and defaults to null, so a call with no arguments is valid.
        /// </summary>
        bool OpenDraftEmail(string[] tos = null, string[] ccs = null, string[] bccs = null, string subject = null, string body = null);

        void OpenWhatsAFragmentSupportPage();
    }
}
