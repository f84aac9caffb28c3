/*
 * Declares the UI layer's application-wide contracts: a registry of services, an enum for version
 * problems, and a window factory that opens, closes, resizes and hides the app's windows. Code
 * reaches a service by reading one IServiceProvider property, and a window by calling an
 * IWindowFactory method. Windows report back to their callers through delegates passed in as
 * arguments rather than through return values. Several window methods take an IWebviewUrlProvider,
 * so the caller chooses the page a webview window loads.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.Desktop.Shared.Constants;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.PatientSync;
using valviRel.ServiceLayer.UIHelpers;
using valviRel.Shared.Classes;
using valviRel.Shared.Email;
using valviRel.Shared.Enums;
using valviRel.Shared.Patient;
using valviRel.UI.PopoutWindow;
using valviRel.UI.Toolbar;
using valviRel.UI.Webviews;
using valviRel.UI.WebViews;
using Valvirel.Library.Extensions;
using Tandem.Audio;

namespace valviRel.UI
{
    /// <summary>
    /// Single access point for every application service. It is named IServiceProvider inside
    /// valviRel.UI, so it hides System.IServiceProvider wherever this namespace is imported.
    /// </summary>
    public interface IServiceProvider
    {
        /// <summary>
        /// Every property is get-only, so no service can be swapped through this interface; whether
        /// the same instance comes back on each read is up to the implementation.
        /// </summary>
        ISettingsService SettingsService { get; }
        IClinicalSystemService ClinicalSystemService { get; }
        IConsultationItemValidator ConsultationItemValidator { get; }
        ICookieStore CookieStore { get; }
        IMachineReportingService MachineReportingService { get;  }
        IFeedbackService FeedbackService { get; }
        IDesktopSchedulerProvider DesktopSchedulerProvider { get; }
        IDiagnosticService DiagnosticService { get; }
        IStartupUpdater StartupUpdater { get; }
        IToolTipsService ToolTipsService { get; }
        IWindowManager WindowManager { get; }
        ISystemCalls SystemCalls { get; }
        IApiConstants ApiConstants { get; }
        IApiClient ApiClient { get; }
        IMessagePatientService MessagePatientService { get;  }
        IReceptionStreamService ReceptionStreamService { get; }
        IPrincipalSystemSyncService PrincipalSystemSyncService { get; }
        IOrganisationMembershipProvider OrganisationMembershipProvider { get; }
        IIdentityProvider IdentityService { get; }
        ILoginService LoginService { get; }
        IUriOpenerService UriOpenerService { get; }
        IChainWebAppService ChainWebAppService { get; }
        IInterChainProcessService InterChainProcessService { get; }
        ICloseProcessService CloseProcessService { get; }
        IAppInsightsAnalyticsService AppInsightsAnalyticsService { get; }
        IRudderStackAnalyticsService RudderStackAnalyticsService { get; }
        ILoggingProvider LoggingProvider { get; }
        IPatientThreadService PatientThreadService { get; }
        IPatientDemographicSyncService PatientDemographicSyncService { get;  }
        IPatientRecordViewService PatientRecordViewService { get; }
        /// <summary>
        /// Several contracts declared in this namespace are exposed here, including the CDB
        /// detector, the process detector, the window tracker, screen parameters and screen search.
        /// </summary>
        IAltatecCdbDetector AltatecCdbDetector { get; }
        IPrincipalSystemProcessDetector PrincipalSystemProcessDetector { get; }
        IPatientWorkflowWindowTracker PatientWorkflowWindowTracker { get; }
        ILocalPersistence LocalPersistence { get; }
        IExternalEmailService ExternalEmailService { get; }
        IContactSearchService ContactSearchService { get; }
        IAttachmentService AttachmentService { get; }
        ISystemParameters SystemParameters { get; }
        IWriteToRecordService WriteToRecordService { get; }
        IFetchDemographicsService FetchDemographicsService { get; }
        IAppointmentBookSyncService AppointmentBookSyncService { get; }
        IAppointmentCancelService AppointmentCancelService { get; }
        IBookableAppointmentBookSyncService BookableAppointmentBookSyncService { get; }
        ISelfBookConfigurationService SelfBookConfigurationService { get; }
        IAppointmentBookService AppointmentBookService { get; }
        ISecureEmailAddressValidator SecureEmailAddressValidator { get; }
        IRecordViewService RecordViewService { get; }
        IWriteToRecordTracker WriteToRecordTracker { get; }
        ISubjectParser SubjectParser { get; }
        IFuzzySearchService FuzzySearchService { get; }
        IWebView2InstallationVersion WebView2InstallationVersion { get; }
        IWebview2EnvironmentHandler Webview2EnvironmentHandler { get; }
        IMessageProcessorFactory MessageProcessorFactory { get; }
        IOpenSolvelinWindowProvider OpenSolvelinWindowProvider { get; }
        IClinicianMessagingDomainValidator ClinicianMessagingDomainValidator { get; }
        IWebViewUrlProviderFactory WebViewUrlProviderFactory { get; }
        IConversationIdProvider ConversationIdProvider { get; }
        IScreenSearchService ScreenSearchService { get; }

        /// <summary>
        /// Logout-and-restart and the webview start-up and cache-clearing providers are grouped
        /// with blank lines, apart from the service list above.
        /// </summary>
        ILogoutAndRestartProvider LogoutAndRestartProvider { get; }

        IWebView2StartupArgsProvider WebView2StartupArgsProvider { get; }

        IWebviewClearCachedDataProvider WebviewClearCachedDataProvider { get; }

        /// <summary>
        /// Compose-window visibility, close-attempt and close-command services each come as
        /// separate interfaces, with their own HCP versions of the close services.
        /// </summary>
        IComposeWindowVisibilityService ComposeWindowVisibilityService { get; }
        IComposeWindowCloseAttemptService ComposeWindowCloseAttemptService { get; }
        IComposeWindowCloseCommandService ComposeWindowCloseCommandService { get; }
        IHcpComposeWindowCloseAttemptService HcpComposeWindowCloseAttemptService { get; }
        IHcpComposeWindowCloseCommandService HcpComposeWindowCloseCommandService { get; }
        IPageNavigationProvider PageNavigationProvider { get; }

        IOrganisationClient OrganisationClient { get; }
        IInboxWindowVisibilityService InboxWindowVisibilityService { get; }
        IInboxButtonDisplayUpdater InboxButtonDisplayUpdater { get; }
        IInboxOpenProvider InboxOpenProvider { get; }
        IMemoryUsageLogger MemoryUsageLogger { get; }
        IPatientTriageLauncherService PatientTriageLauncherService { get; }
        IComposeContentService ComposeContentService { get; }
            IAmbientScribeService AmbientScribeService { get; }
        IWindowLauncherService WindowLauncherService { get; }
        IWindowResizeService WindowResizeService { get; }
        IWindowHideService WindowHideService { get; }

        IGlobalHotkeyService GlobalHotkeyService { get; }

        IDictationService DictationService { get; }
        IWrappedSystemAudioRecorder WrappedSystemAudioRecorder { get; }
    }

    /// <summary>
    /// None means no version problem. The other two values name the problem and are passed to
    /// CreateUnsuportedChainVersionWindow.
    /// </summary>
    public enum UnsuportedVersionType
    {
        None,
        InvalidChainVersion,
        UnsupportedFrameworkVersion
    }

    /// <summary>
    /// Creates and manages the app's windows. Callers identify a window by its WindowType or by the
    /// method they call, and pass callbacks to get results back.
    /// </summary>
    public interface IWindowFactory
    {
        /// <summary>
        /// The two close methods differ in scope: one closes only organisation-linked windows, the
        /// other closes every window.
        /// </summary>
        bool AnyOpenWindows();
        void CloseOpenOrganisationLinkedWindows();
        void CloseAllWindows();
        void TryShowOpenWindows();
        void CreateUnsuportedChainVersionWindow(UnsuportedVersionType type);

        /// <summary>
        /// The boolean selects whether this window is shown for the given user and organisation;
        /// HandlePromptUserToJoinWorkspaceWindow follows the same pattern.
        /// </summary>
        void HandleUserNotActiveInOrganisationWindow(bool shouldOpen, UserIdentity user,
            OrganisationIdentity organisation);

        /// <summary>
        /// Width and height are nullable, so a caller can pass null for either one; what null means
        /// is up to the implementation.
        /// </summary>
        void ResizeWindow(WindowType windowType, double? width, double? height);

        /// <summary>
        /// Returns a boolean for the given window type, which tells the caller the outcome of the
        /// hide request.
        /// </summary>
        bool HideWindow(WindowType windowType);
        void HandlePromptUserToJoinWorkspaceWindow(bool promptUserToJoinWorkspace, UserIdentity user, PrincipleSystemBasicOrganisation principleSystemBasicOrganisation);

        /// <summary>
        /// A selection comes back through an async callback that takes the patient and a flag.
        /// Closing without a choice calls onCloseNoSelection, and the reason and resolve action are
        /// extra inputs for that case.
        /// </summary>
        void CreatePatientSelectorWindow(Func<PatientInfo, bool, System.Threading.Tasks.Task> onSelectedPatient,
            Action onCloseNoSelection,
            NoneSelectedReason? noneSelectedReason,
            Action fnResolveAction,
            string titlePrefix);

        void CreateFeedbackWindow();
        void CreateAboutWindow(Action upgradeChain);
        /// <summary>
        /// The callback takes the RestartMode enum declared next to IAppStartHelper, so the
        /// settings window can ask for any of its four restart actions.
        /// </summary>
        void CreateSettingsWindow(Action<RestartMode> fnRestartChain);
        /// <summary>
        /// Takes the same MachineDetails type that RegionSettingsViewModel builds from the current
        /// location and extension.
        /// </summary>
        void CreateMachineDetailsWindow(MachineDetails dto);
        void CreateReasonWindow(ReasonForCalling reasonForCalling, bool isUserCreated);
        System.Threading.Tasks.Task UserSuggestedEdit(ReasonForCalling reasonForCalling, bool isUserCreated);
        void CreateReceptionStreamContentLoaderWindow();
        void CreateReceptionStreamTemplateUploadWindow();
        void CreateReceptionStreamContentReview(bool hasCardSelected);
        void CreateReceptionStreamManageEntities();
        void TryCreateToolTipsWindow(ToolTip toolTip, string windowTitle = "Tooltips", bool isTermsAndConditionsTooltip = false);
        void CloseToolTipsWindow();
        void CreateToolTipsBrowserWindow();
        void CreateLogsAndAnalyticsEventsBrowserWindow();
        void CreateLoginOrRegisterWindow();
        /// <summary>
        /// Pushes a new magic-link status into the login window that is already open.
        /// </summary>
        void UpdateLoginWindowStatus(MagicLinkStatus magicLinkStatus);
        void CloseLoginWindow();
        void OpenOrganisationSwitcher();
        void ShowOrganisationConnectedWindow(ConnectedOrganisation organisation);
        /// <summary>
        /// The restart action is supplied by the caller as fnRestart.
        /// </summary>
        void ShowBrowserUpdateNotificationWindow(Action fnRestart);
        void CreateAltatecMockPatientManagerWindow();
        void CreateUiBrowserWindow();
        void LaunchEmasHelpWindow();
        void LaunchToubleshooting();
        /// <summary>
        /// Two flags choose whether the welcome window includes the registration step and the
        /// disclaimer.
        /// </summary>
        void CreateWelcomeWindow(bool showRegistrationWindow, bool showDisclaimer);
        /// <summary>
        /// Async; onWindowOpened is called back by the implementation, and tabSelection picks the
        /// starting workflow.
        /// </summary>
        System.Threading.Tasks.Task OpenPatientThreadSMSOnly(PatientThreadPatient smsPatient, ActiveWorkflow tabSelection, Action onWindowOpened);
        /// <summary>
        /// Both flags default to false, so a plain call opens the inbox neither maximised nor
        /// hidden.
        /// </summary>
        void OpenUnifiedInbox(bool maximiseWindow = false, bool hideWindow = false);
        void OpenUnifiedCompose(IWebviewUrlProvider urlProvider);
        void OpenHcpCompose(IWebviewUrlProvider urlProvider);
        /// <summary>
        /// Takes two URL providers, one for the scribe page and one for its settings page.
        /// </summary>
        void OpenAmbientScribe(IWebviewUrlProvider scribeUrlProvider, 
            IWebviewUrlProvider settingsUrlProvider);
        void OpenDictation(IWebviewUrlProvider dictationUrlProvider);
        /// <summary>
        /// The patient lookup is passed as an async function, so whether and when it runs is up to
        /// the implementation. The task's boolean gives the outcome to the caller.
        /// </summary>
        System.Threading.Tasks.Task<bool> TryShowExistingMessagePatientWindow(Func<System.Threading.Tasks.Task<PatientIdentity>> fnGetSmsPatient,
            ActiveWorkflow tabSelection);
        void RaisePatientThreadNotification(PatientThreadNotification notification);
        void OpenOrShowVoipWindow();
        /// <summary>
        /// All three parameters default to null, so the window can open empty or prefilled with a
        /// recipient, a use case or triage answers.
        /// </summary>
        void OpenExternalEmail(valviRel.ServiceLayer.Entities.ClinicianMessaging.IEmailable initialRecipient = null, valviRel.ServiceLayer.Entities.ClinicianMessaging.UseCase? initialUseCase = null, Pharmacy.PatientTriageRequestDetailsWrapper ptAnswers = null);
        void OpenUnifiedDirectory(IWebviewUrlProvider urlProvider);
        void CreateRecordViewDesktopWindow();
        /// <summary>
        /// The SyneNor window works only through these callbacks for filtering, adding, key
        /// handling, item clicks and suggested edits, so it holds no data of its own.
        /// </summary>
        void OpenSyneNor(Func<string, System.Collections.Generic.IEnumerable<ReasonListItem>> getFilteredItems,
            Action addItem, Func<bool> hasSelectedItem, Action<Key, ModifierKeys> onSearchBoxKeyDown, Action<string> onItemMouseDown,
            Func<ReasonForCalling, System.Threading.Tasks.Task> onSuggestEdit, Action<string> onAddNewItem);
    }
}
