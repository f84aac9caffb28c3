/*
 * Gathers the application's services into one object. The constructor receives each dependency as
 * an argument and stores it in a public property of a matching interface type, and callers then
 * read whichever service they need by name. No lookup by type, lazy creation or disposal happens
 * here. The object only holds references that its caller has already built, so the caller decides
 * when each service is created and how long it lives. Apart from two settable properties, the set
 * of references is fixed once construction ends.
 */
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.ClinicianMessaging;
using valviRel.ServiceLayer.Services.PatientSync;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.ServiceLayer.UIHelpers;
using valviRel.Shared.Email;
using valviRel.UI.PopoutWindow;
using valviRel.UI.Toolbar;
using valviRel.UI.Webviews;
using valviRel.UI.WebViews;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.UI
{

    /// <summary>
    /// Every member is either the constructor or a property, and no method here resolves a service
    /// from a Type. Adding a dependency therefore means three edits that must agree: a constructor
    /// parameter, an assignment in the constructor body, and a property declaration.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {

        /// <summary>
        /// Takes one argument per exposed service, in an order that differs from both the
        /// assignment order and the property order below. Changing this list changes the signature
        /// that every construction site must match. ContactSearchService and
        /// WebViewUrlProviderFactory are concrete classes here, while their properties use
        /// interface types, so those classes must implement the matching interfaces for the
        /// assignments to compile.
        /// </summary>
        public ServiceProvider(
            ISettingsService settingsService,
            IClinicalSystemService clinicalSystemService,
            IAmbientScribeService ambientScribeService,
            IConsultationItemValidator consultationItemValidator,
            IMachineReportingService machineReportingService,
            IFeedbackService feedbackService,
            IDesktopSchedulerProvider desktopSchedulerProvider,
            IStartupUpdater startupUpdater,
            IToolTipsService toolTipsService,
            IWindowManager windowManager,
            ISystemCalls systemCalls,
            IApiConstants apiConstants,
            IApiClient apiClient,
            IMessagePatientService messagePatientService,
            IReceptionStreamService receptionStreamService,
            IPrincipalSystemSyncService principalSystemSyncService,
            IOrganisationMembershipProvider organisationMembershipProvider,
            IIdentityProvider identityProvider,
            ILoginService loginService,
            IUriOpenerService uriOpenerService,
            IChainWebAppService chainWebAppService,
            IInterChainProcessService interChainProcessService,
            ILoggingProvider loggingProvider,
            IAppInsightsAnalyticsService analyticsService,
            IDiagnosticService diagnosticService,
            ICloseProcessService closeProcessService,
            IPatientThreadService patientThreadService,
            IPatientTriageLauncherService patientTriageLauncherService,
            IPatientDemographicSyncService patientDemographicSyncService,
            IAltatecCdbDetector altatecCdbDetector,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
            ILocalPersistence localPersistence,
            IExternalEmailService externalEmailService,
            IPatientRecordViewService patientRecordViewService,
            IWriteToRecordService writeToRecordService,
            IFetchDemographicsService fetchDemographicsService,
            IAppointmentBookSyncService appointmentBookSyncService,
            IAppointmentCancelService appointmentCancelService,
            IBookableAppointmentBookSyncService bookableAppointmentBookSyncService,
            ISelfBookConfigurationService selfBookConfigurationService,
            IAppointmentBookService appointmentBookService,
            IAttachmentService attachmentService,
            ISystemParameters systemParameters,
            IPrincipalSystemProcessDetector principalSystemProcessDetector,
            ISecureEmailAddressValidator secureEmailAddressValidator,
            IRecordViewService recordViewService,
            IRudderStackAnalyticsService rudderStackAnalyticsService,
            IWriteToRecordTracker writeToRecordTracker,
            ISubjectParser subjectParser,
            IFuzzySearchService fuzzySearchService,
            ICookieStore cookieStore,
            IWebView2InstallationVersion webView2InstallationVersion,
            IMessageProcessorFactory messageProcessorFactory,
            IOpenSolvelinWindowProvider openSolvelinWindowProvider,
            IClinicianMessagingDomainValidator clinicianMessagingDomainValidator,
            ContactSearchService contactSearchService,
            WebViewUrlProviderFactory webViewUrlProviderFactory,
            IConversationIdProvider conversationIdProvider,
            IScreenSearchService screenSearchService,
            ILogoutAndRestartProvider logoutAndRestartProvider,
            IWebView2StartupArgsProvider webView2StartupArgsProvider,
            IWebviewClearCachedDataProvider webviewClearCachedDataProvider,
            IComposeWindowVisibilityService composeWindowVisibilityService,
            IComposeWindowCloseAttemptService composeWindowCloseAttemptService,
            IComposeWindowCloseCommandService composeWindowCloseCommandService,
            IHcpComposeWindowCloseAttemptService hcpComposeWindowCloseAttemptService,
            IHcpComposeWindowCloseCommandService hcpComposeWindowCloseCommandService,
            IComposeContentService composeContentService,
            IOrganisationClient organisationClient,
            IInboxWindowVisibilityService inboxWindowVisibilityService,
            IInboxButtonDisplayUpdater inboxButtonDisplayUpdater,
            IInboxOpenProvider inboxOpenProvider,
            IMemoryUsageLogger memoryUsageLogger,
            IWindowLauncherService windowLauncherService,
            IWindowResizeService windowResizeService,
            IWindowHideService windowHideService,
            IGlobalHotkeyService globalHotkeyService,
            IDictationService dictationService,
            IWrappedSystemAudioRecorder wrappedSystemAudioRecorder,
            IWebview2EnvironmentHandler webview2EnvironmentHandler,
            IPageNavigationProvider pageNavigationProvider
        )
        {
            // Each assignment stores one argument in its property without a null check, so a
            // dependency passed as null is kept silently and fails only when a caller dereferences
            // that property. The assignments are independent, so their order has no effect. What
            // matters is that every get-only property is set in this block, because C# allows a
            // get-only auto-property to be assigned only in the constructor or its initializer; a
            // forgotten line leaves that property null for the object's whole life.
            SettingsService = settingsService;
            ClinicalSystemService = clinicalSystemService;
            ConsultationItemValidator = consultationItemValidator;
            CookieStore = cookieStore;
            MachineReportingService = machineReportingService;
            FeedbackService = feedbackService;
            DesktopSchedulerProvider = desktopSchedulerProvider;
            DiagnosticService = diagnosticService;
            StartupUpdater = startupUpdater;
            ToolTipsService = toolTipsService;
            WindowManager = windowManager;
            SystemCalls = systemCalls;
            ApiConstants = apiConstants;
            ApiClient = apiClient;
            MessagePatientService = messagePatientService;
            ReceptionStreamService = receptionStreamService;
            PrincipalSystemSyncService = principalSystemSyncService;
            OrganisationMembershipProvider = organisationMembershipProvider;
            // The parameter is named identityProvider but is stored in a property called
            // IdentityService. Its type stays IIdentityProvider, so callers must use the
            // service-style name to reach it.
            IdentityService = identityProvider;
            LoginService = loginService;
            UriOpenerService = uriOpenerService;
            ChainWebAppService = chainWebAppService;
            InterChainProcessService = interChainProcessService;
            CloseProcessService = closeProcessService;
            RudderStackAnalyticsService = rudderStackAnalyticsService;
            LoggingProvider = loggingProvider;
            // The IAppInsightsAnalyticsService argument is passed in as analyticsService and
            // stored as AppInsightsAnalyticsService. The RudderStack analytics service assigned
            // above is a separate property, so both analytics services are available side by side.
            AppInsightsAnalyticsService = analyticsService;
            PatientThreadService = patientThreadService;
            PatientTriageLauncherService = patientTriageLauncherService;
            PatientDemographicSyncService = patientDemographicSyncService;
            PatientRecordViewService = patientRecordViewService;
            AltatecCdbDetector = altatecCdbDetector;
            PatientWorkflowWindowTracker = patientWorkflowWindowTracker;
            LocalPersistence = localPersistence;
            ExternalEmailService = externalEmailService;
            // contactSearchService arrives as the concrete ContactSearchService class but is
            // stored through the IContactSearchService property, so callers of the provider see
            // only the interface members.
            ContactSearchService = contactSearchService;
            AttachmentService = attachmentService;
            SystemParameters = systemParameters;
            WriteToRecordService = writeToRecordService;
            FetchDemographicsService = fetchDemographicsService;
            AppointmentBookSyncService = appointmentBookSyncService;
            AppointmentCancelService = appointmentCancelService;
            BookableAppointmentBookSyncService = bookableAppointmentBookSyncService;
            SelfBookConfigurationService = selfBookConfigurationService;
            AppointmentBookService = appointmentBookService;
            SecureEmailAddressValidator = secureEmailAddressValidator;
            RecordViewService = recordViewService;
            PrincipalSystemProcessDetector = principalSystemProcessDetector;
            WriteToRecordTracker = writeToRecordTracker;
            SubjectParser = subjectParser;
            FuzzySearchService = fuzzySearchService;
            WebView2InstallationVersion = webView2InstallationVersion;
            // Webview2EnvironmentHandler and PageNavigationProvider are among the last constructor
            // parameters but are assigned partway down this list. Each assignment matches a
            // parameter by name rather than by position, which is what puts every argument in the
            // right property.
            Webview2EnvironmentHandler = webview2EnvironmentHandler;
            MessageProcessorFactory = messageProcessorFactory;
            OpenSolvelinWindowProvider = openSolvelinWindowProvider;
            ClinicianMessagingDomainValidator = clinicianMessagingDomainValidator;
            // Like ContactSearchService, the URL provider factory comes in as a concrete class and
            // is exposed as IWebViewUrlProviderFactory.
            WebViewUrlProviderFactory = webViewUrlProviderFactory;
            ConversationIdProvider = conversationIdProvider;
            ScreenSearchService = screenSearchService;
            LogoutAndRestartProvider = logoutAndRestartProvider;
            WebView2StartupArgsProvider = webView2StartupArgsProvider;
            WebviewClearCachedDataProvider = webviewClearCachedDataProvider;
            ComposeWindowVisibilityService = composeWindowVisibilityService;
            ComposeWindowCloseAttemptService = composeWindowCloseAttemptService;
            ComposeWindowCloseCommandService = composeWindowCloseCommandService;
            HcpComposeWindowCloseAttemptService = hcpComposeWindowCloseAttemptService;
            HcpComposeWindowCloseCommandService = hcpComposeWindowCloseCommandService;
            PageNavigationProvider = pageNavigationProvider;
            ComposeContentService = composeContentService;
            OrganisationClient = organisationClient;
            InboxWindowVisibilityService = inboxWindowVisibilityService;
            InboxButtonDisplayUpdater = inboxButtonDisplayUpdater;
            InboxOpenProvider = inboxOpenProvider;
            MemoryUsageLogger = memoryUsageLogger;
            AmbientScribeService = ambientScribeService;
            WindowLauncherService = windowLauncherService;
            WindowResizeService = windowResizeService;
            WindowHideService = windowHideService;
            GlobalHotkeyService = globalHotkeyService;
            DictationService = dictationService;
            // This is the final assignment. WrappedSystemAudioRecorder and DiagnosticService are
            // the only properties with public setters, so the values set for those two may be
            // replaced after construction.
            WrappedSystemAudioRecorder = wrappedSystemAudioRecorder;
        }

        public ISettingsService SettingsService { get; }

        public IClinicalSystemService ClinicalSystemService { get; }

        public IConsultationItemValidator ConsultationItemValidator { get; }

        public ICookieStore CookieStore { get; }

        public IMachineReportingService MachineReportingService { get; }

        public IFeedbackService FeedbackService { get; }

        public IDesktopSchedulerProvider DesktopSchedulerProvider { get; }

        /// <summary>
        /// Unlike the other properties apart from WrappedSystemAudioRecorder, this one has a public
        /// setter. Any holder of the provider can swap the diagnostic service after construction.
        /// Later reads then return the new instance, while code that already copied the old
        /// reference keeps using it.
        /// </summary>
        public IDiagnosticService DiagnosticService { get; set; }

        public IStartupUpdater StartupUpdater { get; }

        public IToolTipsService ToolTipsService { get; }

        public IWindowManager WindowManager { get; }

        public ISystemCalls SystemCalls { get; }

        public IApiConstants ApiConstants { get; }

        public IApiClient ApiClient { get; }

        public IMessagePatientService MessagePatientService { get; }

        public IReceptionStreamService ReceptionStreamService { get; }

        public IPrincipalSystemSyncService PrincipalSystemSyncService { get; }

        public IOrganisationMembershipProvider OrganisationMembershipProvider { get; }

        /// <summary>
        /// Named IdentityService but typed IIdentityProvider. This is the only property holding the
        /// identity provider, so code looking for it must use this name.
        /// </summary>
        public IIdentityProvider IdentityService { get; }

        public ILoginService LoginService { get; }

        public IUriOpenerService UriOpenerService { get; }

        public IChainWebAppService ChainWebAppService { get; }

        public IInterChainProcessService InterChainProcessService { get; }

        public ICloseProcessService CloseProcessService { get; }

        public IRudderStackAnalyticsService RudderStackAnalyticsService { get; }

        public ILoggingProvider LoggingProvider { get; }

        /// <summary>
        /// Holds the argument passed as analyticsService. The property name, not the parameter
        /// name, tells it apart from RudderStackAnalyticsService.
        /// </summary>
        public IAppInsightsAnalyticsService AppInsightsAnalyticsService { get; }

        public IPatientThreadService PatientThreadService { get; }

        public IPatientTriageLauncherService PatientTriageLauncherService { get; }

        public IPatientDemographicSyncService PatientDemographicSyncService { get; }

        public IPatientRecordViewService PatientRecordViewService { get; }

        public IAltatecCdbDetector AltatecCdbDetector { get; }
        
        public IPatientWorkflowWindowTracker PatientWorkflowWindowTracker { get; }

        public ILocalPersistence LocalPersistence { get; }

        public IExternalEmailService ExternalEmailService { get; }

        /// <summary>
        /// Typed by interface, even though the constructor demands the concrete
        /// ContactSearchService class. Only that class or a subclass can be supplied at
        /// construction, yet readers depend only on IContactSearchService.
        /// </summary>
        public IContactSearchService ContactSearchService { get; }

        public IAttachmentService AttachmentService { get; }

        /// <summary>
        /// SystemParameters and WriteToRecordService are declared on one line. Both are get-only
        /// and assigned in the constructor like the rest.
        /// </summary>
        public ISystemParameters SystemParameters { get; }         public IWriteToRecordService WriteToRecordService { get; }

        public IFetchDemographicsService FetchDemographicsService { get; }

        public IAppointmentBookSyncService AppointmentBookSyncService { get; }

        public IAppointmentCancelService AppointmentCancelService { get; }

        public IBookableAppointmentBookSyncService BookableAppointmentBookSyncService { get; }

        public ISelfBookConfigurationService SelfBookConfigurationService { get; }

        public IAppointmentBookService AppointmentBookService { get; }

        public ISecureEmailAddressValidator SecureEmailAddressValidator { get; }

        public IRecordViewService RecordViewService { get; }

        public IPrincipalSystemProcessDetector PrincipalSystemProcessDetector { get; }

        public IWriteToRecordTracker WriteToRecordTracker { get; }

        public ISubjectParser SubjectParser { get; }

        public IFuzzySearchService FuzzySearchService { get; }

        public IWebView2InstallationVersion WebView2InstallationVersion { get; }

        public IWebview2EnvironmentHandler Webview2EnvironmentHandler { get; }

        public IMessageProcessorFactory MessageProcessorFactory { get; }

        public IOpenSolvelinWindowProvider OpenSolvelinWindowProvider { get; }

        public IClinicianMessagingDomainValidator ClinicianMessagingDomainValidator { get; }

        /// <summary>
        /// Exposes the concrete WebViewUrlProviderFactory argument through its interface, the same
        /// pattern as ContactSearchService.
        /// </summary>
        public IWebViewUrlProviderFactory WebViewUrlProviderFactory { get; }

        public IConversationIdProvider ConversationIdProvider { get; }

        public IScreenSearchService ScreenSearchService { get; }

        public ILogoutAndRestartProvider LogoutAndRestartProvider { get; }

        public IWebView2StartupArgsProvider WebView2StartupArgsProvider { get; }

        public IWebviewClearCachedDataProvider WebviewClearCachedDataProvider { get; }

        public IComposeWindowVisibilityService ComposeWindowVisibilityService { get; }

        public IComposeWindowCloseAttemptService ComposeWindowCloseAttemptService { get; }

        public IComposeWindowCloseCommandService ComposeWindowCloseCommandService { get; }

        public IHcpComposeWindowCloseAttemptService HcpComposeWindowCloseAttemptService { get; }

        public IHcpComposeWindowCloseCommandService HcpComposeWindowCloseCommandService { get; }

        public IPageNavigationProvider PageNavigationProvider { get; }

        public IComposeContentService ComposeContentService { get; }

        public IOrganisationClient OrganisationClient { get; }

        public IInboxWindowVisibilityService InboxWindowVisibilityService { get; }

        public IInboxButtonDisplayUpdater InboxButtonDisplayUpdater { get; }

        public IInboxOpenProvider InboxOpenProvider { get; }

        public IMemoryUsageLogger MemoryUsageLogger { get; }

        public IAmbientScribeService AmbientScribeService { get; }

        public IWindowLauncherService WindowLauncherService { get; }

        public IWindowResizeService WindowResizeService { get; }

        public IWindowHideService WindowHideService { get; }

        public IGlobalHotkeyService GlobalHotkeyService { get; }

        public IDictationService DictationService { get; }

        /// <summary>
        /// Settable like DiagnosticService. A replacement assigned here is seen by later reads of
        /// the property, while objects that already hold the old recorder keep it.
        /// </summary>
        public IWrappedSystemAudioRecorder WrappedSystemAudioRecorder { get; set; }
    }
}
