/*
 * Starts up the desktop application and keeps the long-lived background subscriptions it needs. It
 * registers analytics, schedules machine-state reports and builds the toolbar main window with its
 * window factory and view model. Once the window has first rendered, it wires up the updater,
 * version checks, test-login handling, login state and forced logout. The first authorised
 * identity then starts organisation sync and the related windows, and a confirmed valid version
 * starts the data sync services. Every subscription goes into one shared bag that Dispose
 * releases. The restart mode chosen through the toolbar is stored for the caller to read after the
 * main window closes.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.DTO.Analytics.AppInsights;
using Valvirel.Library.Extensions.EnvironmentConfig;
using Valvirel.Library.Extensions.Observables;
using Valvirel.Library.Extensions.System;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.Logging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.JavaScriptState;
using valviRel.ServiceLayer.Services;
using valviRel.UI.PopoutWindow;
using valviRel.UI.Toolbar;
using Serilog;
using VersionPath = valviRel.ServiceLayer.Services.VersionPath;

namespace valviRel.UI
{
    /// <summary>
    /// Only StartUp and Dispose are called from outside. StartUp must run first, because every
    /// pipeline it creates, including those it creates later from callbacks, is added to the
    /// disposable bag.
    /// </summary>
    public class AppStartHelper : IAppStartHelper
    {
        private readonly ApplicationInfo _appInfo;
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// A concurrent bag is used because disposables are added from callbacks on the dispatcher
        /// and on thread pool threads, not only during StartUp. A bag gives no ordering, so Dispose
        /// releases them in an unspecified order.
        /// </summary>
        private readonly ConcurrentBag<IDisposable> _disposables = new ConcurrentBag<IDisposable>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AppStartHelper"/> class.
        /// </summary>
        /// <param name="appInfo">The application information.</param>
        /// <param name="serviceProvider">The service provider.</param>
        public AppStartHelper(ApplicationInfo appInfo, IServiceProvider serviceProvider)
        {
            _appInfo = appInfo;
            _serviceProvider = serviceProvider;
            // A plain shutdown leaves NoAction. Only RestartAppWithMode, through _MarkRestartMode,
            // replaces it.
            this.RestartMode = RestartMode.NoAction;
        }

        /// <summary>
        /// Read from the service provider on each access rather than cached, so every pipeline gets
        /// whatever provider the service provider returns at that moment.
        /// </summary>
        private IDesktopSchedulerProvider _schedulerProvider => _serviceProvider.DesktopSchedulerProvider;

        /// <inheritdoc />
        public RestartMode RestartMode { get; private set; }

        /// <inheritdoc />
        public void StartUp(IAppStart appStart)
        {
            // RudderStack registration depends on a feature flag and is driven by settings
            // changes, while App Insights below is initialised and registered on every start.
            _RegisterRudderStack();

            _serviceProvider.AppInsightsAnalyticsService.Initialise();
            DesktopAnalytics.Register(_serviceProvider.AppInsightsAnalyticsService);

            // Runs before the main window is built, so the reporting timers start regardless of
            // what happens in the UI.
            _RunMachineReportingObservable();
            // _MarkRestartMode is passed as a callback so the toolbar can set RestartMode without
            // access to this class.
            _RunMainTool(appStart, _MarkRestartMode);
        }

        /// <summary>
        /// Registers the RudderStack Analytics service based on the setting.
        /// </summary>
        private void _RegisterRudderStack()
        {
            // SkipWhile drops the leading false values, so Deregister and Reset never run before
            // the service was first enabled. DistinctUntilChanged then passes only real toggles.
            // For example, flags false, false, true, true, false lead to one Initialise and
            // Register at the first true, then one Deregister and Reset at the final false.
            _disposables.Add(_serviceProvider.SettingsService.GetObservableAppSettings()
                                 .ObserveOn(_schedulerProvider.ThreadPool)
                                 .Select(settings => settings.IsFeatureEnabled(FeatureName.DesktopRudderStackAnalytics))
                                 .SkipWhile(isEnabled => !isEnabled)
                                 .DistinctUntilChanged()
                                 .Subscribe(isEnabled =>
                                            {
                                                var service = _serviceProvider.RudderStackAnalyticsService;

                                                if (isEnabled)
                                                {
                                                    service.Initialise();
                                                    DesktopAnalytics.Register(service);
                                                }
                                                else
                                                {
                                                    DesktopAnalytics.Deregister(service);
                                                    service.Reset();
                                                }
                                            }));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposes every collected subscription, including the one that clears attachment temp
            // files again.
            _disposables.ForEach(x => x.Dispose());
        }

        /// <summary>
        /// Reports machine state with the current process's version path in two ways. The first is
        /// a fallback initial report through a lazy value, fired by a 15 minute timer or on
        /// disposal. The second is a report for each new user and organisation combination once the
        /// user is authorised.
        /// </summary>
        private void _RunMachineReportingObservable()
        {
            void ReportMachineState()
            {
                var processPath = _serviceProvider.SystemCalls.GetCurrentProcessFilePath();
                var path = VersionPath.FromFilePath(_serviceProvider.SystemCalls, processPath,
                                                    "Reporting Machine State");
                _serviceProvider.MachineReportingService.ReportMachineState(path);
            }

            // This local is captured by the three lambdas below. Setting it to null in the
            // user-state subscription switches off the fallback report in the timer and in the
            // dispose callback.
            var lazyInitialReport = LazyHelper.CreateUnit(ReportMachineState);

            var threadPool = _schedulerProvider.ThreadPool;

            // reports once after 15 minutes if no report has been made yet
            var disposable = Observable.Interval(TimeSpan.FromMinutes(15), threadPool)
                                       .Subscribe(_ =>
                                                  {
                                                      if (lazyInitialReport != null)
                                                      {
                                                          LazyHelper.Evaluate(lazyInitialReport);
                                                      }
                                                  });

            _disposables.Add(disposable);

            var idService = _serviceProvider.IdentityService;

            // SkipWhile ignores states until the first authorised identity. Later states, even
            // unauthorised ones, all pass through. A state that already carries an organisation
            // identity is handled at once, and otherwise a one minute timer delays it. SelectMany
            // lets several such timers run side by side.
            var cleanUpDisposable = idService.GetObservableUserState()
                                             .ObserveOn(threadPool)
                                             .SkipWhile(x => x.AuthorisedStatus != AuthorisedStatus.AuthorisedIdentity)
                                             .SelectMany(x => x.OrganisationIdentity != null ? Observable.Return(0L) : Observable.Timer(TimeSpan.FromMinutes(1), threadPool))
                                             .Select(_ =>
                                                     {
                                                         var status = idService.GetOrganisationStatus();
                                                         // The tuple of user id, organisation id and approval
                                                         // status is what decides whether a fresh report is
                                                         // needed. DistinctUntilChangedSafe drops a tuple
                                                         // equal to the one before it.
                                                         return (idService.GetUser().Id, status.OrgId, status.Status);
                                                     })
                                             .DistinctUntilChangedSafe()
                                             .BindOnDispose(() =>
                                                            {
                                                                // When the pipeline is disposed, the initial report
                                                                // still runs if no user-state report has cleared the
                                                                // lazy value.
                                                                if (lazyInitialReport != null)
                                                                {
                                                                    LazyHelper.Evaluate(lazyInitialReport);
                                                                }
                                                            })
                                             .Subscribe(_ =>
                                                        {
                                                            // Cleared before reporting, so the timer and the
                                                            // dispose callback no longer fall back to the
                                                            // initial report once a user-specific report has
                                                            // been made.
                                                            lazyInitialReport = null;

                                                            // run with distinct user ID and Org ID
                                                            ReportMachineState();
                                                        });

            _disposables.Add(cleanUpDisposable);
        }

        private void _MarkRestartMode(RestartMode mode)
        {
            this.RestartMode = mode;
        }

        /// <summary>
        /// Builds the main toolbar window and the factory that creates all the other windows. It
        /// gives the toolbar view model callbacks to shut down or restart, and defers the rest of
        /// the setup until the window's content has rendered.
        /// </summary>
        private void _RunMainTool(IAppStart appStart, Action<RestartMode> fnMarkRestartMode)
        {
            var mainWindow = new ToolbarView();
            var dialogServiceFactory = new DialogServiceFactory();
            var windowFactory = new WindowFactory(_appInfo, mainWindow, appStart.WorkflowPreferences, _serviceProvider, dialogServiceFactory);

            // The window is hidden first and the mode is recorded before Close. The restart reason
            // is therefore already stored in RestartMode by the time closing the main window
            // proceeds.
            void RestartAppWithMode(RestartMode mode)
            {
                mainWindow.Hide();
                fnMarkRestartMode(mode);
                mainWindow.Close();
            }

            // Closes without touching RestartMode, so a normal shutdown keeps whatever mode was
            // last set, which starts as NoAction.
            void ShutdownCurrentApp() => mainWindow.Close();

            var toolbarViewModel = new ToolbarViewModel(_serviceProvider, windowFactory, ShutdownCurrentApp, RestartAppWithMode);
            mainWindow.DataContext = toolbarViewModel;

            // Take(1) means the post-creation subscriptions run only for the first
            // content-rendered notification, even if the window renders again later.
            var reuseAppOnFinishedWorkflow = appStart.GetObservableContentRendered(mainWindow)
                                                     .Take(1)
                                                     .Subscribe(_ => _PostMainWindowCreateSubscriptions(windowFactory, mainWindow, RestartAppWithMode,
                                                                                                        toolbarViewModel.MarkVersionInvalid, appStart));

            _disposables.Add(reuseAppOnFinishedWorkflow);
            // The content-rendered subscription is already in place when the window is passed to
            // appStart.
            appStart.OnMainWindowCreate(mainWindow);

            // The persisted value is nullable, and comparing with true treats null as not
            // requested.
            if (_serviceProvider.LocalPersistence.GetOpenEventsBrowserWindowOnToolOpen() == true)
            {
                windowFactory.CreateLogsAndAnalyticsEventsBrowserWindow();
            }

            // Temp files are cleared at startup, and the disposable added next clears them again
            // when this helper is disposed.
            _ClearAttachmentTemporaryFiles();
            _disposables.Add(System.Reactive.Disposables.Disposable.Create(_ClearAttachmentTemporaryFiles));
        }

        private void _ClearAttachmentTemporaryFiles()
        {
            _serviceProvider.AttachmentService.ClearPatientRecordSummaryTempFiles();
            _serviceProvider.AttachmentService.ClearDocumentPreviewTempFiles();
        }

        /// <summary>
        /// Runs once after the main window first renders. It starts the updater install and the
        /// version, test-login and authentication pipelines, plus chain-update and forced-logout
        /// handling, and stores each disposable.
        /// </summary>
        private void _PostMainWindowCreateSubscriptions(IWindowFactory windowFactory, ToolbarView mainWindow,
                                                        Action<RestartMode> fnRestartAppWithMode, Action<UnsuportedVersionType> fnMarkToolbarInvalid,
                                                        IAppStart appStart)
        {
            var startupUpdater = _serviceProvider.StartupUpdater;

            // The updater install runs on a thread pool task so the dispatcher is not blocked.
            // Disposing the returned handle ends the observation.
            var startUpdaterInstaller = ObservableHelpers.RunAsync(() => Task.Run(startupUpdater.PerformUpdaterInstall));

            _disposables.Add(startUpdaterInstaller);

            var versionValidDisposable = _CreateAppVersionValidSubscription(fnMarkToolbarInvalid, _serviceProvider.IdentityService);

            _disposables.Add(versionValidDisposable);

            var unifiedInboxPlaywrightDisposable = _HandleUnifiedInboxPlaywrightInitialisation(windowFactory);

            _disposables.Add(unifiedInboxPlaywrightDisposable);

            var authDisposable = _HandleAuthSubscriptions(windowFactory, appStart);

            _disposables.Add(authDisposable);

            if (startupUpdater.UpdaterCanHandleChainUpgradeItself())
            {
                // Waits on the dispatcher for an update-ready signal that arrives while no windows
                // from the factory are open. Take(1) allows a single attempt, so a failed restart
                // leaves the main window open and is not retried by this pipeline.
                var updateDisposable = startupUpdater.GetObservableChainUpdateReady()
                                                     .ObserveOn(_schedulerProvider.Dispatcher)
                                                     .Where(_ => !windowFactory.AnyOpenWindows())
                                                     .Take(1)
                                                     .Subscribe(_ =>
                                                                {
                                                                    var restartSuccess = startupUpdater.RestartUpdaterAndForceRunChain();

                                                                    if (restartSuccess)
                                                                    {
                                                                        mainWindow.Close();
                                                                    }
                                                                });

                _disposables.Add(updateDisposable);
            }

            // Each force-logout signal restarts the app with ForceLogoutThenRestart, which hides
            // the window, records the mode and closes the window.
            var forceLogoutDisposable = _serviceProvider.SettingsService.GetObservableForceLogout()
                                                        .ObserveOn(_schedulerProvider.Dispatcher)
                                                        .Subscribe(_ => { fnRestartAppWithMode(RestartMode.ForceLogoutThenRestart); });
            _disposables.Add(forceLogoutDisposable);
        }

        /// <summary>
        /// Called once, on the first authorised identity. It starts organisation connection
        /// tracking and sync, shows the welcome, organisation status, workspace prompt and machine
        /// details windows when needed, and checks the version. If the version is valid, it starts
        /// the data services. It also starts LOH compaction and the automatic unified inbox.
        /// </summary>
        private void _OnFirstAuthorized(IWindowFactory windowFactory, IAppStart appStart)
        {
            var settings = _serviceProvider.SettingsService;
            var identityService = _serviceProvider.IdentityService;
            var sysSyncService = _serviceProvider.PrincipalSystemSyncService;
            var orgMembershipProvider = _serviceProvider.OrganisationMembershipProvider;
            var ui = _schedulerProvider.Dispatcher;

            // Scan turns the connection stream into (previous, current) pairs, starting from
            // (null, null). For example, emissions A then B produce (null, A) and then (A, B), so
            // the handler can tell the first connection from a change.
            var connectionDisposable = sysSyncService.GetObservableOrganisationConnection()
                                                     .Scan((agg: (ConnectedOrganisation)null, current: (ConnectedOrganisation)null), (agg, current) => (agg.Item2, current))
                                                     .ObserveOn(ui)
                                                     .Subscribe(data =>
                                                                {
                                                                    _HandlePrincipalSystemConnectionChange(windowFactory, data.Item1, data.Item2);
                                                                });

            _disposables.Add(connectionDisposable);

            // Both syncs are started only after the connection subscription above is attached.
            sysSyncService.BeginSync();
            orgMembershipProvider.BeginSync();

            // Ensure we show welcome window if disclaimer tick is false
            var isDisclaimerTickFalse = settings.GetIsDisclaimerTicked() != true;

            if (appStart.ShowRegistrationWindow || isDisclaimerTickFalse)
            {
                windowFactory.CreateWelcomeWindow(appStart.ShowRegistrationWindow, isDisclaimerTickFalse);
            }

            // Run subscribes to the initialisation sequence. Its disposable is kept so disposing
            // the helper stops any work still in progress.
            var initialiseSystemDisposable = _serviceProvider.ClinicalSystemService.InitialiseSystem()
                                                             .ObserveOn(_schedulerProvider.ThreadPool)
                                                             .Run();

            _disposables.Add(initialiseSystemDisposable);

            // Ignores statuses that lack either an organisation id or an approval status. Every
            // complete status is passed on, with true when the user is archived or unapproved, so
            // the factory can show or dismiss the not-active window.
            var orgStatusDisposable = identityService.GetObservableOrganisationStatus()
                                                     .Where(x => x.OrgId.HasValue && x.Status.HasValue)
                                                     .ObserveOn(ui)
                                                     .Subscribe(x =>
                                                                {
                                                                    windowFactory.HandleUserNotActiveInOrganisationWindow(x.Status == OrganisationUserApprovalStatus.Archived ||
                                                                                                                          x.Status == OrganisationUserApprovalStatus.Unapproved,
                                                                                                                          identityService.GetUser(), identityService.GetOrganisation());
                                                                });

            _disposables.Add(orgStatusDisposable);

            var settingsObservable = settings.GetObservableAppSettings();
            var principalSysOrganisationObservable = _serviceProvider.ClinicalSystemService.GetPrincipalSystemBasicOrganisation();

            // CombineLatest waits until both settings and the principal-system organisation have
            // emitted at least once. After that it re-evaluates the join-workspace prompt whenever
            // either changes.
            var promptUserDisposable = settingsObservable.CombineLatest(principalSysOrganisationObservable, (settings, principalSysOrganisation) => (settings.PromptUserToJoinWorkspace, principalSysOrganisation))
                                                         .ObserveOn(ui)
                                                         .Subscribe(tuple =>
                                                                    {
                                                                        windowFactory.HandlePromptUserToJoinWorkspaceWindow(tuple.PromptUserToJoinWorkspace,
                                                                                                                            identityService.GetUser(),
                                                                                                                            tuple.principalSysOrganisation);
                                                                    });

            _disposables.Add(promptUserDisposable);

            // Every machine-details request opens the window, on the dispatcher.
            var machineDetailsDisposable = settings.GetObservableRequestMachineDetails()
                                                   .ObserveOn(ui)
                                                   .Subscribe(windowFactory.CreateMachineDetailsWindow);

            _disposables.Add(machineDetailsDisposable);

            var version = _appInfo.Version;

            // Checks the version once, on the first complete organisation status, and starts the
            // data services only if it is valid. A false result is filtered out, so the services
            // are never started by this pipeline.
            var versionValidSubscription = identityService.GetObservableOrganisationStatus()
                                                          .Where(x => x.OrgId.HasValue && x.Status.HasValue)
                                                          .ObserveOn(_schedulerProvider.ThreadPool)
                                                          .Take(1)
                                                          .SelectMany(org =>
                                                                      {
                                                                          // Version 0.0.0.0 is considered a local build
                                                                          var isLocalBuildVersion = version == null || !ClientVersions.IsNotLocalBuildVersion(version);
                                                                          // A null version or a local build version skips the
                                                                          // server call, so local builds always go on to start
                                                                          // the services.
                                                                          if (isLocalBuildVersion)
                                                                          {
                                                                              // Bypass check and explicitly return as valid
                                                                              return Observable.Return(true);
                                                                          }

                                                                          // Non-null here because the Where above requires
                                                                          // OrgId to have a value.
                                                                          var orgId = org.OrgId!.Value;
                                                                          return Observable.FromAsync(() => _serviceProvider.ApiClient.GetIsChainVersionValidForOrganisationWithResponse(orgId, version))
                                                                                           .Select(x =>
                                                                                                   {
                                                                                                       // If request failed for some reason assume that version is valid and
                                                                                                       // check in future settings calls.
                                                                                                       if (x.Success)
                                                                                                       {
                                                                                                           // Any validity other than Valid yields false, which
                                                                                                           // the Where below drops.
                                                                                                           return x.Result.Validity == VersionValidityResponse.VersionValidity.Valid;
                                                                                                       }

                                                                                                       return true;
                                                                                                   });
                                                                      })
                                                          .Where(isValidVersion => isValidVersion)
                                                          .Subscribe(_ =>
                                                                     {
                                                                         _PostConfirmedVersionValidInitialiseServices(windowFactory, ui);
                                                                     });

            _disposables.Add(versionValidSubscription);

            // Compacts the large object heap every 5 minutes, with diagnostics logged only while
            // the LOH logging feature is enabled.
            var lohDisposable = _StartRoutineLOHCompactionWithLogging(settings, TimeSpan.FromMinutes(5));
            _disposables.Add(lohDisposable);

            // Opens the unified inbox once the multiple-instances feature is on and the user is
            // approved in an organisation. Because the playwright check comes after Take(1), an
            // enabled playwright configuration filters out that single value and the pipeline
            // completes without opening. The playwright path opens the inbox itself.
            var unifiedInboxDisposable = settings.GetObservableAppSettings()
                                                 .ObserveOn(_schedulerProvider.ThreadPool)
                                                 .Where(x => x.IsFeatureEnabled(FeatureName.UnifiedInboxMultipleInstances))
                                                 .CombineLatest(identityService.GetObservableOrganisationStatus(), (_, orgStatus) => orgStatus)
                                                 .Where(x => x.OrgId.HasValue && x.Status == OrganisationUserApprovalStatus.Approved)
                                                 .Take(1)
                                                 .Where(_ => !_serviceProvider.SettingsService.GetUnifiedInboxPlaywrightEnvSettings().Enabled)
                                                 .ObserveOn(ui)
                                                 .Subscribe(_ => { windowFactory.OpenUnifiedInbox(false, true); });
            _disposables.Add(unifiedInboxDisposable);
        }

        /// <summary>
        /// Runs once the version has been confirmed valid. It starts the sync services and domain
        /// polling, chooses the tooltip stream and initialises patient threads and the reception
        /// stream gate.
        /// </summary>
        private void _PostConfirmedVersionValidInitialiseServices(IWindowFactory windowFactory, IScheduler ui)
        {
            // setup data sync
            var services = new ISyncServiceBase[]
                           {
                               _serviceProvider.PatientDemographicSyncService, _serviceProvider.PatientRecordViewService,
                               _serviceProvider.WriteToRecordService, _serviceProvider.FetchDemographicsService, _serviceProvider.AppointmentBookSyncService,
                               _serviceProvider.AppointmentCancelService, _serviceProvider.BookableAppointmentBookSyncService,
                               _serviceProvider.AppointmentBookService
                           };

            // Each sync service begins listening for work. Their order in the array is the order
            // in which they are started.
            services.ForEach(x => x.StartListeningForWorkToDo());

            _serviceProvider.SecureEmailAddressValidator.StartPollingForDomains();

            // The terms timestamp is read once here. If the terms are accepted later, the already
            // chosen terms tooltip stream stays in use until the app restarts.
            if (_serviceProvider.LocalPersistence.GetAcceptedTermsServiceTimestamp() == null)
            {
                // If the terms have not been accepted yet, show the terms and conditions tooltip instead of the regular tooltips
                var tooltipsDisposable = _serviceProvider.ToolTipsService.GetObservableTermsAndConditionsTooltip()
                                                         .ObserveOn(ui)
                                                         .Subscribe(tt => { windowFactory.TryCreateToolTipsWindow(tt, "Terms and Conditions", true); });

                _disposables.Add(tooltipsDisposable);
            }
            else
            {
                // The second argument is the completion callback, so the tooltips window is closed
                // when the tooltip stream completes.
                var tooltipsDisposable = _serviceProvider.ToolTipsService.GetObservableToolTip()
                                                         .ObserveOn(ui)
                                                         .Subscribe(tt => { windowFactory.TryCreateToolTipsWindow(tt, "Tooltips", false); }, windowFactory.CloseToolTipsWindow);

                _disposables.Add(tooltipsDisposable);
            }

            _serviceProvider.PatientThreadService.Initialise();

            // Reception stream starts once when either community pharmacy experiment flag is first seen
            // enabled. Turning the flag off later does not stop it.
            var deliveryServicesDisposable = _InitialiseServiceOnceOnFeatureEnabled(
                x => x.IsFeatureEnabled(FeatureName.CommunityPharmacyExperiment1) ||
                     x.IsFeatureEnabled(FeatureName.CommunityPharmacyExperiment2),
                () => { _serviceProvider.ReceptionStreamService.InitialiseSystem(); });

            _disposables.Add(deliveryServicesDisposable);
        }

        /// <summary>
        /// Builds the stream that marks the toolbar invalid. Organisation ids from an authorised
        /// login, a single read of the current organisation after 15 seconds and periodic polling
        /// each trigger an unsupported-version API call. Every value those calls produce becomes
        /// InvalidChainVersion. A one-off framework check adds UnsupportedFrameworkVersion when it
        /// reports an unsupported framework.
        /// </summary>
        private IDisposable _CreateAppVersionValidSubscription(Action<UnsuportedVersionType> fnMarkToolbarInvalid,
                                                               IIdentityProvider identityService)
        {
            var threadPool = _schedulerProvider.ThreadPool;
            var ui = _schedulerProvider.Dispatcher;
            var apiClient = _serviceProvider.ApiClient;
            var version = _appInfo.Version;

            // initial check it to check orgId if logged in, and then regular polling isn't dependent on logged in state
            var initialInterval = identityService.GetObservableUserState()
                                                 .Where(x => x.AuthorisedStatus == AuthorisedStatus.AuthorisedIdentity)
                                                 .Select(x => x.OrganisationIdentity?.ValviRelId)
                                                 .Where(x => x.HasValue)
                                                 .Merge(Observable.Timer(TimeSpan.FromSeconds(15), threadPool).Select(_ => identityService.GetOrganisation().ValviRelId))
                                                 .DistinctUntilChanged();

            // The polling stream reads the current organisation on each tick and does not depend
            // on the login state. A missing id leads to the unauthenticated check.
            var validVersionPolling = Observable.Interval(ServerRefreshConstants.StaticData, threadPool).Select(x => identityService.GetOrganisation().ValviRelId);

            var versionUnvalidDisposable = initialInterval.Merge(validVersionPolling)
                                                          .SelectMany(orgId =>
                                                                      {
                                                                          // With an organisation id the per-organisation
                                                                          // endpoint is used. Otherwise the unauthenticated
                                                                          // endpoint is used, which is given
                                                                          // IsNotLocalBuildVersion.
                                                                          return orgId.HasValue
                                                                                     ? apiClient.GetIsChainVersionUnsupportedForOrganisationObservable(threadPool,
                                                                                                                                                       orgId.Value,
                                                                                                                                                       version)
                                                                                                : apiClient.GetIsChainVersionUnsupportedUnauthedObservable(threadPool, version, ClientVersions.IsNotLocalBuildVersion);
                                                                      })
                                                          .Select(_ => UnsuportedVersionType.InvalidChainVersion);

            // Check if version of windows running is supported, this can happen at any part of the login or register flow
            var unsupportedFrameworkDisposable = Observable.FromAsync(() => Task.Run(NetFrameworkVersionChainHelper.IsNetFrameworkUnsupported), threadPool)
                                                           .Where(isUnsupported => isUnsupported)
                                                           .Select(_ => UnsuportedVersionType.UnsupportedFrameworkVersion);

            // Both sources are delivered on the dispatcher so the toolbar is updated on the UI
            // thread.
            return versionUnvalidDisposable
                   .Merge(unsupportedFrameworkDisposable)
                   .ObserveOn(ui)
                   .Subscribe(fnMarkToolbarInvalid);
        }

        /// <summary>
        /// Runs the initialiser the first time settings satisfy the predicate. Take(1) then
        /// completes the subscription, so later settings changes neither repeat nor undo it.
        /// </summary>
        private IDisposable _InitialiseServiceOnceOnFeatureEnabled(Func<AppSettings, bool> fnShouldEnableService, Action fnInitialiseOnce)
        {
            var servicesStartDisposable = _serviceProvider.SettingsService.GetObservableAppSettings()
                                                          .ObserveOn(_schedulerProvider.ThreadPool)
                                                          .Where(fnShouldEnableService)
                                                          .Take(1)
                                                          .Subscribe(_ => { fnInitialiseOnce(); });

            return servicesStartDisposable;
        }

        /// <summary>
        /// Reacts to a change in the principal system connection. On the first connection, the
        /// connected window is shown only when there is no local system connection. For later
        /// changes, a difference in national code, organisation name or system username shows the
        /// window again. Only a national code difference first closes the windows linked to the
        /// organisation.
        /// </summary>
        private static void _HandlePrincipalSystemConnectionChange(IWindowFactory windowFactory, ConnectedOrganisation previous, ConnectedOrganisation current)
        {
            if (previous == null)
            {
                // start of day connection, the most common case for someone using valviRel chain
                if (!current.HasLocalSystemConnection)
                {
                    windowFactory.ShowOrganisationConnectedWindow(current);
                }
            }
            else
            {
                // in case very rare case where the ODS differs between users and the user hasn't updated to new user we close all organisation linked windows
                // otherwise the connection info separates a possibility of user and organisation being compatible
                if ((previous.NationalCode != current.NationalCode) || (previous.OrganisationName != current.OrganisationName) ||
                    (previous.SystemUsername != current.SystemUsername))
                {
                    // For example, a change of username alone shows the connected window, while a
                    // change of national code closes the linked windows and then shows it.
                    if (previous.NationalCode != current.NationalCode)
                    {
                        windowFactory.CloseOpenOrganisationLinkedWindows();
                    }

                    windowFactory.ShowOrganisationConnectedWindow(current);
                }
            }
        }

        /// <summary>
        /// Drives the login flow from the status changes of a single shared login sequence. Each
        /// change to unauthorised resets the windows and listens for magic link messages until
        /// polling reports authorisation. The first authorised status runs _OnFirstAuthorized. The
        /// returned disposable tears down all of these subscriptions.
        /// </summary>
        private IDisposable _HandleAuthSubscriptions(IWindowFactory windowFactory, IAppStart appStart)
        {
            // Publish shares one login subscription between the two subscribers below.
            // DistinctUntilChangedStruct passes only actual status changes.
            var authSubject = _serviceProvider.LoginService
                                              .PerformLoginWithObservableUserState()
                                              .ObserveOn(_schedulerProvider.Dispatcher)
                                              .Select(x => x.AuthorisedStatus)
                                              .DistinctUntilChangedStruct()
                                              .Publish();

            // Holds the current magic-link subscription. It is replaced on each change to
            // unauthorised and read again when the returned disposable runs.
            IDisposable subLoggedIn = null;

            var subStatus = authSubject.Subscribe(status =>
                                                  {
                                                      if (status == AuthorisedStatus.UnAuthorised)
                                                      {
                                                          windowFactory.CloseAllWindows();
                                                          windowFactory.CreateLoginOrRegisterWindow();

                                                          // dispose of existing first to remove pending timer observables etc
                                                          subLoggedIn?.Dispose();

                                                          // Take(1) ends the poll at the first authorised
                                                          // identity. StartWith gives this side a value
                                                          // straight away, so CombineLatest can forward magic
                                                          // link messages before polling reports anything.
                                                          var logoutSubject = _serviceProvider.IdentityService.PollAuthStatus()
                                                                                              .Where(x => x == AuthorisedStatus.AuthorisedIdentity)
                                                                                              .Take(1)
                                                                                              .StartWith(default(AuthorisedStatus));

                                                          // StartWith(null) lets CombineLatest emit as soon as
                                                          // the poll side has a value. The null is then
                                                          // removed by WhereHasValue below.
                                                          var magicLinkSubject = _serviceProvider.InterChainProcessService
                                                                                                 .GetObservableMagicLinkMessages()
                                                                                                 .Select(x => x.AsNullable())
                                                                                                 .StartWith(default(MagicLinkStatus?));

                                                          // TakeWhile completes the subscription once polling
                                                          // reports an authorised identity, so the login
                                                          // window stops receiving magic link updates after
                                                          // login.
                                                          subLoggedIn = logoutSubject.CombineLatest(magicLinkSubject, (a, b) => (authStatus: a, msg: b))
                                                                                     .TakeWhile(x => x.authStatus != AuthorisedStatus.AuthorisedIdentity)
                                                                                     .Select(x => x.msg)
                                                                                     .WhereHasValue()
                                                                                     .ObserveOn(_schedulerProvider.Dispatcher)
                                                                                     .Subscribe(windowFactory.UpdateLoginWindowStatus);
                                                      }
                                                  });

            // Take(1) makes the first authorised status run the first-authorisation setup once.
            // After a later logout and login, only the login window handling above repeats.
            var subSingleInitialise = authSubject.Where(x => x == AuthorisedStatus.AuthorisedIdentity)
                                                 .Take(1)
                                                 .Subscribe(_ =>
                                                            {
                                                                windowFactory.CloseLoginWindow();
                                                                _OnFirstAuthorized(windowFactory, appStart);
                                                            });

            // Connect is called after both subscribers are attached, so neither misses the first
            // status from the shared login sequence.
            var connectedIsLoggedIn = authSubject.Connect();

            return System.Reactive.Disposables.Disposable.Create(() =>
                                                                 {
                                                                     subStatus.Dispose();
                                                                     // Reads the captured variable at disposal time, so
                                                                     // the most recent magic-link subscription is the one
                                                                     // disposed.
                                                                     subLoggedIn?.Dispose();
                                                                     subSingleInitialise.Dispose();
                                                                     connectedIsLoggedIn.Dispose();
                                                                 });
        }

        /// <summary>
        /// Sets up the end-to-end test login when the API constants allow setting the webview URL
        /// and the playwright settings are enabled. It needs a username, password, CDB value and
        /// startup args. It switches to the mock principal system, logs in with the test
        /// credentials and opens the unified inbox once the user is approved.
        /// </summary>
        private IDisposable _HandleUnifiedInboxPlaywrightInitialisation(IWindowFactory windowFactory)
        {
            var unifiedInboxPlaywrightEnvSettings = _serviceProvider.SettingsService.GetUnifiedInboxPlaywrightEnvSettings();
            // When the feature is off, the empty disposable is returned, so the caller can always
            // add the result to the bag.
            if (!_serviceProvider.ApiConstants.CanSetWebviewUrl || !unifiedInboxPlaywrightEnvSettings.Enabled)
            {
                return System.Reactive.Disposables.Disposable.Empty;
            }

            if (unifiedInboxPlaywrightEnvSettings.Username == null || !unifiedInboxPlaywrightEnvSettings.Username.HasContent() ||
                unifiedInboxPlaywrightEnvSettings.Password == null || !unifiedInboxPlaywrightEnvSettings.Password.HasContent() ||
                !unifiedInboxPlaywrightEnvSettings.AltatecCdb.HasValue ||
                !unifiedInboxPlaywrightEnvSettings.AdditionalStartupArgs.HasContent())
            {
                Log.Warning("Could not initialise end to end tests, missing configuration");
                return System.Reactive.Disposables.Disposable.Empty;
            }

            // The mock principal system and the CDB value are set before login starts.
            _serviceProvider.SettingsService.UpdateUseMockPrincipalSystem(true);
            _serviceProvider.SettingsService.UpdateOrganisationAltatecCDB(unifiedInboxPlaywrightEnvSettings.AltatecCdb.Value);

            return Observable.FromAsync(() => _serviceProvider.LoginService.LoginWithPasswordWith2FaForPlayWrightTests(
                                                                              unifiedInboxPlaywrightEnvSettings.Username,
                                                                              unifiedInboxPlaywrightEnvSettings.Password),
                                        _schedulerProvider.ThreadPool)
                             .PassThroughWith(x =>
                                              {
                                                  // A failed login is logged as fatal and then dropped
                                                  // by the Where below, so the inbox is never opened
                                                  // in that run.
                                                  if (!x.Success)
                                                  {
                                                      Log.Fatal("End to end tests login failed {error}", x.Error);
                                                  }
                                              })
                             .Where(x => x.Success)
                             .CombineLatest(_serviceProvider.IdentityService.GetObservableOrganisationStatus(), (_, orgStatus) => orgStatus)
                             .Where(x => x.OrgId.HasValue && x.Status == OrganisationUserApprovalStatus.Approved)
                             .Take(1)
                             .ObserveOn(_schedulerProvider.Dispatcher)
                             .Subscribe(_ => { windowFactory.OpenUnifiedInbox(true, false); });
        }

        /// <summary>
        /// The Interval is seeded with StartWith(0), so the first compaction runs as soon as the
        /// logging flag has emitted. CombineLatest needs a value from both sources, and it also
        /// fires whenever the flag changes, which adds an extra compaction.
        /// </summary>
        private IDisposable _StartRoutineLOHCompactionWithLogging(ISettingsService settingsService, TimeSpan tsCompactionInterval)
        {
            // Compact the LOH every period and log the memory difference when enabled
            var interval = Observable.Interval(tsCompactionInterval, _schedulerProvider.ThreadPool)
                                     .StartWith(0);

            var shouldLog = settingsService.GetObservableAppSettings()
                                           .Select(x => x.IsFeatureEnabled(FeatureName.LohLoggingInDesktopApp))
                                           .DistinctUntilChangedSafe();

            var subscription = interval.CombineLatest(shouldLog, (ping, shouldLog) => shouldLog)
                                       .ObserveOn(_schedulerProvider.ThreadPool)
                                       .Subscribe(shouldLog =>
                                                  {
                                                      var systemCalls = _serviceProvider.SystemCalls;
                                                      // Resource reports are taken only while logging is
                                                      // enabled. If either report is null, the compaction
                                                      // still happens but nothing is logged.
                                                      var before = shouldLog ? systemCalls.GetMachineAndProcessResourceReportSafe() : null;

                                                      systemCalls.CompactLargeObjectHeapOnce();

                                                      var after = shouldLog ? systemCalls.GetMachineAndProcessResourceReportSafe() : null;

                                                      if (before == null || after == null)
                                                      {
                                                          return;
                                                      }

                                                      // Both property sets are pushed onto the log context
                                                      // only for the single log call inside, and the using
                                                      // blocks remove them afterwards. Each difference is
                                                      // after minus before. For example, a working set of
                                                      // 420 MB before and 380 MB after logs
                                                      // LohDiffWorkingSetMb as -40.
                                                      using (PushProperty.PushAllPublicDataFromInstance(after))
                                                      using (PushProperty.PushAllPublicDataFromInstance(new
                                                                                                        {
                                                                                                            LohDiffWorkingSetMb =
                                                                                                                after.ProcessMemoryWorkingSetMb - before.ProcessMemoryWorkingSetMb,
                                                                                                            LohDiffPeakWorkingSetMb =
                                                                                                                after.ProcessMemoryPeakWorkingSetMb - before.ProcessMemoryPeakWorkingSetMb,
                                                                                                            LohDiffPrivateWorkingSetMb =
                                                                                                                after.ProcessMemoryPrivateWorkingSetMb -
                                                                                                                before.ProcessMemoryPrivateWorkingSetMb
                                                                                                        }))
                                                      {
                                                          Log.Information("DesktopSendDiagnosticsOnTimer Report");
                                                      }
                                                  });

            return subscription;
        }
    }
}
