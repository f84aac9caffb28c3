/*
 * Builds the application's dependency injection graph by filling one Unity container with mappings
 * from interfaces to concrete services, with existing settings objects, and with two factory
 * delegates. Nearly every mapping keeps one instance per container, and one recorder type is
 * created fresh on every resolve. All registration happens in the private constructor, which
 * callers reach through Buildup. While registering, three settings-driven checks choose real or
 * stub implementations. GetServiceProvider then builds a provider whose dependencies come from
 * these registrations, and Dispose runs the orderly shutdown service before releasing the
 * container.
 */
using System;
using valviRel.Desktop.Shared.Interfaces;
using valviRel.Desktop.Shared.ViewModels;
using valviRel.Domain;
using valviRel.Host.Services;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Content;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.IOWrappers;
using valviRel.ServiceLayer.Logging;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers;
using valviRel.ServiceLayer.Services.AmbientScribe.Services;
using valviRel.ServiceLayer.Services.Analytics;
using valviRel.ServiceLayer.Services.ClinicianMessaging;
using valviRel.ServiceLayer.Services.Dictation.MessageHandlers;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Validation;
using valviRel.ServiceLayer.Services.PatientSync;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.ServiceLayer.Services.ToolTips;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.ServiceLayer.Services.WriteToRecord;
using valviRel.ServiceLayer.UIHelpers;
using valviRel.ServiceLayer.Updater;
using valviRel.ServiceLayer.WebContentManager;
using valviRel.Shared.Email;
using valviRel.Shared.MedicalRecord;
using valviRel.SystemProvider;
using valviRel.SystemProvider.ALTATEC;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using valviRel.SystemProvider.GPSoC.Helpers;
using valviRel.SystemProvider.GPSoC.Service;
using valviRel.SystemProvider.GPSoC.TransactionEntry;
using valviRel.SystemProvider.GPSoC.TransactionStandard;
using valviRel.SystemProvider.INPS.ApiWrapper;
using valviRel.SystemProvider.INPS.PartnerApi;
using valviRel.SystemProvider.Mock.ALTATEC;
using valviRel.SystemProvider.Mock.Vision;
using valviRel.SystemProvider.SystmOne;
using valviRel.UI;
using valviRel.UI.PopoutWindow;
using valviRel.UI.Toolbar;
using valviRel.UI.WebViews;
using valviRel.UI.Webviews;
using Valvirel.Library.Extensions;
using Microsoft.Extensions.Caching.Memory;
using Unity;
using Unity.Lifetime;
using ApiWrapperVisionLogger=valviRel.SystemProvider.INPS.ApiWrapper.VisionLogger;
using IServiceProvider=valviRel.UI.IServiceProvider;

namespace valviRel.Host;

/// <summary>
/// Owns the single container behind the application's services. The class is sealed and its
/// constructor is private, so an instance can only come from Buildup. Disposing it both shuts
/// services down and releases the container, so it should be disposed last, after nothing else
/// needs a service.
/// </summary>
public sealed class CompositionRoot : ICompositionRoot, IDisposable
{
    /// <summary>
    /// The field initializer runs before the constructor body, so the container already exists when
    /// the interface mapper is created, which is the order the constructor's comment asks for.
    /// Because the field is readonly, every registration, resolve and dispose in this class goes to
    /// this one container.
    /// </summary>
    private readonly IUnityContainer _container = new UnityContainer();

    /// <summary>
    /// Registers everything as four fluent chains separated by three if/else choices; each Register
    /// call returns the container, which lets the calls chain. Type registrations only record
    /// mappings, and Unity constructs objects when they are first resolved, so the order of lines
    /// here does not set construction order. If one interface is mapped twice, Unity uses the later
    /// mapping. The settings object arrives as a parameter rather than by resolve because its flags
    /// are needed now, before anything can be resolved.
    /// </summary>
    private CompositionRoot(IMutableAppSettings mutableAppSettings, ApplicationInfo applicationInfo)
    {
        // This must happen after IoC container has been created, otherwise interface registrations will not function correctly after being cleared.
        using var unityContainerInterfaceMapper = new UnityContainerInterfaceMapper(); // Must be the first instance of interface mapper registration
        // The one settings object is registered as an instance under four interfaces, so services
        // asking for read, mutable, web-call or delay-simulation settings all share the same
        // object and its values. The poll settings come from CreateDefault calls made now, at
        // build time. Each RegisterTypeWithMany call lists several interface types ending with one
        // concrete type, and it takes its own lifetime manager plus the shared mapper. That mapper
        // is disposed by its using declaration when the constructor returns.
        // VisionPartnerApiSessionState is registered under its own concrete type, so everything
        // that takes that class directly shares one session state object.
        _container
            .RegisterInstance<IMutableAppSettings>(mutableAppSettings)
            .RegisterInstance<IReadAppSettings>(mutableAppSettings)
            .RegisterInstance<IWebSystemCallsSettings>(mutableAppSettings)
            .RegisterInstance<ISchedulerDelaySimulator>(mutableAppSettings)
            .RegisterTypeWithMany<IDesktopSchedulerProvider, ISchedulerProvider, DesktopSchedulerProvider>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterType<IFileContentManagerFactory, FileContentManagerFactory>(new ContainerControlledLifetimeManager())

            // analytics
            .RegisterType<IAppInsightsAnalyticsService, AppInsightsAnalyticsService>(new ContainerControlledLifetimeManager())
            .RegisterType<IApplicationInsightsLibraryWrapper, ApplicationInsightsLibraryWrapper>(new ContainerControlledLifetimeManager())
            .RegisterType<IRudderStackAnalyticsService, RudderStackAnalyticsService>(new ContainerControlledLifetimeManager())
            .RegisterType<IRudderStackLibraryWrapper, RudderStackLibraryWrapper>(new ContainerControlledLifetimeManager())

            // system pieces
            .RegisterType<IWindowLauncherService, WindowLauncherService>(new ContainerControlledLifetimeManager()) // Singleton so the window will not be re-opened when clicked on again.
            .RegisterType<IWindowResizeService, WindowResizeService>(new ContainerControlledLifetimeManager())
            .RegisterType<IWindowHideService, WindowHideService>(new ContainerControlledLifetimeManager())
            .RegisterInstance<ISystemProviderPollSettings>(SystemProviderPollSettings.CreateDefault())
            .RegisterInstance<IAltatecPollSettings>(AltatecPollSettings.CreateDefault())
            .RegisterInstance<ISystmOnePollSettings>(SystmOnePollSettings.CreateDefault())
            .RegisterInstance<IVisionPollSettings>(VisionPollSettings.CreateDefault())
            // ALTATEC
            .RegisterType<IAltatecGPSoCCredentialsProvider, AltatecGPSoCCredentialsProvider>(new ContainerControlledLifetimeManager())
            .RegisterTypeWithMany<IGPSoCAuditor, IPatientSyncAuditor, IPartnerApiAuditor, IClientAuditorShutdown, ClientAuditor>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterType<IAltatecGPSoCLogger, AltatecGPSoCLogger>(new ContainerControlledLifetimeManager())
            .RegisterType<IAltatecSystemOrganisationLookup, AltatecSystemOrganisationLookup>(new ContainerControlledLifetimeManager())

            // ALTATEC - GPSoC
            .RegisterType<ILocalAltatecGPSoCService, LocalAltatecGPSoCService>(new ContainerControlledLifetimeManager())
            .RegisterType<IAltatecCredentialsProvider, AltatecPartnerCredentialsProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<ISymmetricCipher, SymmetricCipher>(new ContainerControlledLifetimeManager())
            .RegisterType<IEntryTransactionIm, EntryTransactionIm>(new ContainerControlledLifetimeManager())
            .RegisterType<IStandardTransactionIm, StandardTransactionIm>(new ContainerControlledLifetimeManager())
            .RegisterType<IPipeMessageHandler, PipeMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IPipeClient, PipeClient>(new ContainerControlledLifetimeManager())
            .RegisterType<IPipeClientStateFactory, AltatecPipeClientStateFactory>(new ContainerControlledLifetimeManager())

            // Vision
            .RegisterType<IApiProviderPoolSet, ApiProviderPoolSet>(new ContainerControlledLifetimeManager())
            .RegisterType<IApiWrapperFactory, ApiWrapperFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionLogger, ApiWrapperVisionLogger>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionApiCodesProvider, VisionCredentialsProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionAccessCOMFactory, VisionAccessCOMFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionAccessMockFactory, MockVisionAccessFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionAccessFactory, VisionAccessSelectorFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionComApiWrapper, VisionComApiWrapper>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionPartnerApiWrapper, VisionPartnerApiWrapper>(new ContainerControlledLifetimeManager())
            .RegisterType<VisionPartnerApiSessionState>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionPartnerApiProxyClient, VisionPartnerApiProxyClient>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionApiPrincipalSystem, VisionComApiPrincipalSystem>(new ContainerControlledLifetimeManager())
            .RegisterType<IVisionPartnerApiPrincipalSystem, VisionPartnerApiPrincipalSystem>(new ContainerControlledLifetimeManager())

            // SystmOne
            .RegisterType<ISystmOneLogger, SystmOneLogger>(new ContainerControlledLifetimeManager())
            .RegisterType<ISystmOneStableUserIdProvider, UserIdProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<ISystmOneApiKeyProvider, SystmOneCredentialsProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<ISystmOneStreamFactory, SystmOneStreamFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<ISystmOneApiPrincipalSystem, SystmOneApiPrincipalSystem>(new ContainerControlledLifetimeManager())


            // PrincipalSystem
            .RegisterType<IPartnerApiPrincipleSystem, PartnerApiPrincipleSystem>(new ContainerControlledLifetimeManager())
            .RegisterType<IAltatecGPSoCPrincipleSystem, AltatecGPSoCPrincipleSystem>(new ContainerControlledLifetimeManager())
            .RegisterType<IAltatecGPSoCPrincipleSystemFixedServerOnlyFactory, AltatecGPSoCPrincipleSystemFixedServerOnlyFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IPrincipalSystemApiProvider, PrincipalSystemApiProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IPdsDemographicsClient, PdsDemographicsClient>(new ContainerControlledLifetimeManager())
            .RegisterType<ISystemProviderRegisterSuccessPersistence, SystemProviderRegisterSuccessPersistence>(new ContainerControlledLifetimeManager())

            // Patient Access
            .RegisterType<IPatientAccessCOMFactory, PatientAccessCOMFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientAccessDecompileFactory, PatientAccessDecompileFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientAccessMockFactory, MockPatientAccessFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientAccessSet, PatientAccessSet>(new ContainerControlledLifetimeManager())
            // Factories
            .RegisterType<IClinicalSystemProvider, ClinicalSystemProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientProvider, PatientProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientDemographicsCache, PatientDemographicsCache>(new ContainerControlledLifetimeManager())
            // Message switch
            .RegisterType<IDrugProvider, EmptyDrugProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IMedicalCodeProvider, MedicalCodeProvider>(new ContainerControlledLifetimeManager())

            .RegisterType<IWebSnomedCodeLoader, CachedWebSnomedCodeLoader>(new ContainerControlledLifetimeManager())
            // WorkflowModel
            .RegisterType<IWorkflowModelFactory, WorkflowModelFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IConsultationStateFactory, ConsultationStateFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IWorkflowModelRepository, WorkflowModelRepository>(new ContainerControlledLifetimeManager());
        // Hubs
        if (mutableAppSettings.UseRealChainServer) // Switching between Impl and Stub.
        {
            // Taken only when UseRealChainServer is true. The flag is read once while building, so
            // changing the setting afterwards does not swap the hub connection factory held by
            // this container.
            _container.RegisterType<IHubConnectionFactory, HubConnectionFactory>(new ContainerControlledLifetimeManager());
        }
        else
        {
            // With UseRealChainServer false, every service that depends on IHubConnectionFactory
            // receives StubHubConnectionFactory instead of HubConnectionFactory, as one shared
            // instance like the real one.
            _container.RegisterType<IHubConnectionFactory, StubHubConnectionFactory>(new ContainerControlledLifetimeManager());
        }
        // applicationInfo is registered as an instance of its own concrete type, so consumers take
        // ApplicationInfo itself rather than an interface. RegistryPersistence is registered under
        // ILocalPersistenceShared and ILocalPersistence with one lifetime manager.
        // ILocalPersistence is what the GlobalHotkeyService factory in the next chain resolves, so
        // that mapping must remain in place for the hotkey service to be built. The two downloader
        // types are named with their ServiceLayer.FileDownloader namespace prefix, while their
        // interface is used unqualified.
        _container
            .RegisterType<IOrganisationClient, OrganisationClient>(new ContainerControlledLifetimeManager())
            // Web app services
            .RegisterType<IOrganisationWebChangeService, OrganisationWebChangeService>(new ContainerControlledLifetimeManager())
            // Application context
            .RegisterInstance(applicationInfo)
            .RegisterType<IApplicationContextProvider, ChainApplicationContextProvider>(new ContainerControlledLifetimeManager())
            // Coordinator
            .RegisterType<IInterChainProcessService, InterChainProcessService>(new ContainerControlledLifetimeManager())
            .RegisterType<ICloseProcessService, CloseProcessService>(new ContainerControlledLifetimeManager())
            // Persistence
            .RegisterTypeWithMany<ILocalPersistenceShared, ILocalPersistence, RegistryPersistence>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterType<ISystemCalls, SystemCalls>(new ContainerControlledLifetimeManager())
            .RegisterType<IDefaultBrowserHelper, DefaultBrowserHelper>(new ContainerControlledLifetimeManager())
            .RegisterType<IRegistryHelper, RegistryHelper>(new ContainerControlledLifetimeManager())
            // File downloader
            .RegisterType<IFileDownloader, ServiceLayer.FileDownloader.FileDownloader>(new ContainerControlledLifetimeManager())
            .RegisterType<ServiceLayer.FileDownloader.IChunkedDownloader, ServiceLayer.FileDownloader.ChunkedDownloader>(new ContainerControlledLifetimeManager())
            // TemplateServices
            .RegisterType<IMessageTemplateService, MessageTemplateService>(new ContainerControlledLifetimeManager())
            // Machine reporting
            .RegisterType<IMachineReportingService, MachineReportingService>(new ContainerControlledLifetimeManager());
        // Web system calls
        if (mutableAppSettings.UseRealChainServer)
        {
            _container.RegisterType<IWebSystemCalls, WebSystemCalls>(new ContainerControlledLifetimeManager());
        }
        else
        {
            // With the flag false, IWebSystemCalls resolves to MockWebSystemCalls, and all
            // consumers share that one instance for the container's life.
            _container.RegisterType<IWebSystemCalls, MockWebSystemCalls>(new ContainerControlledLifetimeManager());
        }
        // Lifetimes differ in this chain. WrappedSystemAudioRecorder uses
        // TransientLifetimeManager, so each resolve builds a new recorder and two consumers never
        // share one. The SystemHotkeyManager factory returns the existing static Instance, and
        // SingletonLifetimeManager caches that first result, so the delegate runs at most once.
        // The GlobalHotkeyService factory resolves ILocalPersistence and ISystemHotkeyManager from
        // the container at its first resolve and passes both to GetInstance. IdentityService is
        // registered under three interfaces and ApiClient under two. ContactSearchService is
        // mapped to itself. WebViewPlaywrightSettings uses SingletonLifetimeManager rather than
        // the per-container manager used elsewhere.
        _container
            .RegisterType<IAuthHelper, AuthHelper>(new ContainerControlledLifetimeManager())
            .RegisterType<IWorkflowStateHelper, WorkflowStateHelper>(new ContainerControlledLifetimeManager())

            .RegisterType<IApiConstants, ApiConstants>(new ContainerControlledLifetimeManager())
            //API
            .RegisterType<IHeaderMutator, ValvirelPrNumberHeaderMutator>(new ContainerControlledLifetimeManager())
            .RegisterTypeWithMany<IApiClient, IApiClientShared, ApiClient>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterType<ICookieStore, RegistryCookieStore>(new ContainerControlledLifetimeManager())
            // Image resizer
            .RegisterType<IImageResizerService, ImageResizerService>(new ContainerControlledLifetimeManager())
            // Login/Identity
            .RegisterTypeWithMany<IIdentityProvider, ILoginService, IMutableIdentityProvider, IdentityService>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            // ClinicalSystem
            .RegisterType<IClinicalSystemService, ClinicalSystemService>(new ContainerControlledLifetimeManager())
            // AmbientScribe
            .RegisterType<IAmbientScribeService, AmbientScribeService>(new ContainerControlledLifetimeManager())
            .RegisterType<IWrappedSystemAudioRecorder, WrappedSystemAudioRecorder>(new TransientLifetimeManager())
            .RegisterFactory<ISystemHotkeyManager>(_ => SystemHotkeyManager.Instance, new SingletonLifetimeManager()) // Use a factory class to register the Singleton SystemHotkeyManager so that it is possible to Dispose of it later. (Doing this because it is an external library)
            .RegisterFactory<IGlobalHotkeyService>(c => GlobalHotkeyService.GetInstance(c.Resolve<ILocalPersistence>(), c.Resolve<ISystemHotkeyManager>()), new SingletonLifetimeManager())
            .RegisterType<IDictationService, DictationService>(new ContainerControlledLifetimeManager())
            .RegisterType<IDpaService, DpaService>(new ContainerControlledLifetimeManager())
            .RegisterType<IComposePatientMessageHandler, ComposePatientMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IComposePatientNoteMessageHandler, ComposePatientNoteMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<ITranscriptMessageHandler, TranscriptMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IGoToSettingsMessageHandler, GoToSettingsMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<ICollapseWindowMessageHandler, CollapseWindowMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IExpandWindowMessageHandler, ExpandWindowMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IGetPatientContextHandler, GetPatientContextHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<ISaveToRecordHandler, SaveToRecordHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IUpdateHotkeyMessageHandler, UpdateHotkeyMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<ISendTestModeEmailToAdminMessageHandler, SendTestModeEmailToAdminMessageHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IConsultationItemValidator, ConsultationItemsValidator>(new ContainerControlledLifetimeManager())
            .RegisterType<IFloreyEnrolmentService, FloreyEnrolmentService>(new ContainerControlledLifetimeManager())
            .RegisterType<IConfigurationManagerHelper, ConfigurationManagerHelper>(new ContainerControlledLifetimeManager())
            .RegisterType<ISettingsService, SettingsService>(new ContainerControlledLifetimeManager())
            .RegisterType<IStartupUpdater, StartupUpdater>(new ContainerControlledLifetimeManager())
            .RegisterType<IUserActivityService, UserActivityService>(new ContainerControlledLifetimeManager())
            .RegisterType<IToolTipsService, ToolTipsService>(new ContainerControlledLifetimeManager())
            .RegisterType<IMessagePatientService, MessagePatientService>(new ContainerControlledLifetimeManager())
            // PrincipalSystemSync
            .RegisterType<IPrincipalSystemSyncService, PrincipalSystemSyncService>(new ContainerControlledLifetimeManager())
            .RegisterType<IOrganisationMembershipProvider, OrganisationMembershipProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientDemographicSyncService, PatientDemographicSyncService>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientRecordViewService, PatientRecordViewService>(new ContainerControlledLifetimeManager())
            .RegisterType<IWriteToRecordService, WriteToRecordService>(new ContainerControlledLifetimeManager())
            .RegisterType<IFetchDemographicsService, FetchDemographicsService>(new ContainerControlledLifetimeManager())
            // AppointmentBookSync
            .RegisterType<IAppointmentBookSyncService, AppointmentBookSyncService>(new ContainerControlledLifetimeManager())
            .RegisterType<IAppointmentCancelService, AppointmentCancelService>(new ContainerControlledLifetimeManager())
            .RegisterType<IBookableAppointmentBookSyncService, BookableAppointmentBookSyncService>(new ContainerControlledLifetimeManager())
            .RegisterType<ISelfBookConfigurationService, SelfBookConfigurationService>(new ContainerControlledLifetimeManager())
            // AppointmentBook - Self book, VideoCalls
            .RegisterType<IAppointmentBookService, AppointmentBookService>(new ContainerControlledLifetimeManager())
            // Smartcard Service
            .RegisterType<ISmartcardService, SmartcardService>(new ContainerControlledLifetimeManager())
            // Sync delay
            .RegisterType<ISmartDelayService, SmartDelayService>(new ContainerControlledLifetimeManager())
            // Feedback
            .RegisterType<IFeedbackService, FeedbackService>(new ContainerControlledLifetimeManager())
            // Diagnostics service to assist users getting support
            .RegisterType<IDiagnosticService, DiagnosticService>(new ContainerControlledLifetimeManager())
            // Uri Opener service
            .RegisterType<IUriOpenerService, UriOpenerService>(new ContainerControlledLifetimeManager())
            // Web app services
            .RegisterType<IChainWebAppService, ChainWebAppService>(new ContainerControlledLifetimeManager())
            // Attachments
            .RegisterType<IAttachmentService, AttachmentService>(new ContainerControlledLifetimeManager())
            // Records
            .RegisterType<IRecordViewService, RecordViewService>(new ContainerControlledLifetimeManager())
            // Triage
            .RegisterType<IPatientTriageService, PatientTriageService>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientTriageLauncherService, PatientTriageLauncherService>(new ContainerControlledLifetimeManager())
            //Chat hotkeys
            .RegisterType<IShortcutService, ShortcutService>(new ContainerControlledLifetimeManager())

            //Clinician messaging
            // Secure email address validator
            .RegisterType<ISecureEmailAddressValidator, SecureEmailAddressValidator>(new ContainerControlledLifetimeManager())
            .RegisterType<ISecureDomainValidatorShared, SecureDomainValidatorShared>(new ContainerControlledLifetimeManager())
            .RegisterType<IClinicianMessagingDomainValidator, ClinicianMessagingDomainValidator>(new ContainerControlledLifetimeManager())
            .RegisterType<IWriteToRecordTracker, WriteToRecordTracker>(new ContainerControlledLifetimeManager())
            .RegisterType<ISubjectParser, SubjectParser>(new ContainerControlledLifetimeManager())
            //Clinician messaging
            // contacts and fuzzy search
            .RegisterType<IFuzzySearchService, FuzzySearchService>(new ContainerControlledLifetimeManager())
            .RegisterType<ContactSearchService, ContactSearchService>(new ContainerControlledLifetimeManager())

            //LinkedBrowserSession
            // cmd receiver
            .RegisterType<IOpenSolvelinWindowProvider, OpenSolvelinWindowProvider>(new ContainerControlledLifetimeManager())
            // cmd receiver
            .RegisterType<IPatientDemographicsSyncService, PatientDemographicsSyncService>(new ContainerControlledLifetimeManager())
            // query provider service
            .RegisterType<IPatientDemographicsService, PatientDemographicsService>(new ContainerControlledLifetimeManager())
            // cmd receiver
            .RegisterType<ILogoutAndRestartProvider, LogoutAndRestartProvider>(new ContainerControlledLifetimeManager())
            //Send attachments to mount point
            .RegisterType<IAttachmentUploadService, AttachmentUploadService>(new ContainerControlledLifetimeManager())
            //Ticket validator
            .RegisterType<ITicketValidator, TicketValidator>(new ContainerControlledLifetimeManager())
            // Write to record
            .RegisterType<ISaveConversationItemsToRecordService, SaveConversationItemsToRecordService>(new ContainerControlledLifetimeManager())

            //Write to record threads GPSoC
            .RegisterType<IWriteToRecordOrchestrator, WriteToRecordOrchestrator>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientThreadWriteToRecordOrchestrator, PatientThreadWriteToRecordOrchestrator>(new ContainerControlledLifetimeManager())
            .RegisterType<IConversationItemWriteToRecordOrchestrator, ConversationItemWriteToRecordOrchestrator>(new ContainerControlledLifetimeManager())
            .RegisterType<IPatientThreadConsultationItemMapper, PatientThreadConsultationItemMapper>(new ContainerControlledLifetimeManager())
            .RegisterType<IAttachmentConsultationItemFactory, AttachmentConsultationItemFactory>(new ContainerControlledLifetimeManager())
            //ContentManager for PatientThreadWebApi
            .RegisterType<IContentModelConverter, ContentModelConverter>(new ContainerControlledLifetimeManager())
            // CSV filestate manager
            .RegisterType<IContentStateManager, ContentStateManager>(new ContainerControlledLifetimeManager())
            .RegisterType<IReceptionStreamService, ReceptionStreamService>(new ContainerControlledLifetimeManager())
            // Reception content manager
            .RegisterType<IReceptionContentManager, ReceptionContentManager>(new ContainerControlledLifetimeManager())
            .RegisterType<IReceptionContentDefintion, ReceptionContentDefintion>(new ContainerControlledLifetimeManager())
            // Excel file parser
            .RegisterType<IContentFileParser, ContentExcelFileParser>(new ContainerControlledLifetimeManager())
            //Playwright Browser settings
            .RegisterType<IWebViewPlaywrightEnvSettings, WebViewPlaywrightSettings>(new SingletonLifetimeManager())
            //Webview detector
            .RegisterType<IWebView2InstallationVersion, WebView2InstallationVersion>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebview2Calls, Webview2Calls>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebview2EnvironmentHandler, Webview2EnvironmentHandler>(new ContainerControlledLifetimeManager())
            .RegisterType<IMessageDeserialiser, MessageDeserialiser>(new ContainerControlledLifetimeManager())
            .RegisterType<IMessageHandlerFactory, MessageHandlerFactory>(new ContainerControlledLifetimeManager());
        // InboxWebviewTestsConfiguration.Enabled is a static switch read once at this point. It
        // changes only the message processor factory, while the message deserialiser and message
        // handler factory registered just above stay the same in both cases.
        if (InboxWebviewTestsConfiguration.Enabled)
        {
            // When the inbox webview test switch is on, StubMessageProcessorFactory is the shared
            // processor factory for the container's whole life.
            _container.RegisterType<IMessageProcessorFactory, StubMessageProcessorFactory>(new ContainerControlledLifetimeManager());
        }
        else
        {
            // When the test switch is off, MessageProcessorFactory is used, and it is the only
            // processor factory mapping in a normal run.
            _container.RegisterType<IMessageProcessorFactory, MessageProcessorFactory>(new ContainerControlledLifetimeManager());
        }
        // The last chain registers webview, compose window, inbox, memory monitoring, UI and
        // process detector services, all with one instance per container.
        // PatientWorkflowWindowTracker is registered under IPatientWorkflowWindowTracker and
        // IPatientWorkflowActiveService, and PatientThreadService under IPatientThreadService and
        // IExternalEmailService, both through the shared mapper. IOrderlyShutDownService,
        // registered at the end, is the service Dispose resolves, so removing this mapping would
        // make Dispose fail at its first step.
        _container
            .RegisterType<ISubscriptionCacheFactory, SubscriptionCacheFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebViewUrlProviderFactory, WebViewUrlProviderFactory>(new ContainerControlledLifetimeManager())

            // Conversation ID provider
            .RegisterType<IConversationIdProvider, ConversationIdProvider>(new ContainerControlledLifetimeManager())
            // Page navigation
            .RegisterType<IPageNavigationProvider, PageNavigationProvider>(new ContainerControlledLifetimeManager())
            // Window visibility service
            .RegisterType<IComposeWindowVisibilityService, ComposeWindowVisibilityService>(new ContainerControlledLifetimeManager())
            // Window close attempt service
            .RegisterType<IComposeWindowCloseAttemptService, ComposeWindowCloseAttemptService>(new ContainerControlledLifetimeManager())
            // Compose content service
            .RegisterType<IComposeContentService, ComposeContentService>(new ContainerControlledLifetimeManager())
            // Window close command service
            .RegisterType<IComposeWindowCloseCommandService, ComposeWindowCloseCommandService>(new ContainerControlledLifetimeManager())
            // Window close attempt service
            .RegisterType<IHcpComposeWindowCloseAttemptService, HcpComposeWindowCloseAttemptService>(new ContainerControlledLifetimeManager())
            // Window close command service
            .RegisterType<IHcpComposeWindowCloseCommandService, HcpComposeWindowCloseCommandService>(new ContainerControlledLifetimeManager())
            //Webview Specific Services
            .RegisterType<IWebView2StartupArgsProvider, WebView2StartupArgsProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebviewClearCachedDataProvider, WebviewClearCachedDataProvider>(new ContainerControlledLifetimeManager())
            //Signal RProvider
            .RegisterType<IWebViewSignalRProxyMessageProvider, WebViewSignalRProxyMessageProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebViewSignalRProxyConnectionLifecycleEventProvider, WebViewSignalRProxyConnectionLifecycleEventProvider>(new ContainerControlledLifetimeManager())
            //Unread count
            .RegisterType<IWorkspaceUnreadCountProvider, WorkspaceUnreadCountProvider>(new ContainerControlledLifetimeManager())
            .RegisterType<IWorkspaceUnreadCountService, WorkspaceUnreadCountService>(new ContainerControlledLifetimeManager())
            // Window visibility service
            .RegisterType<IInboxWindowVisibilityService, InboxWindowVisibilityService>(new ContainerControlledLifetimeManager())
            // Inbox button status service
            .RegisterType<IInboxOpenProvider, InboxOpenProvider>(new ContainerControlledLifetimeManager())
            //Inbox Button Display Updater
            .RegisterType<IInboxButtonDisplayUpdater, InboxButtonDisplayUpdater>(new ContainerControlledLifetimeManager())
            .RegisterType<IInboxOpenProvider, InboxOpenProvider>(new ContainerControlledLifetimeManager())
            //Memory Usage Monitoring
            .RegisterType<IMemoryUsageLogger, MemoryUsageLogger>(new ContainerControlledLifetimeManager())
            .RegisterType<IWebviewMemoryCalculator, WebviewMemoryCalculator>(new ContainerControlledLifetimeManager())
            //Popout window manager
            .RegisterType<IWindowManager, WindowManager>(new ContainerControlledLifetimeManager())
            // for UI
            .RegisterType<ISystemParameters, SystemParametersWrapper>(new ContainerControlledLifetimeManager())
            .RegisterType<IScreenSearchService, ScreenSearchService>(new ContainerControlledLifetimeManager())
            .RegisterType<IScreenGrabServiceFactory, ScreenGrabServiceFactory>(new ContainerControlledLifetimeManager())
            .RegisterType<ILoggingProvider, LoggingProvider>(new ContainerControlledLifetimeManager()) // Singleton so the same file is always opened.
            .RegisterType<IPushUpdatesLogger, PushUpdatesLogger>(new ContainerControlledLifetimeManager()) // Singleton so the same file is always opened.
            .RegisterType<IUserActivityDectector, UserActivityDectector>(new ContainerControlledLifetimeManager())
            // altatec workflow process detector
            .RegisterType<IAltatecCdbDetector, AltatecCdbDetector>(new ContainerControlledLifetimeManager())
            // principal system specific process detector
            .RegisterType<IPrincipalSystemProcessDetector, PrincipalSystemProcessDetector>(new ContainerControlledLifetimeManager())

            // patient workflow state
            .RegisterTypeWithMany<IPatientWorkflowWindowTracker, IPatientWorkflowActiveService, PatientWorkflowWindowTracker>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterTypeWithMany<IPatientThreadService, IExternalEmailService, PatientThreadService>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: unityContainerInterfaceMapper)
            .RegisterType<IOrderlyShutDownService, OrderlyShutDownService>(new ContainerControlledLifetimeManager());
    }

    /// <summary>
    /// This is the only way to create a CompositionRoot. Each call builds a new, separate container
    /// with its own per-container instances, so building twice produces two independent object
    /// graphs that share nothing except the settings and application info passed in.
    /// </summary>
    public static CompositionRoot Buildup(IMutableAppSettings mutableAppSettings, ApplicationInfo applicationInfo)
    {
        // Target-typed new calls the private constructor, so every registration is complete before
        // the instance reaches the caller.
        return new(mutableAppSettings, applicationInfo);
    }

    /// <summary>
    /// Returns the application's IServiceProvider, which is the UI-layer interface aliased at the
    /// top of the file, not the System one.
    /// </summary>
    public IServiceProvider GetServiceProvider()
    {
        // ServiceProvider is not registered above. Unity builds this concrete class through its
        // constructor and fills each parameter from the registrations. It applies no lifetime, so
        // each call builds a new ServiceProvider, although the per-container services handed to it
        // are the shared instances.
        return _container.Resolve<ServiceProvider>();
    }

    /// <summary>
    /// Shutdown takes two steps, and their order matters: services are stopped first, and the
    /// container is released second.
    /// </summary>
    public void Dispose()
    {
        // The orderly shutdown runs while the container is still alive, so the shutdown service
        // and the services it depends on can still be resolved. If nothing resolved the shutdown
        // service earlier, this call constructs it, together with its dependencies, just to run
        // Shutdown.
        _container.Resolve<IOrderlyShutDownService>().Shutdown();
        // Disposing the container ends its lifetime managers, so container-held instances are
        // released. It runs after Shutdown so that services are not torn down while the orderly
        // shutdown still uses them.
        _container.Dispose();
    }
}
