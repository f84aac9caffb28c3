/*
 * Builds, positions, tracks and closes the desktop client's popout windows, keeping one tracked
 * window per WindowType. Most public methods pass a view-model factory plus size, chrome and
 * callbacks to _CreateWindowOrBringIntoView. That method either restores the window already
 * tracked for the type, or wraps a new view model in a WrapperWindowViewModel inside a
 * PopoutWindow, registers it with WindowTracker and shows it; the Closed handler disposes the
 * models and unregisters it. Close prompts come from WindowCloseHandler and _AddOnCloseBehaviour,
 * and bulk closes set _ignoreOpenDialogs to skip them. Dialogs for an untracked type fall back to
 * EmptyDialogService.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Desktop.Shared;
using valviRel.Desktop.Shared.Constants;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Chain.Constants;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Models;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using valviRel.UI.About;
using valviRel.UI.SyneNor;
using valviRel.UI.BrowserUpdateNotification;
using valviRel.UI.ChainWarnings;
using valviRel.UI.AltatecMockPatientManager;
using valviRel.UI.Events;
using valviRel.UI.ExternalEmail;
using valviRel.UI.Feedback;
using valviRel.UI.Login;
using valviRel.UI.OrganisationConfirmation;
using valviRel.UI.OrganisationDropdownSelector;
using valviRel.UI.OrganisationSelection;
using valviRel.UI.Pharmacy;
using valviRel.UI.PatientThread;
using valviRel.UI.ReceptionStream;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.ReceptionWorkflow;
using valviRel.UI.RecordView;
using valviRel.UI.Settings;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Dialogs;
using valviRel.UI.Toolbar;
using valviRel.UI.ToolTips;
using valviRel.UI.UiBrowser;
using valviRel.UI.Voip;
using valviRel.UI.WebViews;
using valviRel.UI.Webviews;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.Guide;
using Serilog;

namespace valviRel.UI.PopoutWindow
{
    using Constants = valviRel.Desktop.Shared.Constants;
    using MachineDetails = valviRel.ServiceLayer.Entities.MachineDetails;
    using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
    using ToolTip = valviRel.ServiceLayer.Entities.ToolTip;
    using AnalyticsTracker = Valvirel.Library.Extensions.Analytics.AnalyticsTrackerExtensions;

    public partial class WindowFactory : IWindowFactory
    {
        private const int _ambientScribeWindowWidth = 1081;
        /// <summary>
        /// Besides the scribe window, this height sizes both compose windows, unified and
        /// professional, and, with 3 × 40 added, the patient finder: 680 + 120 = 800.
        /// </summary>
        private const int _ambientScribeWindowHeight = 680;
        /// <summary>
        /// Reused as the width of many small windows (dictation, organisation switcher, machine
        /// details, tooltips browser, record view, feedback) and as the height of the SyneNor
        /// window, so changing it moves all of them at once.
        /// </summary>
        private const double _dictationWidth = 400;
        private const double _dictationHeight = 60;
        private const double _titleBarHeight = 22;
        /// <summary>
        /// Height of the unified inbox window, used together with the inbox width below.
        /// </summary>
        private const int _smsWindowHeight = 830;
        /// <summary>
        /// The SMS compose width and height also become the minimum size that
        /// OpenPatientThreadSMSOnly sets after showing the window, so it cannot be shrunk below its
        /// starting size of 536 × 680.
        /// </summary>
        private const int _smsComposeWindowWidth = 536;
        /// <summary>
        /// Width shared by the unified compose and professional compose windows.
        /// </summary>
        private const int _unifiedComposeWindowWidth = 576;
        private const int _smsComposeWindowHeight = 680;
        private const int _unifiedInboxWindowWidth = 1180;

        /// <summary>
        /// Progress of one window's close prompt in _AddOnCloseBehaviour: Closed means no prompt is
        /// showing, Open means a prompt is up and further close attempts are cancelled, and
        /// ConfirmedClose lets the next Closing event through unchanged.
        /// </summary>
        private enum DialogState { Closed, Open, ConfirmedClose }
        /// <summary>
        /// How the size-based _CreateWindowOrBringIntoView overload places a window:
        /// TouchingMainWindow puts it directly under the main window with no gap, Manual leaves a
        /// 5-unit gap, and Center maps to WindowStartupLocation.CenterScreen.
        /// </summary>
        private enum PopoutWindowStartupLocation { Manual, TouchingMainWindow, Center }

        /// <summary>
        /// Holds the type-to-window map. A type keeps its entry from RegisterOpen until its
        /// window's Closed event, so hidden or minimised windows still count as open and block a
        /// second window of that type.
        /// </summary>
        private readonly WindowTracker _windowTracker;

        private readonly ApplicationInfo _appInfo;
        private readonly Window _mainWindow;
        private readonly IWorkflowPreferences _workflowPreferences;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWindowManager _windowManager;
        private readonly IDialogServiceFactory _dialogServiceFactory;
        private readonly IAltatecCdbDetector _altatecCdbDetector;
        private readonly IDesktopSchedulerProvider _schedulerProvider;

        /// <summary>
        /// True only while _PerformCloseWithIgnoredDialogs is closing windows. Closing handlers
        /// added by _AddOnCloseBehaviour return at once while it is set, so bulk closes never stop
        /// on a confirmation prompt.
        /// </summary>
        private bool _ignoreOpenDialogs;

        /// <summary>
        /// Opens the scribe webview, or restores the existing one and, when a settings provider
        /// with a URL is given, points it at that URL instead of building a new view model.
        /// </summary>
        public void OpenAmbientScribe(
            IWebviewUrlProvider scribeUrlProvider,
            IWebviewUrlProvider settingsUrlProvider)
        {
            const WindowType windowType = WindowType.AmbientScribe;

            // Started through TaskRun and not awaited, so window creation does not wait for the
            // patient demographics lookup.
            _serviceProvider.SystemCalls.TaskRun(() => _serviceProvider.ClinicalSystemService.FetchCurrentPatientDemographicsIfNotCached());

            // A new view model starts at the settings provider when one is given, otherwise at the
            // scribe provider. openWebView re-enters this method with the same two providers; when
            // the window is already tracked the view-model factory is not called and only the
            // brought-into-view callback runs.
            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Valvirel Scribe",
                fnCreateViewModel: _ => new AmbientScribeWebviewViewModel(
                    cookieStore: _serviceProvider.CookieStore,
                    webView2InstallationVersion: _serviceProvider.WebView2InstallationVersion,
                    apiConstants: _serviceProvider.ApiConstants,
                    workflowWindowTracker: _serviceProvider.PatientWorkflowWindowTracker,
                    webviewUrlProvider: settingsUrlProvider ?? scribeUrlProvider,
                    systemCalls: _serviceProvider.SystemCalls,
                    schedulerProvider: _serviceProvider.DesktopSchedulerProvider,
                    uriOpenerService: _serviceProvider.UriOpenerService,
                    identityProvider: _serviceProvider.IdentityService,
                    messageProcessor: _serviceProvider.MessageProcessorFactory.CreateForAmbientScribe(),
                    memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                    systemAudioRecorder: _serviceProvider.WrappedSystemAudioRecorder,
                    fnClose: () => _TryCloseWindow(windowType),
                    openWebView: () => OpenAmbientScribe(scribeUrlProvider, settingsUrlProvider),
                    webview2EnvironmentHandler: _serviceProvider.Webview2EnvironmentHandler),
                width: _ambientScribeWindowWidth,
                height: _ambientScribeWindowHeight,
                canMinimise: true,
                canMaximise: true,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: BrushesHelper.GreyScale.Silver,
                titleShadowThickness: 1,
                fnOnWindowBroughtIntoView: _GoToSettings(settingsUrlProvider),
                fnOnWindowCreated: (window, _) => new WebViewWindowEventsService(window).RegisterWindowLifecycleEvents());
        }

        /// <summary>
        /// Builds the brought-into-view callback: with a settings provider whose InitialUrl is set,
        /// the existing scribe view model navigates there; a null provider or null URL leaves the
        /// page as it is, so OpenAmbientScribe(p, null) on an open window just restores it.
        /// </summary>
        private static Action<AmbientScribeWebviewViewModel> _GoToSettings(IWebviewUrlProvider settingsUrlProvider) =>
            model =>
            {
                if (settingsUrlProvider?.InitialUrl != null)
                {
                    model.UpdateUrl(settingsUrlProvider?.InitialUrl.ToString());
                }
            };

        /// <summary>
        /// Opens the patient compose webview. The SMS-only compose window is closed first, and the
        /// compose visibility service is set to NotVisible before the window is created or
        /// restored.
        /// </summary>
        public void OpenUnifiedCompose(IWebviewUrlProvider webviewUrlProvider)
        {
            _TryCloseWindow(WindowType.PatientThreadSMSOnly);

            var windowType = WindowType.UnifiedCompose;
            // Empty set: unlike the professional compose window, no feature flag is tied to this
            // webview.
            var relatedFeatureFlags = ImmutableHashSet<FeatureName>.Empty;

            _serviceProvider.ComposeWindowVisibilityService.Update(value: WebViewWindowVisibility.NotVisible);
            _serviceProvider.SystemCalls.TaskRun(() => _serviceProvider.ClinicalSystemService.FetchCurrentPatientDemographicsIfNotCached());

            // With no fnOnWindowBroughtIntoView, a second call while the window is open restores
            // it and keeps its current page, whatever provider is passed.
            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "New patient message",
                fnCreateViewModel: _ => new WebviewViewModel(
                    cookieStore: _serviceProvider.CookieStore,
                    webViewInstallationVersion: _serviceProvider.WebView2InstallationVersion,
                    apiConstants: _serviceProvider.ApiConstants,
                    webviewUrlProvider: webviewUrlProvider,
                    closeWindow: () => _TryCloseWindow(windowType),
                    schedulerProvider: _serviceProvider.DesktopSchedulerProvider,
                    messageProcessor: _serviceProvider.MessageProcessorFactory.CreateForCompose(),
                    patientWorkflowWindowTracker: _serviceProvider.PatientWorkflowWindowTracker,
                    systemCalls: _serviceProvider.SystemCalls,
                    uriOpenerService: _serviceProvider.UriOpenerService,
                    chainWebAppService: _serviceProvider.ChainWebAppService,
                    settingsService: _serviceProvider.SettingsService,
                    relatedFeatureFlags: relatedFeatureFlags,
                    refreshPopOutWindow: () => OpenUnifiedCompose(webviewUrlProvider),
                    memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                    webview2EnvironmentHandler: _serviceProvider.Webview2EnvironmentHandler),
                width: _unifiedComposeWindowWidth,
                height: _ambientScribeWindowHeight,
                canMinimise: true,
                canMaximise: true,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: BrushesHelper.GreyScale.Silver,
                titleShadowThickness: 1,
                fnOnWindowCreated: (window, vm) =>
                {
                    // Compose windows use the compose-specific events service, wired to the
                    // patient compose close command and close-attempt services; OpenHcpCompose
                    // wires the professional equivalents instead.
                    var events = new ComposeWebViewWindowEventsService(
                        window,
                        vm,
                        _serviceProvider.ComposeWindowCloseCommandService,
                        _serviceProvider.ComposeWindowCloseAttemptService,
                        _serviceProvider.DesktopSchedulerProvider);

                    events.RegisterWindowLifecycleEvents();
                });
        }

        /// <summary>
        /// Opens the directory webview at 860 × 640; when it is already open, the existing view
        /// model is sent to the provider's InitialUrl instead of a new one being built.
        /// </summary>
        public void OpenUnifiedDirectory(IWebviewUrlProvider webviewUrlProvider)
        {
            const WindowType windowType = WindowType.Directory;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Directory",
                fnCreateViewModel: _ => new UnifiedDirectoryWebviewViewModel(
                    cookieStore: _serviceProvider.CookieStore,
                    webViewInstallationVersion: _serviceProvider.WebView2InstallationVersion,
                    apiConstants: _serviceProvider.ApiConstants,
                    webviewUrlProvider: webviewUrlProvider,
                    closeWindow: () => _TryCloseWindow(windowType),
                    schedulerProvider: _serviceProvider.DesktopSchedulerProvider,
                    messageProcessor: _serviceProvider.MessageProcessorFactory.CreateForDirectory(),
                    patientWorkflowWindowTracker: _serviceProvider.PatientWorkflowWindowTracker,
                    systemCalls: _serviceProvider.SystemCalls,
                    uriOpenerService: _serviceProvider.UriOpenerService,
                    chainWebAppService: _serviceProvider.ChainWebAppService,
                    settingsService: _serviceProvider.SettingsService,
                    relatedFeatureFlags: ImmutableHashSet<FeatureName>.Empty,
                    refreshPopOutWindow: () => OpenUnifiedDirectory(webviewUrlProvider),
                    memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                    _serviceProvider.Webview2EnvironmentHandler),
                width: 860,
                height: 640,
                canMinimise: true,
                canMaximise: true,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: BrushesHelper.GreyScale.Silver,
                titleShadowThickness: 1,
                fnOnWindowBroughtIntoView: _ReinitialiseUnifiedDirectory(webviewUrlProvider),
                fnOnWindowCreated: (window, _) => new WebViewWindowEventsService(window).RegisterWindowLifecycleEvents());
        }

        /// <summary>
        /// Returns the brought-into-view callback for the directory. Only InitialUrl is tested for
        /// null, and the provider itself is read directly; a null URL leaves the current page
        /// loaded.
        /// </summary>
        private Action<UnifiedDirectoryWebviewViewModel> _ReinitialiseUnifiedDirectory(IWebviewUrlProvider webviewUrlProvider)
        {
            return model =>
            {
                if (webviewUrlProvider.InitialUrl != null)
                {
                    model.UpdateUrl(webviewUrlProvider.InitialUrl.ToString());
                }
            };
        }

        /// <summary>
        /// Opens the dictation bar: a 400 × 82 window with no minimise, maximise or resize, kept on
        /// top and shown without taking focus, because activateWindow false becomes ShowActivated
        /// false. fnHide hides it through WindowHideService instead of closing it, and the hide
        /// events service handles its lifecycle.
        /// </summary>
        public void OpenDictation(IWebviewUrlProvider directoryUrlProvider) =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.Dictation,
                name: "Valvirel Dictation",
                fnCreateViewModel: _ => new DictationWebviewViewModel(
                    cookieStore: _serviceProvider.CookieStore,
                    webView2InstallationVersion: _serviceProvider.WebView2InstallationVersion,
                    apiConstants: _serviceProvider.ApiConstants,
                    workflowWindowTracker: _serviceProvider.PatientWorkflowWindowTracker,
                    webviewUrlProvider: directoryUrlProvider,
                    systemCalls: _serviceProvider.SystemCalls,
                    schedulerProvider: _serviceProvider.DesktopSchedulerProvider,
                    memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                    uriOpenerService: _serviceProvider.UriOpenerService,
                    messageProcessor: _serviceProvider.MessageProcessorFactory.CreateForDictation(),
                    globalHotkeyService: _serviceProvider.GlobalHotkeyService,
                    fnClose: () => _TryCloseWindow(WindowType.Dictation),
                    fnHide: () => _serviceProvider.WindowHideService.HideWindow(windowType: WindowType.Dictation),
                    openWebView: () => OpenDictation(directoryUrlProvider),
                    webview2EnvironmentHandler: _serviceProvider.Webview2EnvironmentHandler),
                width: _dictationWidth,
                height: 82,
                canMinimise: false,
                canMaximise: false,
                canResize: false,
                showTitleBar: true,
                showCloseButton: true,
                topMost: true,
                activateWindow: false,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: null,
                titleShadowThickness: 0,
                fnOnWindowCreated: (w, vm) =>
                {
                    var events = new HideWebViewWindowEventsService(w, vm);
                    events.RegisterWindowLifecycleEvents();
                });

        /// <summary>
        /// Opens the SyneNor list window, passing the caller's callbacks straight to the view
        /// model. Its height reuses the 400 dictation width constant, giving a 650 × 400 window.
        /// </summary>
        public void OpenSyneNor(
            Func<string, IEnumerable<ReasonListItem>> getFilteredItems,
            Action addItem,
            Func<bool> hasSelectedItem,
            Action<Key, ModifierKeys> onSearchBoxKeyDown,
            Action<string> onItemMouseDown,
            Func<ReasonForCalling, Task> onSuggestEdit,
            Action<string> onAddNewItem) =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.SyneNor,
                name: "SyneNor",
                fnCreateViewModel: _ => new SyneNorViewModel2(
                    _schedulerProvider,
                    getFilteredItems,
                    hasSelectedItem,
                    addItem,
                    onSearchBoxKeyDown,
                    onItemMouseDown,
                    onSuggestEdit,
                    onAddNewItem),
                    width: 650,
                    height: _dictationWidth,
                    canMinimise: true,
                    canMaximise: true,
                    canResize: true,
                    showTitleBar: true,
                    showCloseButton: true,
                    topMost: false,
                    activateWindow: true,
                    sizeToContent: SizeToContent.Manual,
                    popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                    windowTitleBrush: null,
                    titleForegroundBrush: null,
                    windowBackgroundBrush: null,
                    iconsBrush: null,
                    borderShadowBrush: BrushesHelper.GreyScale.Silver,
                    titleShadowThickness: 1);

        /// <summary>
        /// Opens the professional compose webview. It differs from OpenUnifiedCompose in carrying
        /// the parallel-mode feature flag in relatedFeatureFlags, in using the professional close
        /// services, and in neither closing the SMS-only window nor updating compose visibility
        /// first.
        /// </summary>
        public void OpenHcpCompose(IWebviewUrlProvider webviewUrlProvider)
        {
            const WindowType windowType = WindowType.HcpCompose;
            var relatedFeatureFlags = ImmutableHashSet.Create(FeatureName.ValvirelDesktopEmbeddedHcpComposeParallelMode);

            // Same not-awaited demographics lookup as the scribe and patient compose windows.
            _serviceProvider.SystemCalls.TaskRun(() => _serviceProvider.ClinicalSystemService.FetchCurrentPatientDemographicsIfNotCached());

            _CreateWindowOrBringIntoView(windowType: windowType,
                        name: "New professional message",
                        fnCreateViewModel: _ => new WebviewViewModel(
                            _serviceProvider.CookieStore,
                            _serviceProvider.WebView2InstallationVersion,
                            _serviceProvider.ApiConstants,
                            webviewUrlProvider,
                            () => _TryCloseWindow(windowType),
                            _serviceProvider.DesktopSchedulerProvider,
                            _serviceProvider.MessageProcessorFactory.CreateForCompose(),
                            _serviceProvider.PatientWorkflowWindowTracker,
                            _serviceProvider.SystemCalls,
                            _serviceProvider.UriOpenerService,
                            _serviceProvider.ChainWebAppService,
                            _serviceProvider.SettingsService,
                            relatedFeatureFlags,
                            refreshPopOutWindow: () => OpenHcpCompose(webviewUrlProvider),
                            memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                            _serviceProvider.Webview2EnvironmentHandler),
                        width: _unifiedComposeWindowWidth,
                        height: _ambientScribeWindowHeight,
                        canMinimise: true,
                        canMaximise: true,
                        canResize: true,
                        showTitleBar: true,
                        showCloseButton: true,
                        topMost: false,
                        activateWindow: true,
                        sizeToContent: SizeToContent.Manual,
                        popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                        windowTitleBrush: null,
                        titleForegroundBrush: null,
                        windowBackgroundBrush: null,
                        iconsBrush: null,
                        borderShadowBrush: BrushesHelper.GreyScale.Silver,
                        titleShadowThickness: 1,
                        fnOnWindowCreated: (w, vm) =>
                        {
                            var events = new ComposeWebViewWindowEventsService(
                                w,
                                vm,
                                _serviceProvider.HcpComposeWindowCloseCommandService,
                                _serviceProvider.HcpComposeWindowCloseAttemptService,
                                _serviceProvider.DesktopSchedulerProvider);

                            events.RegisterWindowLifecycleEvents();
                        });
        }

        /// <summary>
        /// Opens the content upload window 500 × 900, 5 units below the main window. Its view model
        /// receives a confirm-discard callback built from the same options as the content
        /// management windows.
        /// </summary>
        public void CreateReceptionStreamContentLoaderWindow()
        {
            const Constants.WindowType windowType = Constants.WindowType.ReceptionStreamContentUpload;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Reception Stream Content Upload",
                fnCreateViewModel: tracker => new ReceptionStreamUploadContentViewModel(
                    schedulerProvider: _schedulerProvider,
                    receptionStreamService:
                    _serviceProvider.ReceptionStreamService,
                    () => _TryCloseWindow(Constants.WindowType.Reason),
                    async () =>
                    {
                        // Resolves true when the user picks Discard changes, and also without any
                        // dialog when there are no local edits, because
                        // _CreateDialogForCloseOptions answers Affirmative when no confirmation is
                        // needed. If this window is no longer tracked, EmptyDialogService answers
                        // Canceled and the result is false.
                        var closeOptions = _CreateContentDiscardOptions();
                        return (await _CreateDialogForCloseOptions(closeOptions, tracker, windowType)) == MessageDialogResult.Affirmative;
                    }),
                width: 500,
                height: 900,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: null);
        }

        /// <summary>
        /// Opens the template upload window; it has no close confirmation and no callbacks back
        /// into the factory.
        /// </summary>
        public void CreateReceptionStreamTemplateUploadWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.ReceptionStreamTemplateUpload,
                name: "Reception Stream Template Upload",
                fnCreateViewModel: _ => new ReceptionStreamUploadTemplateViewModel(
                    _serviceProvider.ReceptionStreamService
                ),
                width: 500,
                height: 250,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual,
                windowTitleBrush: null,
                titleForegroundBrush: null,
                windowBackgroundBrush: null,
                iconsBrush: null,
                borderShadowBrush: null);

        /// <summary>
        /// Opens the content management window after closing the entities window;
        /// CreateReceptionStreamManageEntities does the reverse, so at most one of the two is
        /// tracked at a time.
        /// </summary>
        public void CreateReceptionStreamContentReview(bool hasCardSelected)
        {
            _TryCloseWindow(Constants.WindowType.ReceptionStreamManageEntities);

            const Constants.WindowType windowType = Constants.WindowType.ReceptionStreamContentReview;

            _CreateContentReviewWindow(
                windowType: windowType,
                title: "Manage content",
                fnCreateViewModel: tracker =>
                {
                    // Callbacks for the view model: selecting a reason looks it up and opens its
                    // card, selecting a historic entry opens the given card directly, and
                    // deleting, closing the card and moving away from an edited card go through
                    // prompts tied to this window's tracker.
                    var receptionStreamServices = _serviceProvider.ReceptionStreamService;
                    return new ReceptionStreamManagementViewModel(
                        schedulerProvider: _schedulerProvider,
                        systemCalls: _serviceProvider.SystemCalls,
                        receptionStreamService: receptionStreamServices,
                        settingsService: _serviceProvider.SettingsService,
                        onSelectReason: r =>
                        {
                            var result = receptionStreamServices.GetReasonForCalling(r);

                            // An id that no longer resolves to a reason opens nothing and records
                            // no analytics.
                            if (result == null)
                            {
                                return;
                            }

                            AnalyticsTracker.Content(DesktopAnalytics.Tracker).TrackPreviewedCard(result.Reason);
                            _CreateReasonWindowWithResult(result);
                        },
                        r =>
                        {
                            AnalyticsTracker.Content(DesktopAnalytics.Tracker).TrackPreviewedHistoricCard(r.Reason);
                            _CreateReasonWindowWithResult(r);
                        },
                        async cardTitle => await _ConfirmDeleteCard(cardTitle, tracker, windowType),
                        () => _TryCloseWindow(Constants.WindowType.Reason),
                        async (cardTitle) => await _ConfirmMoveAwayFromSelectedCard(cardTitle, tracker, windowType),
                        hasCardSelected
                    );
                },
                hasCardSelected);
        }

        /// <summary>
        /// Opens the entity management window after closing the content review window. It shares
        /// the content review placement and close prompt with no card selected, so it starts 900
        /// wide.
        /// </summary>
        public void CreateReceptionStreamManageEntities()
        {
            _TryCloseWindow(Constants.WindowType.ReceptionStreamContentReview);

            const Constants.WindowType windowType = Constants.WindowType.ReceptionStreamManageEntities;

            _CreateContentReviewWindow(
                windowType: windowType,
                title: "Manage content Users",
                fnCreateViewModel: _ => new EntityManagementViewModel(
                _schedulerProvider,
                    receptionStreamService: _serviceProvider.ReceptionStreamService
                    ),
                hasCardSelected: false);
        }

        /// <summary>
        /// With the ContentEditor feature the edit happens in the content management window;
        /// without it a feedback window opens pre-filled with the reason and the word "content" for
        /// a user-created reason or "edit" otherwise. A null reason becomes an empty string in the
        /// feedback text.
        /// </summary>
        public async Task UserSuggestedEdit(ReasonForCalling reasonForCalling, bool isUserCreated)
        {
            if (_serviceProvider.SettingsService.GetAppSettings().IsFeatureEnabled(FeatureName.ContentEditor))
            {
                await _UserSuggestedEdit(reasonForCalling, isUserCreated);
            }
            else
            {
                var context = isUserCreated
                    ? "content"
                    : "edit";

                _CreateReasonFeedbackWindow(reasonForCalling?.Reason ?? string.Empty, context);
            }
        }

        /// <summary>
        /// Prompt used by the content windows: it asks only while ReceptionStreamService reports
        /// local edits, with buttons Discard changes and the default Cancel, focus on Cancel.
        /// </summary>
        private WindowCloseOptions _CreateContentDiscardOptions() =>
            WindowCloseOptions.CreateDouble(
                shouldConfirmClose: () => _serviceProvider.ReceptionStreamService.UserHasLocalEdits(),
                title: "Unsaved changes",
                message: "Your changes to the content are not saved. Close and discard them?",
                affirmativeButtonText: "Discard changes");

        /// <summary>
        /// Shared builder for the two content management windows. They open left of the main
        /// window, top-aligned, 500 high and 900 wide, or 535 wide with a card selected: with the
        /// main window at Left 1200 and a card selected, the window spans 665 to 1200. Closing
        /// prompts to discard local edits, proceeds on Discard changes, and onClose then calls
        /// DiscardLocalChanges.
        /// </summary>
        private void _CreateContentReviewWindow<T>(
            Constants.WindowType windowType,
            string title,
            Func<WindowCloseTracker, T> fnCreateViewModel,
            bool hasCardSelected) where T : ViewModelBase
        {
            const int windowWidth = 900;
            const int windowHeight = 500;
            WindowHelper windowHelper;

            // The width only applies when the window is created; restoring an existing window
            // ignores the helper, so an open window keeps its current width whatever
            // hasCardSelected says.
            var startWidth = hasCardSelected ? 535 : windowWidth;

            windowHelper = WindowHelper.LoadFromInputs(
                    _serviceProvider.SystemParameters,
                    _mainWindow.Top,
                    _mainWindow.Left - startWidth,
                    windowHeight,
                    startWidth,
                    30);
            var receptionStreamService = _serviceProvider.ReceptionStreamService;
            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: title,
                fnCreateViewModel: fnCreateViewModel,
                windowHelper: windowHelper,
                onClose: () => receptionStreamService.DiscardLocalChanges(),
                windowCloseHandler: new WindowCloseHandler(
                    fnGetCloseOptions: _CreateContentDiscardOptions,
                    closeWindowResult: MessageDialogResult.Affirmative),
                canMinimise: true,
                canMaximise: true,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                windowStartupLocation: WindowStartupLocation.Manual);
        }

        /// <summary>
        /// Any open card window is closed before the new reason is handled.
        /// </summary>
        public void CreateReasonWindow(
            ReasonForCalling reasonForCalling,
            bool isUserCreated)
        {
            _CreateReasonWindow(reasonForCalling, isUserCreated);
        }

        /// <summary>
        /// Opens a card chosen in the management window, always as an existing, not user-created,
        /// reason.
        /// </summary>
        private void _CreateReasonWindowWithResult(
            ReasonForCalling reasonForCalling)
        {
            _CreateReasonWindow(reasonForCalling, isUserCreated: false);
        }

        /// <summary>
        /// Always shows the prompt, since shouldConfirmClose returns true, and reports true only
        /// for the Delete Card button; a prompt requested after the window has closed answers
        /// Canceled, which counts as not deleting.
        /// </summary>
        private async Task<bool> _ConfirmDeleteCard(string cardTitle, WindowCloseTracker tracker, Constants.WindowType windowType)
        {
            var closeOptions = WindowCloseOptions.CreateDouble(
                shouldConfirmClose: () => true,
                title: $"Delete '{cardTitle}'",
                message: $"Are you sure you want to delete card '{cardTitle}'?",
                affirmativeButtonText: "Delete Card");

            var result = await _CreateDialogForCloseOptions(closeOptions, tracker, windowType);
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Maps the three-way prompt for an edited card: Save, which is Affirmative and focused by
        /// default, saves; Discard, which is Negative, discards; and Canceled cancels the move.
        /// Canceled is also what EmptyDialogService returns when this window is no longer tracked.
        /// </summary>
        private async Task<MoveAwayResult> _ConfirmMoveAwayFromSelectedCard(string cardTitle, WindowCloseTracker tracker, Constants.WindowType windowType)
        {
            var closeOptions = WindowCloseOptions.CreateDouble(
                shouldConfirmClose: () => true,
                title: $"Changes to '{cardTitle}'",
                message: $"You are about to lose changes to '{cardTitle}'?",
                affirmativeButtonText: "Save",
                negativeButtonText: "Discard",
                defaultFocus: MessageDialogResult.Affirmative);

            var result = await _CreateDialogForCloseOptions(closeOptions, tracker, windowType);

            switch (result)
            {
                case MessageDialogResult.Negative:
                    return MoveAwayResult.DiscardChanges;
                case MessageDialogResult.Affirmative:
                    return MoveAwayResult.SaveChanges;
                case MessageDialogResult.Canceled:
                    return MoveAwayResult.Cancel;
                default:
                    // Any other result lies outside the AffirmativeAndNegative style this prompt
                    // uses and is rejected with an exception.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shows one card at a time: the current card window is closed first, because
        /// _CreateWindowOrBringIntoView would otherwise restore the old card instead of showing
        /// this one. User-created reasons go to UserSuggestedEdit, whose task is started without
        /// being awaited.
        /// </summary>
        private void _CreateReasonWindow(
            ReasonForCalling reasonForCalling,
            bool isUserCreated)
        {
            _TryCloseWindow(Constants.WindowType.Reason);

            if (isUserCreated)
            {
                UserSuggestedEdit(reasonForCalling, true);
            }
            else
            {
                _CreateWindowOrBringIntoView(
                    windowType: Constants.WindowType.Reason,
                    name: "Reason for calling",
                    fnCreateViewModel: _ =>
                    {
                        // Recorded inside the view-model factory, so the opened-card event is
                        // tracked only when a new card window is actually built.
                        AnalyticsTracker.Content(DesktopAnalytics.Tracker).TrackOpenedCard(reasonForCalling.Reason);

                        // Suggesting an edit from the card goes back through UserSuggestedEdit as
                        // an existing reason.
                        return new CardViewModel(reasonForCalling, dto => UserSuggestedEdit(dto, false), false);
                    },
                    width: 300,
                    height: 280,
                    canMinimise: false,
                    canMaximise: false,
                    canResize: true,
                    showTitleBar: false,
                    showCloseButton: true,
                    topMost: true,
                    activateWindow: true,
                    sizeToContent: SizeToContent.Height,
                    popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);

                // With SizeToContent.Height the card grows with its text, so its height is capped
                // to stop 50 units above the bottom of the virtual screen.
                _SetWindowMaxHeightToScreenWithBuffer(_GetWindow(Constants.WindowType.Reason), buffer: 50);
            }
        }

        /// <summary>
        /// Opens or restores the management window with the card-selected layout, then either
        /// creates a new reason named after the given one, or "New Reason", or selects the existing
        /// reason in the list. A missing management model or a null existing reason ends the method
        /// with no change.
        /// </summary>
        private async Task _UserSuggestedEdit(ReasonForCalling reasonForCalling, bool isUserCreated)
        {
            CreateReceptionStreamContentReview(hasCardSelected: true);

            var model = _GetModelFromWindow<ReceptionStreamManagementViewModel>(Constants.WindowType.ReceptionStreamContentReview, logIfNotFound: true);

            if (model == null)
            {
                return;
            }

            if (isUserCreated)
            {
                await model.CreateReason(
                    reasonForCalling?.Reason ?? "New Reason");
            }
            else
            {
                if (reasonForCalling == default(ReasonForCalling))
                {
                    return;
                }

                // The list may not hold the reason yet when the window has just opened, so the
                // lookup by Id is retried for up to 10 attempts within 30 seconds; once found, the
                // item is selected and focused and the loop ends.
                await _serviceProvider.SystemCalls.TryPerformOnLoopFor(
                    fnIsComplete: async () =>
                    {
                        var item = model.Items.FirstOrDefault(x => x.Key == reasonForCalling.Id);

                        if (item == default(ReceptionStreamListItem))
                        {
                            return false;
                        }

                        await model.SelectItemAndFocus(item, true);

                        return true;
                    },
                    totalWait: TimeSpan.FromSeconds(30),
                    loops: 10);
            }
        }

        /// <summary>
        /// Builds text such as "Reason: Back pain\n\nSuggested edit:\n&lt;Please suggest edit
        /// here&gt;\n" and opens a 400 × 350 feedback window just left of the card window, or of
        /// the main window when no card is open. It uses its own type, separate from general
        /// feedback, so both can be open together.
        /// </summary>
        private void _CreateReasonFeedbackWindow(
            string reason,
            string context)
        {
            var message = $"Reason: {reason}\n\nSuggested {context}:" +
                $"\n<Please suggest {context} here>\n";

            var mainWindow = _GetWindow(WindowType.Reason) ?? _mainWindow;
            var helper = _BuildWindowHelperLeftOfWindow(mainWindow, _dictationWidth, 350);

            _CreateFeedbackWindow(Constants.WindowType.FeedbackReceptionContent, message, helper);
        }

        /// <summary>
        /// Opens the external email window, or restores it and resets its draft to the given
        /// recipient, template and triage answers.
        /// </summary>
        public void OpenExternalEmail(
            IEmailable initialRecipient = null,
            UseCase? initialUseCase = null,
            PatientTriageRequestDetailsWrapper triageAnswers = null)
        {
            const Constants.WindowType windowType = Constants.WindowType.ExternalEmail;

            // Read on each call, but a restored window keeps its view model and title, so a mode
            // change reaches only a newly created window.
            var appSettings = _serviceProvider.SettingsService.GetAppSettings();
            // Read-only wins over read-and-reply. With neither flag set the window allows full
            // editing.
            var interactionMode = appSettings.IsFeatureEnabled(FeatureName.SolvelinDesktopReadOnly)
                ? ExternalEmailHostViewModel.SolvelinInteractionMode.ReadOnly
                : appSettings.IsFeatureEnabled(FeatureName.SolvelinDesktopReadAndReplyOnly)
                    ? ExternalEmailHostViewModel.SolvelinInteractionMode.ReadAndReplyOnly
                    : ExternalEmailHostViewModel.SolvelinInteractionMode.Normal;

            var identityProvider = _serviceProvider.IdentityService;

            string windowTitle = $"Solvelin{(interactionMode != ExternalEmailHostViewModel.SolvelinInteractionMode.Normal ? " (read-only)" : "")}";

            // Read-only modes never get a pre-filled recipient, and the cleared
            // value also reaches the brought-into-view reset below.
            if (interactionMode != ExternalEmailHostViewModel.SolvelinInteractionMode.Normal)
            {
                initialRecipient = null;
            }

            // fnGetDialogService resolves the window when a dialog is needed, not when the model
            // is built, so a dialog asked for after closing gets EmptyDialogService.
            // fnSearchForPatient opens its own finder type, passes only the suggested-patient flag
            // to the model's callback and returns the chosen patient, or null.
            _CreateWindowOrBringIntoView(
                    windowType: windowType,
                    name: windowTitle,
                    fnCreateViewModel: tracker => new ExternalEmailHostViewModel(
                        _schedulerProvider,
                        _GetPrincipalSystemType(),
                        _serviceProvider.ExternalEmailService,
                        _serviceProvider.ClinicalSystemService,
                        _serviceProvider.ChainWebAppService,
                        _serviceProvider.SystemCalls,
                        _serviceProvider.UriOpenerService,
                        _serviceProvider.SettingsService,
                        _serviceProvider.AttachmentService,
                        _serviceProvider.RecordViewService,
                        _serviceProvider.SecureEmailAddressValidator,
                        _serviceProvider.ClinicianMessagingDomainValidator,
                        _serviceProvider.PatientWorkflowWindowTracker,
                        _serviceProvider.SubjectParser,
                        _serviceProvider.FuzzySearchService,
                        _serviceProvider.LocalPersistence,
                        _serviceProvider.ContactSearchService,
                        fnGetDialogService: () => _CreateDialogServiceForWindowType(tracker, windowType),
                        fnSearchForPatient: async (onSelect) =>
                            await _SelectPatientThreadPatient(Constants.WindowType.ExternalEmailPatientSelector,
                                "Solvelin - Patient Finder",
                                string.Empty,
                                (_, selectedSuggestedPatient) => onSelect(selectedSuggestedPatient)),
                        fnOpenInPrincipalSystem: _PerformOpenInPrincipalSystem,
                        fnOpenDirectory: () => OpenUnifiedDirectory(_serviceProvider.WebViewUrlProviderFactory.GetDirectoryUrlProvider(null)),
                        openFeedbackWindow: CreateFeedbackWindow,
                        userIdentity: identityProvider.GetUser(),
                        initialRecipient: initialRecipient,
                        initialUseCase: initialUseCase,
                        triageAnswers: triageAnswers,
                        workspaceName: identityProvider.GetOrganisation()?.Name,
                        fnOpenReadOnlyInfoWindow: _serviceProvider.UriOpenerService.OpenSolvelinReadOnlyInformationPage,
                        interactionMode: interactionMode),
                    width: 1000,
                    height: 800,
                    canMinimise: true,
                    canMaximise: true,
                    canResize: true,
                    showTitleBar: true,
                    showCloseButton: true,
                    topMost: false,
                    activateWindow: true,
                    sizeToContent: SizeToContent.Manual,
                    popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                    windowTitleBrush: BrushesHelper.GreyScale.Zinc,
                    titleForegroundBrush: BrushesHelper.GreyScale.White,
                    windowBackgroundBrush: null,
                    iconsBrush: BrushesHelper.GreyScale.White,
                    borderShadowBrush: BrushesHelper.GreyScale.Night,
                    titleShadowThickness: 1,
                    fnOnWindowBroughtIntoView: async model =>
                    {
                        // The resets run one after another in this order, each awaited; in a
                        // read-only mode the recipient passed here is null because it was cleared
                        // above.
                        await model.ResetComposeWindowForNewRecipient(initialRecipient);
                        await model.ResetComposeWindowForNewTemplate(initialUseCase);
                        await model.ResetComposeWindowForTriageForm(triageAnswers);
                    });
        }

        /// <summary>
        /// Records the analytics event, then switches the clinical system to the patient on a
        /// background task and returns that task to the caller.
        /// </summary>
        protected Task _PerformOpenInPrincipalSystem(PatientIdentity patientIdentity)
        {
            AnalyticsTracker.Email(DesktopAnalytics.Tracker).TrackOpenedPatientInPrincipalSystem();
            return _serviceProvider.SystemCalls.TaskRun(() => _serviceProvider.ClinicalSystemService.SwapPatientInSystemProvider(patientIdentity));
        }

        /// <summary>
        /// Opens the login window centred on screen and on top. The machine identifier is read once
        /// before the view model is built, and the model can toggle its own window's TopMost
        /// through _SetTopMostOnWindow.
        /// </summary>
        public void CreateLoginOrRegisterWindow()
        {
            var workstationIdentifier = _serviceProvider.SystemCalls.GetMachineIdentifierSafe();
            var windowType = Constants.WindowType.LogIn;

            _CreateWindowOrBringIntoView(windowType: windowType,
                        name: "valviRel Desktop",
                        fnCreateViewModel: _ => new LoginOrRegisterViewModel(
                            _serviceProvider.LoginService,
                            _serviceProvider.UriOpenerService,
                            (topMost) => _SetTopMostOnWindow(windowType, topMost), workstationIdentifier),
                        width: 625,
                        height: 625,
                        canMinimise: true,
                        canMaximise: false,
                        canResize: true,
                        showTitleBar: true,
                        showCloseButton: true,
                        topMost: true,
                        activateWindow: true,
                        sizeToContent: SizeToContent.Manual,
                        popoutWindowStartupLocation: PopoutWindowStartupLocation.Center);
        }

        /// <summary>
        /// Makes sure a login window exists before forwarding the magic-link status; if creation
        /// failed, the model lookup logs an error and the status is dropped.
        /// </summary>
        public void UpdateLoginWindowStatus(MagicLinkStatus magicLinkStatus)
        {
            if (_GetWindow(WindowType.LogIn) == null)
            {
                CreateLoginOrRegisterWindow();
            }

            _GetModelFromWindow<LoginOrRegisterViewModel>(WindowType.LogIn, logIfNotFound: true)
                ?.Login
                .UpdateFromMagicLinkStatus(magicLinkStatus);
        }

        /// <summary>
        /// The short confirmation popup appears only when a login window was tracked and a close
        /// was requested.
        /// </summary>
        public void CloseLoginWindow()
        {
            if (_TryCloseWindow(WindowType.LogIn))
            {
                _DisplayLoginConfirmationDialog();
            }
        }

        /// <summary>
        /// Opens the organisation list; picking an entry runs _SelectOrganisation. The switcher
        /// type is not organisation-linked, so it survives the closes that the selection triggers.
        /// </summary>
        public void OpenOrganisationSwitcher()
        {
            _CreateWindowOrBringIntoView(
                windowType: WindowType.OrganisationSwitcher,
                name: "Organisation Switcher",
                fnCreateViewModel: _ => new OrganisationSelectionViewModel(
                    _schedulerProvider,
                    _serviceProvider.OrganisationMembershipProvider.GetObservableOrganisations(),
                    _SelectOrganisation),
                width: _dictationWidth,
                height: 600,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.WidthAndHeight,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);
        }

        /// <summary>
        /// Closes every organisation-linked window without prompts before loading, then returns an
        /// observable that runs _PerformOrgLoad on the thread pool and reports its progress. The
        /// unified inbox and the switcher are among the windows kept open.
        /// </summary>
        private IObservable<OrganisationLoadStatus> _SelectOrganisation(ValviRelOrganisation org)
        {
            CloseOpenOrganisationLinkedWindows();
            return ObservableHelpers.CreateAsync<OrganisationLoadStatus>(_schedulerProvider.ThreadPool, obs => _PerformOrgLoad(obs, org), true);
        }

        /// <summary>
        /// Reports progress in three stages, each bounded by a timeout: connect to the chosen
        /// organisation within 20 s, wait up to 10 s for an identity status for that organisation
        /// id that has a value, and wait up to 30 s for the inbox summary. Loaded is emitted after
        /// the last stage returns.
        /// </summary>
        private async Task _PerformOrgLoad(IObserver<OrganisationLoadStatus> obs, ValviRelOrganisation org)
        {
            obs.OnNext(OrganisationLoadStatus.Loading("Connecting to Organisation..."));
            await _serviceProvider.PrincipalSystemSyncService.ManuallyConnectToOrganisationAsync(org, TimeSpan.FromSeconds(20));

            obs.OnNext(OrganisationLoadStatus.Loading("Loading Organisation details..."));
            await _serviceProvider.IdentityService.GetObservableOrganisationStatus(true).Where(x => x.OrgId == org.Id && x.Status.HasValue).TakeFirstWithTimeout(TimeSpan.FromSeconds(10), _schedulerProvider.ThreadPool);

            obs.OnNext(OrganisationLoadStatus.Loading("Loading Organisation Inbox..."));
            await _serviceProvider.PatientThreadService.TryWaitForSummaryLoadAsync(TimeSpan.FromSeconds(30));

            obs.OnNext(OrganisationLoadStatus.Loaded);
        }

        /// <summary>
        /// Shows a small connection confirmation with no title bar or close button. With a local
        /// system connection it closes itself after 30 seconds; without one Disposable.Empty is
        /// passed and it stays until the view model closes it. The view model holds the timer
        /// subscription and can dispose it to stop the automatic close.
        /// </summary>
        public void ShowOrganisationConnectedWindow(ConnectedOrganisation organisation)
        {
            const WindowType windowType = WindowType.OrganisationConfirmation;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Organisation Connection",
                fnCreateViewModel: _ =>
                {
                    var closeWindow = organisation.HasLocalSystemConnection
                        ? _CloseWindowAfter(windowType, TimeSpan.FromSeconds(30))
                        : Disposable.Empty;

                    return new OrganisationConfirmationViewModel(organisation, () => _TryCloseWindow(windowType), closeWindow);
                },
                width: 300,
                height: 110,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: false,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.WidthAndHeight,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);
        }

        /// <summary>
        /// Shows a 150-wide authentication confirmation that closes itself two seconds after its
        /// view model is built.
        /// </summary>
        private void _DisplayLoginConfirmationDialog()
        {
            const WindowType windowType = WindowType.LoginConfirmation;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Authentication Confirmation",
                fnCreateViewModel: _ =>
                {
                    var closeWindow = _CloseWindowAfter(windowType, TimeSpan.FromSeconds(2));
                    return new LoginConfirmationViewModel(closeWindow);
                },
                width: 150,
                height: 50,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: false,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);
        }

        /// <summary>
        /// Starts a timer on the thread pool and moves the close onto the dispatcher, because WPF
        /// windows must be closed from their UI thread. Disposing the returned subscription before
        /// it fires cancels the close; firing after the window is gone does nothing, as
        /// _TryCloseWindow finds no entry.
        /// </summary>
        private IDisposable _CloseWindowAfter(WindowType windowType, TimeSpan span)
        {
#pragma warning disable RCS1047 // Non-asynchronous method name should not end with 'Async'.
            IDisposable _CloseWindow() => Observable
                .Timer(span, _schedulerProvider.ThreadPool)
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(_ => _TryCloseWindow(windowType));
#pragma warning restore RCS1047 // Non-asynchronous method name should not end with 'Async'.

            return _CloseWindow();
        }

        /// <summary>
        /// Shows the browser update prompt; fnRestart comes from the caller and the close callback
        /// closes the window tracked for this type.
        /// </summary>
        public void ShowBrowserUpdateNotificationWindow(Action fnRestart) =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.BrowserUpdateNotification,
                name: "Browser Update",
                fnCreateViewModel: _ => new BrowserUpdateNotificationViewModel(
                    fnRestart,
                    () => _TryCloseWindow(WindowType.BrowserUpdateNotification)),
                width: 320,
                height: 180,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: true,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.WidthAndHeight,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);

        /// <summary>
        /// Closes every tracked window without close prompts, then shows the unsupported-version
        /// message, so no other popout stays open beside it.
        /// </summary>
        public void CreateUnsuportedChainVersionWindow(UnsuportedVersionType type)
        {
            _PerformCloseWithIgnoredDialogs(_ => true);
            _CreateUnsuportedChainVersionWindow(type);
        }

        /// <summary>
        /// Builds the unsupported-version window without closing others, which the UI browser uses
        /// to preview it. Each UnsuportedVersionType picks its own view-model factory and any other
        /// value throws.
        /// </summary>
        private void _CreateUnsuportedChainVersionWindow(UnsuportedVersionType type)
        {
            _CreateWindowOrBringIntoView(
                 windowType: WindowType.UnsupportedChainVersion,
                 name: "Unsupported valviRel Desktop Version",
                 _ =>
                 {
                     switch (type)
                     {
                         case UnsuportedVersionType.InvalidChainVersion:
                             return UnsupportedChainVersionViewModel.CreateChainInvalid(_serviceProvider.UriOpenerService, _serviceProvider.ApiConstants);
                         case UnsuportedVersionType.UnsupportedFrameworkVersion:
                             return UnsupportedChainVersionViewModel.CreateFrameworkInvalid(_serviceProvider.UriOpenerService, _serviceProvider.ApiConstants);
                         default:
                             throw new ArgumentOutOfRangeException(nameof(type), type, null);
                     }
                 },
                 width: 500,
                 height: 300,
                 canMinimise: false,
                 canMaximise: false,
                 canResize: true,
                 showTitleBar: false,
                 showCloseButton: true,
                 topMost: true,
                 activateWindow: true,
                 sizeToContent: SizeToContent.Height,
                 popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual);
        }

        /// <summary>
        /// Closes the inactive-user window when shouldOpen is false; otherwise opens it naming the
        /// user by email, then full name, then "&lt;unknown&gt;", and the organisation by name or
        /// "&lt;unknown&gt;".
        /// </summary>
        public void HandleUserNotActiveInOrganisationWindow(bool shouldOpen, UserIdentity user, OrganisationIdentity organisation)
        {
            if (!shouldOpen)
            {
                _TryCloseWindow(WindowType.InactiveInOrganisation);
                return;
            }

            _CreateUserInactiveInOrganisationWindow(
                userAccountName: user?.Email ?? user?.FullName ?? "<unknown>",
                organisationName: organisation?.Name ?? "<unknown>"
            );
        }

        private void _CreateUserInactiveInOrganisationWindow(string userAccountName, string organisationName)
        {
            _CreateWindowOrBringIntoView(
                windowType: WindowType.InactiveInOrganisation,
                name: "Inactive in Organisation",
                _ => new InactiveUserInOrganisationViewModel(
                    _serviceProvider.UriOpenerService,
                    userAccountName,
                    organisationName),
                width: 500,
                height: 300,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: true,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual);
        }

        /// <summary>
        /// Closes the join prompt when prompting is off, the organisation is null or it has no
        /// local system connection. Otherwise it opens naming the user by full name first, then
        /// email, the reverse order of the inactive-user window.
        /// </summary>
        public void HandlePromptUserToJoinWorkspaceWindow(bool promptUserToJoinWorkspace, UserIdentity user, PrincipleSystemBasicOrganisation principleSystemBasicOrganisation)
        {
            if (!promptUserToJoinWorkspace || principleSystemBasicOrganisation == null || !principleSystemBasicOrganisation.HasLocalSystemConnection)
            {
                _TryCloseWindow(WindowType.PromptUserToJoinWorkspace);
                return;
            }

            _CreatePromptUserToJoinWorkspaceWindow(
                userAccountName: user?.FullName ?? user?.Email ?? "<unknown>",
                organisationName: principleSystemBasicOrganisation.OrganisationName,
                nationalCode: principleSystemBasicOrganisation.NationalCode
            );
        }

        /// <summary>
        /// The view model's action opens the join page for the organisation's national code through
        /// ChainWebAppService.
        /// </summary>
        private void _CreatePromptUserToJoinWorkspaceWindow(string userAccountName, string organisationName, string nationalCode)
        {
            _CreateWindowOrBringIntoView(
                windowType: WindowType.PromptUserToJoinWorkspace,
                name: "Prompt User To Join Workspace",
                _ => new PromptUserToJoinWorkspaceViewModel(
                        () => _serviceProvider.ChainWebAppService.OpenPromptUserToJoinWorkspace(nationalCode: nationalCode),
                        userAccountName,
                        organisationName),
                width: 500,
                height: 300,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: true,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual);
        }

        /// <summary>
        /// The EMAS help and troubleshooting guides share WindowType.GuideSteps, so opening one
        /// while the other is open restores the existing window with its original title and
        /// content.
        /// </summary>
        public void LaunchEmasHelpWindow()
        {
            _CreateWelcomeWindowWith(WelcomeViewDisplaySettings.EMASHelp, "Setup EMAS Manager", WindowType.GuideSteps);
        }

        public void LaunchToubleshooting()
        {
            _CreateWelcomeWindowWith(WelcomeViewDisplaySettings.Troubleshooting, "Troubleshooting", WindowType.GuideSteps);
        }

        /// <summary>
        /// The first-run guide uses its own WelcomeGuide type, so it can be open beside a
        /// GuideSteps window.
        /// </summary>
        public void CreateWelcomeWindow(bool showRegistrationWindow, bool showDisclaimer)
        {
            var displaySettings = WelcomeViewDisplaySettings.FromSettings(showRegistrationWindow, showDisclaimer);
            _CreateWelcomeWindowWith(displaySettings, "valviRel Desktop", WindowType.WelcomeGuide);
        }

        /// <summary>
        /// The suggested organisation CDB is created lazily with isThreadSafe set: the stored
        /// setting is used when present, and the process or config detector is tried only when it
        /// is null, at the first request from the view model.
        /// </summary>
        private void _CreateWelcomeWindowWith(WelcomeViewDisplaySettings displaySettings, string title, WindowType windowType)
        {
            var settingsService = _serviceProvider.SettingsService;
            var lazySuggestedOrgCdb =
                LazyHelper.Create(
                    fnCreate: () =>
                        settingsService.GetAppSettings().OrganisationCDB ??
                        _altatecCdbDetector.TryDetectAltatecCdbFromProcessWindowOrConfig(),
                    isThreadSafe: true);

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: title,
                _ => new WelcomeViewModel(
                    _schedulerProvider,
                    settingsService,
                    _serviceProvider.ClinicalSystemService,
                    _serviceProvider.UriOpenerService,
                    lazySuggestedOrgCdb,
                    () => _TryCloseWindow(windowType),
                    Actions.Empty<bool>,
                    displaySettings),
                width: 500,
                height: 650,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.Manual,
                windowTitleBrush: BrushesHelper.AccentColourBrush,
                titleForegroundBrush: BrushesHelper.GreyScale.White);
        }

        /// <summary>
        /// Opens the About window, placed 5 units below the main window since no startup location
        /// is passed.
        /// </summary>
        public void CreateAboutWindow(Action upgradeChain) =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.About,
                name: "About",
                _ =>
                {
                    // Updater versions for the user-local and machine install locations are read
                    // when the view model is built and passed as strings, or null when a location
                    // reports no version.
                    var updaters = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_serviceProvider.SystemCalls);
                    // Further callbacks close every other window without prompts, test login by
                    // checking the user has an Id, and open dictation with the dictation URL
                    // provider.
                    return new AboutViewModel(
                        _schedulerProvider,
                        _serviceProvider.StartupUpdater,
                        _serviceProvider.SettingsService,
                        _serviceProvider.ClinicalSystemService,
                        _appInfo,
                        _serviceProvider.ApiConstants.WebServerUrl,
                        updaters.GetVersionForLocation(InstallLocation.UserLocal)?.Version?.ToString(),
                        updaters.GetVersionForLocation(InstallLocation.Machine)?.Version?.ToString(),
                        _GetPrincipalSystemType() == PrincipalSystemType.Altatec,
                        url => _serviceProvider.UriOpenerService.Open(url),
                        upgradeChain,
                        _serviceProvider.DiagnosticService.SendDiagnosticData,
                        _CreateDisclaimerWindow,
                        dto =>
                        {
                            // Opening machine details closes About, so the two are not shown
                            // together.
                            CreateMachineDetailsWindow(dto);
                            _TryCloseWindow(WindowType.About);
                        },
                        () => _PerformCloseWithIgnoredDialogs(x => x != WindowType.About),
                        () => _serviceProvider.IdentityService.GetUser().Id != null,
                        () => OpenDictation(_serviceProvider.WebViewUrlProviderFactory.GetDictationUrlProvider()));
                },
                width: 525,
                height: 500,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Height);

        /// <summary>
        /// Opens the disclaimer from About, with an empty bool action and no callbacks back into
        /// the factory.
        /// </summary>
        private void _CreateDisclaimerWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.Disclaimer,
                name: "Disclaimer",
                _ => new DisclaimerViewModel(
                    _serviceProvider.UriOpenerService,
                    Actions.Empty<bool>,
                    false,
                    false),
                width: 350,
                height: 500,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Height);

        /// <summary>
        /// Opens settings; goToLauncher starts the launcher executable, and after creation the
        /// height is capped to the screen as for the card window.
        /// </summary>
        public void CreateSettingsWindow(Action<RestartMode> fnRestartChain)
        {
            const WindowType windowType = WindowType.Settings;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Settings",
                fnCreateViewModel: _ => new SettingsViewModel(
                    _schedulerProvider,
                    settingsService: _serviceProvider.SettingsService,
                    goToLauncher: () => _serviceProvider.SystemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", null),
                    fnRestartChain: fnRestartChain),
                width: 350,
                height: 500,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Height);

            // Runs for a restored window too, recomputing the cap from its current Top.
            _SetWindowMaxHeightToScreenWithBuffer(_GetWindow(windowType), buffer: 50);
        }

        /// <summary>
        /// The empty name leaves the title text blank; the view model closes its own window through
        /// closeWindow.
        /// </summary>
        public void CreateMachineDetailsWindow(MachineDetails existingMachineDetails)
        {
            const WindowType windowType = WindowType.MachineDetails;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: string.Empty,
                fnCreateViewModel: _ => new MachineDetailsViewModel(
                    existingMachineDetails,
                    _serviceProvider.SettingsService,
                    closeWindow: () => _TryCloseWindow(windowType)),
                width: _dictationWidth,
                height: 375,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);
        }

        public void CreateAltatecMockPatientManagerWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.AltatecMockPatientManager,
                name: "ALTATEC Mock Patient Manager",
                _ => new AltatecMockPatientManagerViewModel(_schedulerProvider, _serviceProvider.ClinicalSystemService),
                width: 600,
                height: 800,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);

        /// <summary>
        /// Opens a window whose hooks preview other popups with sample data: the invalid-version
        /// window, the inactive-user window and the connected-organisation window.
        /// </summary>
        public void CreateUiBrowserWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.UiBrowser,
                name: "UI Browser",
                _ => new UiBrowserViewModel(
                    _schedulerProvider,
                    showUnsupportChainInvalidWindow: () => _CreateUnsuportedChainVersionWindow(UnsuportedVersionType.InvalidChainVersion),
                    showUserInactiveInOrganisation: () => _CreateUserInactiveInOrganisationWindow("uibrowser@company.example", "UI Browser Test Practice"),
                    showOrgInState: () => ShowOrganisationConnectedWindow(new ConnectedOrganisation("Test Organisation", "A1234", "Dr Altatec User", true))),
                width: 800,
                height: 800,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);

        /// <summary>
        /// Selecting a tooltip closes the current Tooltips window before creating the new one,
        /// because an open window of that type would be restored with its old tooltip. This path
        /// calls _CreateToolTipsWindow directly, so the workflow-window check in
        /// TryCreateToolTipsWindow does not apply.
        /// </summary>
        public void CreateToolTipsBrowserWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.TooltipsBrowser,
                name: "ToolTips Browser",
                fnCreateViewModel: _ => new ToolTipsBrowserViewModel(
                    _schedulerProvider,
                    _serviceProvider.ToolTipsService.GetObservableAllToolTips(),
                    toolTip =>
                    {
                        _TryCloseWindow(WindowType.Tooltips);
                        _CreateToolTipsWindow(toolTip, "Tooltips", WindowType.Tooltips);
                    }),
                width: _dictationWidth,
                height: 800,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);

        /// <summary>
        /// The events view model receives the whole service provider.
        /// </summary>
        public void CreateLogsAndAnalyticsEventsBrowserWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.LogsAndAnalyticsEvents,
                name: "Logs & Analytics",
                _ => new EventsBrowserViewModel(_serviceProvider),
                width: 900,
                height: 800,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);

        public void CreateRecordViewDesktopWindow() =>
            _CreateWindowOrBringIntoView(
                windowType: WindowType.RecordView,
                name: "Record View",
                _ => new RecordViewWindowViewModel(_serviceProvider.RecordViewService, _serviceProvider.SettingsService, _serviceProvider.ChainWebAppService),
                width: _dictationWidth,
                height: 825,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual);

        /// <summary>
        /// Restores and activates an existing VOIP window and stops there; only when none is
        /// tracked is a new 220-wide window built, sized to its content height.
        /// </summary>
        public void OpenOrShowVoipWindow()
        {
            const WindowType windowType = WindowType.Voip;

            var windowBroughtIntoView = _TryBringWindowBackIntoView(windowType, true);

            if (windowBroughtIntoView)
            {
                return;
            }

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "VOIP",
                fnCreateViewModel: _ => new VoipViewModel(_schedulerProvider, _serviceProvider.ClinicalSystemService, _serviceProvider.ChainWebAppService, _serviceProvider.IdentityService),
                width: 220,
                height: 180,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: BrushesHelper.GreyScale.White,
                titleForegroundBrush: BrushesHelper.GreyScale.Night);
        }

        /// <summary>
        /// Public finder entry: the title is "&lt;prefix&gt; - Patient Finder", the initial query
        /// is empty, and it uses WindowType.PatientSelector, so a second request replaces a finder
        /// that is still open.
        /// </summary>
        public void CreatePatientSelectorWindow(
            Func<PatientInfo, bool, Task> onSelectedPatient,
            Action onCloseNoSelection,
            NoneSelectedReason? noneSelectedReason,
            Action fnResolveAction,
            string titlePrefix)
        {
            _CreatePatientSelectorWindow(
                windowType: WindowType.PatientSelector,
                title: $"{titlePrefix} - Patient Finder",
                onSelectedPatient: onSelectedPatient,
                onCloseNoSelection,
                noneSelectedReason,
                fnResolveAction,
                string.Empty);
        }

        /// <summary>
        /// Opens the inbox webview or restores it. hideWindow only affects a newly created window
        /// with the UnifiedInbox feature on, while maximiseWindow is applied afterwards to
        /// whichever inbox window is tracked.
        /// </summary>
        public void OpenUnifiedInbox(bool maximiseWindow = false, bool hideWindow = false)
        {
            var webviewUrlProvider = _serviceProvider.WebViewUrlProviderFactory.GetUnifiedInboxUrlProvider();

            // The notification window shares WindowType.PatientThreadNotification and is closed when the unified inbox
            // opens.
            _TryCloseWindow(WindowType.PatientThreadNotification);

            var windowType = WindowType.UnifiedInbox;
            // Read once here: the organisation dropdown is added to the title bar of a newly built
            // window only when the practice-group selector setting is on.
            var showOrgSelect = _serviceProvider.SettingsService.GetAppSettings().IsPracticeGroupOrgSelectorEnabled;
            _CreateWindowOrBringIntoView(
                        windowType: windowType,
                        name: "Inbox",
                        fnCreateViewModel: _ => new WebviewViewModel(
                            _serviceProvider.CookieStore,
                            _serviceProvider.WebView2InstallationVersion,
                            _serviceProvider.ApiConstants,
                            webviewUrlProvider,
                            () => _TryCloseWindow(windowType),
                            _serviceProvider.DesktopSchedulerProvider,
                            _serviceProvider.MessageProcessorFactory.CreateForInbox(),
                            () => _serviceProvider.OrganisationClient.CreateAutoRestartRoutine(HubRestartParams.PatientThreadOpen),
                            _serviceProvider.PatientWorkflowWindowTracker,
                            _serviceProvider.SystemCalls,
                            _serviceProvider.UriOpenerService,
                            _serviceProvider.ChainWebAppService,
                            _serviceProvider.SettingsService,
                            refreshPopOutWindow: () => OpenUnifiedInbox(),
                            memoryUsageLogger: _serviceProvider.MemoryUsageLogger,
                            webview2EnvironmentHandler: _serviceProvider.Webview2EnvironmentHandler),
                        width: _unifiedInboxWindowWidth,
                        height: _smsWindowHeight,
                        onClose: () => _serviceProvider.InboxOpenProvider.Update(false),
                        canMinimise: true,
                        canMaximise: true,
                        canResize: true,
                        showTitleBar: true,
                        showCloseButton: true,
                        topMost: false,
                        activateWindow: true,
                        sizeToContent: SizeToContent.Manual,
                        popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                        windowTitleBrush: null,
                        titleForegroundBrush: null,
                        windowBackgroundBrush: null,
                        iconsBrush: null,
                        borderShadowBrush: BrushesHelper.GreyScale.Silver,
                        titleShadowThickness: 1,
                        titleBarViewModel: showOrgSelect ? _CreateOrganisationDropdownSelectorViewModel(() => { }) : null,
                        fnOnWindowCreated: (w, vm) =>
                        {
                            // With the UnifiedInbox feature the inbox gets its own events service
                            // and may start hidden; otherwise it uses the hide-style events
                            // service and hideWindow is ignored.
                            if (_serviceProvider.SettingsService.GetAppSettings().IsFeatureEnabled(FeatureName.UnifiedInbox))
                            {
                                var events = new InboxWebViewWindowService(w);
                                events.RegisterWindowLifecycleEvents();
                                if (hideWindow)
                                {
                                    events.HideWindow();
                                }
                            }
                            else
                            {
                                var events = new HideWebViewWindowEventsService(w, vm);
                                events.RegisterWindowLifecycleEvents();
                            }
                        });

            // Applies to a restored window as well as a new one.
            if (maximiseWindow)
            {
                var window = _GetWindow(WindowType.UnifiedInbox);

                if (window != null)
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// When the inbox is already open it is restored and activated and fnIfOpen runs; otherwise
        /// the inbox is opened, and OpenUnifiedInbox closes the notification window at its start.
        /// </summary>
        private void _OpenUnifiedInboxOrNavigate(Action fnIfOpen)
        {
            if (_GetModelFromWindow<WebviewViewModel>(WindowType.UnifiedInbox, logIfNotFound: false) != null)
            {
                _TryBringWindowBackIntoView(WindowType.UnifiedInbox, true);
                fnIfOpen();
            }
            else
            {
                Log.Information($"[Click on notification] Open inbox");
                OpenUnifiedInbox();
            }
        }

        /// <summary>
        /// Title-bar dropdown for the inbox, fed by the organisation list and the patient thread
        /// summary; picking an entry goes through _SelectOrganisation like the switcher.
        /// </summary>
        private OrganisationDropdownSelectorViewModel _CreateOrganisationDropdownSelectorViewModel(Action fnOnComplete) =>
            new OrganisationDropdownSelectorViewModel(
                _schedulerProvider,
                _serviceProvider.OrganisationMembershipProvider.GetObservableOrganisations(),
                _serviceProvider.PatientThreadService.GetObservablePatientThreadSummary(),
                org => _SelectOrganisation(org),
                fnOnComplete);

        /// <summary>
        /// Opens or restores the SMS compose window, then calls onWindowOpened, sets the minimum
        /// size and selects the requested tab. If no window is tracked afterwards, creation failed
        /// and the method returns without calling onWindowOpened.
        /// </summary>
        public async Task OpenPatientThreadSMSOnly(PatientThreadPatient smsPatient, ActiveWorkflow tabSelection, Action onWindowOpened)
        {
            const WindowType windowType = WindowType.PatientThreadSMSOnly;

            // Options are built at close time from the currently selected thread, and the prompt
            // shows only when that thread has a draft SMS. The buttons are Continue editing, which
            // is Affirmative and focused, and Discard message, which is Negative;
            // closeWindowResult is Negative, so only discarding closes the window.
            WindowCloseHandler windowCloseHandler = new WindowCloseHandler(
                    fnGetCloseOptions: () =>
                    {
                        var viewModel = _GetModelFromWindow<PatientThreadMessagePatientHostViewModel>(
                            windowType,
                            logIfNotFound: true);

                        var ticket = viewModel?.SelectedThread;
                        return WindowCloseOptions.CreateDouble(
                            () => ticket != null && _serviceProvider.PatientThreadService.HasDraftSms(ticket.PatientIdentity),
                            "Are you sure you want to discard this message?",
                            "It looks like you've started writing a message but haven't sent it yet.\n\nDo you want to discard the message or continue editing it?",
                            "Continue editing",
                            "Discard message",
                            MessageDialogResult.Affirmative);
                    },
                    closeWindowResult: MessageDialogResult.Negative);

            // The dispatcher scheduler is read once and passed to every mark-read callback of this
            // window.
            var schedulerProviderDispatcher = _schedulerProvider.Dispatcher;

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Compose a message",
                fnCreateViewModel: tracker => new PatientThreadMessagePatientHostViewModel(
                    _schedulerProvider,
                    _serviceProvider,
                    () => _CreateDialogServiceForWindowType(tracker, windowType),
                    initialQuery => _SelectPatientThreadPatient(Constants.WindowType.PatientThreadPatientSelector, "Patient Thread - Patient Finder", initialQuery),
                    hasWrittenToRecord => _RequestCanDeleteAttachment(tracker, windowType, hasWrittenToRecord),
                    fnLaunchEditMachineDetails: CreateMachineDetailsWindow,
                    onMarkRead: identity => _PatientThreadOnMarkRead(schedulerProviderDispatcher, identity),
                    smsPatient,
                    fnOpenSolvelinWindow: (useCase, ptAnswers) => OpenExternalEmail(null, useCase, ptAnswers),
                    () => _TryCloseWindow(WindowType.PatientThreadSMSOnly)),
                width: _smsComposeWindowWidth,
                height: _smsComposeWindowHeight,
                canMinimise: true,
                canMaximise: true,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Manual,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                windowTitleBrush: BrushesHelper.GreyScale.Zinc,
                titleForegroundBrush: BrushesHelper.GreyScale.White,
                windowBackgroundBrush: null,
                iconsBrush: BrushesHelper.GreyScale.White,
                borderShadowBrush: BrushesHelper.GreyScale.Night,
                titleShadowThickness: 1,
                windowCloseHandler: windowCloseHandler);

            var window = _GetWindow(windowType);

            if (window == null)
            {
                return;
            }

            // Runs for a restored window as well as a new one.
            onWindowOpened();

            window.MinHeight = _smsComposeWindowHeight;
            window.MinWidth = _smsComposeWindowWidth;

            var viewModel = _GetModelFromWindow<PatientThreadMessagePatientHostViewModel>(windowType, logIfNotFound: true);

            if (viewModel != null)
            {
                await viewModel.SelectInitialMessagePatientTab(tabSelection);
            }
        }

        /// <summary>
        /// Returns false without calling fnGetSmsPatient when no SMS window is tracked. Otherwise
        /// the window is restored and activated, the patient is fetched and opened and the tab
        /// selected; true is returned even when the view model lookup fails.
        /// </summary>
        public async Task<bool> TryShowExistingMessagePatientWindow(Func<Task<PatientIdentity>> fnGetSmsPatient, ActiveWorkflow tabSelection)
        {
            const WindowType windowType = WindowType.PatientThreadSMSOnly;

            var windowBroughtIntoView = _TryBringWindowBackIntoViewAndActivate(windowType);

            if (!windowBroughtIntoView)
            {
                return false;
            }

            var model = _GetModelFromWindow<PatientThreadMessagePatientHostViewModel>(windowType, logIfNotFound: true);

            if (model != null)
            {
                var identity = await fnGetSmsPatient();

                // Opening the patient comes before selecting the tab, so the tab applies to the
                // newly opened patient.
                await model.OpenPatientMessaging(identity);

                await model.SelectInitialMessagePatientTab(tabSelection);
            }

            return true;
        }

        public void RaisePatientThreadNotification(PatientThreadNotification notification)
        {
            const WindowType type = WindowType.PatientThreadNotification;
            // Uses WindowType.PatientThreadNotification for the notification popup. A notification that arrives while
            // it is open is added to it, not shown in a new window.
            var viewModel = _GetModelFromWindow<PatientThreadNotificationViewModel>(type, logIfNotFound: false);

            if (viewModel != null)
            {
                viewModel.AddNotification(notification);
            }
            else
            {
                // Analytics properties are built only for a new popup, from the note's type,
                // server id and creation time.
                var analytics = AnalyticsProperties.Empty.AddProperty("NoteType", notification.Note.Type)
                .AddProperty("NoteId", notification.Note.ServerId)
                .AddProperty("NoteCreatedAt", notification.Note.CreatedAt);

                _CreateWindowOrBringIntoView(
                    windowType: type,
                    name: "Patient Thread Notification",
                    fnCreateViewModel: _ => new PatientThreadNotificationViewModel(notification,
                        p =>
                        {
                            // A click opens the inbox at the first unread conversation; the
                            // handler does no async work, so it returns a completed task.
                            _OnClickConversationNotificationsForUnifiedInbox(p);
                            return Task.CompletedTask;
                        },
                        () => _TryCloseWindow(type)),
                    width: 350,
                    height: 70,
                    onClose: () => AnalyticsTracker.PatientThread(DesktopAnalytics.Tracker).TrackClosedNotification(),
                    canMinimise: false,
                    canMaximise: false,
                    canResize: true,
                    showTitleBar: false,
                    showCloseButton: true,
                    topMost: true,
                    activateWindow: false,
                    sizeToContent: SizeToContent.Manual,
                    popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow,
                    analyticsProperties: analytics);
                // Made non-resizable after creation, overriding the resizable setting passed
                // above.
                var window = _GetWindow(type);
                if (window != null)
                {
                    window.ResizeMode = ResizeMode.NoResize;
                }
            }
        }

        /// <summary>
        /// Removes that patient's entries from the notification popup, if one is open, on the
        /// dispatcher; Run starts the single-shot observable and nothing here waits for it.
        /// </summary>
        private void _PatientThreadOnMarkRead(IScheduler dispatcher, PatientTicketIdentity identity)
        {
            ObservableHelpers.CreateSingle(dispatcher, () =>
            {
                var vm = _GetModelFromWindow<PatientThreadNotificationViewModel>(WindowType.PatientThreadNotification, false);

                vm?.RemoveNotificationsForPatient(identity);

                return Unit.Instance;
            }, true)
            .Run();
        }

        /// <summary>
        /// Asks before deleting an attachment; when it has been written to the record the text adds
        /// that it must also be deleted there. Returns true only for Delete, so Cancel, or a window
        /// no longer tracked answering Canceled, keeps the attachment.
        /// </summary>
        private async Task<bool> _RequestCanDeleteAttachment(WindowCloseTracker tracker, WindowType windowType, bool hasWrittenToRecord)
        {
            IDialogService dialogService = _CreateDialogServiceForWindowType(tracker, windowType);

            string content = "Are you sure you want to delete?\nThis cannot be undone.";
            string message = hasWrittenToRecord
                ? $"This attachment has already been saved to the patient's medical record. " +
                  $"If you would like it deleted completely, you must also delete it there.\n\n{content}"
                : content;

            var result = await dialogService.CreateMessageDialog(
                "Delete Attachment?",
                message,
                MessageDialogStyle.AffirmativeAndNegative,
                (ex) => MessageDialogResult.Negative,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = "Delete",
                    NegativeButtonText = "Cancel",
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                });

            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Picks which conversation to open: each notification is paired with each of its unread
        /// folder contexts, ordered by view type, then entity name with null as empty, then newest
        /// notification first. With no unread context nothing happens.
        /// </summary>
        private void _OnClickConversationNotificationsForUnifiedInbox(ImmutableArray<PatientThreadNotification> notifications)
        {
            var firstUnreadNotification = notifications
                .SelectPairwiseChildren(x => x.UnreadFolderContexts)
                .OrderBySafe(x => x.Child.ViewType)
                .ThenBySafe(x => x.Child.EntityName ?? string.Empty)
                .ThenByDescendingSafe(x => x.Parent.Time)
                .FirstOrDefault();

            if (firstUnreadNotification == null)
            {
                return;
            }

            var notification = firstUnreadNotification.Parent;

            var ticketIdentityDto = notification.Identity.ToTicketIdentityDto(true);

            // A notification whose identity cannot become a ticket DTO is logged and skipped.
            if (ticketIdentityDto == null)
            {
                Log.Warning(
                    "Invalid ticket type from unread notifications: {ticketId} {Type}", notification.Identity.Id, notification.Identity.Type);
                return;
            }

            // The conversation id is "t-<numeric ticket type>-<id>": a type with value 2 and id 15
            // gives "t-2-15". It is published before the inbox opens or is restored.
            var conversationId = $"t-{(int)ticketIdentityDto.Type}-{ticketIdentityDto.Id}";

            _serviceProvider.ConversationIdProvider.Update(conversationId);
            _OpenUnifiedInboxOrNavigate(() => _TryCloseWindow(WindowType.PatientThreadNotification));
        }

        /// <summary>
        /// Turns the callback-based finder into an awaitable. The gate is set after a selection has
        /// been resolved to a patient thread patient, or when the finder closes with no selection,
        /// including when creation fails; closing without choosing returns null.
        /// </summary>
        private async Task<PatientThreadPatient> _SelectPatientThreadPatient(WindowType windowType, string windowTitle, string initialQuery, Action<PatientInfo, bool> onSelectedPatient = null)
        {
            var gate = new ManualResetEventSlim();

            PatientThreadPatient result = null;

            _CreatePatientSelectorWindow(
                windowType,
                title: windowTitle,
                async (patientInfo, selectedSuggestedPatient) =>
                {
                    result = await _serviceProvider.SystemCalls.TaskRunTask(() => _serviceProvider.PatientThreadService.GetCreatePatientThreadPatientFromSearch(patientInfo.PatientIdentity));
                    // The optional callback runs only when the lookup produced patient info.
                    if (onSelectedPatient != null)
                    {
                        if (result?.PatientInfo != null)
                        {
                            onSelectedPatient(result.PatientInfo, selectedSuggestedPatient);
                        }
                    }
                    gate.Set();
                },
                () =>
                {
                    gate.Set();
                },
                null,
                null,
                initialQuery);

            // gate.Wait blocks, so it runs under Task.Run on a thread-pool thread instead of the
            // caller's thread.
            await Task.Run(() => gate.Wait());

            return result;
        }

        /// <summary>
        /// Opens a finder left of the main window, top-aligned, 575 wide and 800 high (680 + 3 ×
        /// 40). patientSelected makes onCloseNoSelection fire only when the window closes without a
        /// non-null choice.
        /// </summary>
        private void _CreatePatientSelectorWindow(
            WindowType windowType,
            string title,
            Func<PatientInfo, bool, Task> onSelectedPatient,
            Action onCloseNoSelection,
            NoneSelectedReason? noneSelectedReason,
            Action fnResolveAction,
            string initialQuery)
        {
            const int windowWidth = 575;

            WindowHelper windowHelper = WindowHelper.LoadFromInputs(
                _serviceProvider.SystemParameters,
                _mainWindow.Top,
                _mainWindow.Left - windowWidth,
                _ambientScribeWindowHeight + (3 * 40),
                windowWidth,
                30);

            bool patientSelected = false;

            // An open finder of this type would be reused with its earlier callbacks, so it is
            // closed first (its caller gets no selection) and a new one is created with these.
            _TryCloseWindow(windowType);

            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: title,
                fnCreateViewModel: _ => PatientSelectorViewModel.CreateForSingleSelect(
                    _schedulerProvider,
                    _serviceProvider.ClinicalSystemService,
                    _serviceProvider.SystemCalls,
                    _serviceProvider.PatientWorkflowWindowTracker,
                    _serviceProvider.ScreenSearchService,
                    async (p, selectedSuggestedPatient) =>
                    {
                        // A null patient skips the callback and analytics, and the close below
                        // then reports no selection through onClose.
                        if (p != null)
                        {
                            patientSelected = true;
                            await onSelectedPatient(p, selectedSuggestedPatient);
                            // Analytics are recorded after the caller's callback completes, and
                            // the finder closes after that.
                            _TrackSelectedPatient(windowType);
                        }

                        _TryCloseWindow(windowType);
                    },
                    noneSelectedReason,
                    fnResolveAction,
                    initialQuery,
                    _serviceProvider.SettingsService.GetAppSettings()),
                windowHelper,
                onClose: () =>
                {
                    if (!patientSelected)
                    {
                        onCloseNoSelection();
                    }
                });

            // No tracked window means creation failed, so no close will ever report it.
            if (_GetWindow(windowType) == null)
            {
                onCloseNoSelection();
            }
        }

        private static void _TrackSelectedPatient(WindowType windowType)
        {
            // Selector types not listed here record no analytics.
            switch (windowType)
            {
                case Constants.WindowType.PatientThreadPatientSelector:
                    AnalyticsTracker.PatientThread(DesktopAnalytics.Tracker).TrackSelectedPatient();
                    break;
                case Constants.WindowType.PatientSelector:
                    AnalyticsTracker.Sms(DesktopAnalytics.Tracker).TrackSelectedPatient();
                    break;
                case Constants.WindowType.ExternalEmailPatientSelector:
                    AnalyticsTracker.Email(DesktopAnalytics.Tracker).TrackSelectedPatient();
                    break;
            }
        }

        /// <summary>
        /// General feedback opens 400 × 350 under the main window with right edges aligned and
        /// empty starting text.
        /// </summary>
        public void CreateFeedbackWindow() =>
            _CreateFeedbackWindow(Constants.WindowType.Feedback, string.Empty, _BuildWindowHelperBelowMainWindow(_dictationWidth, 350));

        /// <summary>
        /// feedbackSource, when given, is attached as a tag by _SubmitFeedback; the close callback
        /// closes the window tracked for this type at the time it runs.
        /// </summary>
        private void _CreateFeedbackWindow(
            Constants.WindowType windowType,
            string initialFeedbackText,
            WindowHelper windowHelper,
            string feedbackSource = null) =>
            _CreateWindowOrBringIntoView(
                windowType: windowType,
                name: "Feedback",
                fnCreateViewModel: _ => new FeedbackViewModel(
                    initialFeedbackText,
                    "Tell us what works well, what doesn't, or what you would like to see.",
                    "Type your feedback here",
                    "Thank you, your feedback has been sent.",
                    _serviceProvider.UriOpenerService.OpenSupportHomePage,
                    _serviceProvider.UriOpenerService.OpenSNOMEDRequestPage,
                    async a => await _SubmitFeedback(a, FeedbackType.ProductFeedback, feedbackSource),
                    () => _GetWindow(windowType)?.Close()),
                windowHelper,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: true,
                showCloseButton: true,
                topMost: false,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                windowStartupLocation: WindowStartupLocation.Manual);

        /// <summary>
        /// Drops null tags and appends the rest as a comma-separated "Tags:" line after a CRLF;
        /// with no tags left the text is sent unchanged, so a null feedbackSource sends just the
        /// typed text.
        /// </summary>
        private Task<Result> _SubmitFeedback(
            string text,
            FeedbackType feedbackType,
            params string[] tags)
        {
            var validTags = tags.FilterNotNullImmutableList();

            var textIncludingTags = validTags.Any()
                ? $"{text}\r\nTags: {validTags.ToCommaSeperated()}"
                : text;

            return _serviceProvider.FeedbackService.SendFeedback(textIncludingTags, feedbackType);
        }


        /// <summary>
        /// Ordinary tooltips are suppressed while any user workflow window is tracked; the
        /// terms-and-conditions tooltip skips that check and uses its own window type.
        /// </summary>
        public void TryCreateToolTipsWindow(ToolTip toolTip, string windowTitle = "Tooltips", bool isTermsAndConditionsTooltip = false)
        {
            if (_GetWindowsMap().Keys.Any(IsUserWorkflowWindow) && !isTermsAndConditionsTooltip)
            {
                return;
            }

            var toolTipsWindowType = isTermsAndConditionsTooltip
                ? WindowType.TermsAndConditionsTooltip
                : WindowType.Tooltips;

            _CreateToolTipsWindow(toolTip, windowTitle, toolTipsWindowType);
        }

        public void CloseToolTipsWindow()
        {
            _CloseToolTipsWindow();
        }

        private void _CreateToolTipsWindow(ToolTip toolTip, string windowTitle, WindowType type)
        {
            _CreateWindowOrBringIntoView(
                windowType: type,
                name: windowTitle,
                fnCreateViewModel: _ => new ToolTipsViewModel(
                    toolTip,
                    _serviceProvider.UriOpenerService,
                    _serviceProvider.ChainWebAppService,
                    () => _CloseToolTipsWindow(type)),
                width: 200,
                height: 200,
                canMinimise: false,
                canMaximise: false,
                canResize: true,
                showTitleBar: false,
                showCloseButton: false,
                topMost: true,
                activateWindow: true,
                sizeToContent: SizeToContent.Height,
                popoutWindowStartupLocation: PopoutWindowStartupLocation.TouchingMainWindow);
        }

        /// <summary>
        /// Closing the terms-and-conditions tooltip through this method stores the acceptance time
        /// in UTC before closing; closes done elsewhere in this class, such as a bulk close, do not
        /// record it.
        /// </summary>
        private void _CloseToolTipsWindow(WindowType type = WindowType.Tooltips)
        {
            if (type == WindowType.TermsAndConditionsTooltip)
            {
                _serviceProvider.LocalPersistence.SetAcceptedTermsServiceTimestamp(DateTime.UtcNow);
                _TryCloseWindow(WindowType.TermsAndConditionsTooltip);
                return;
            }

            _TryCloseWindow(WindowType.Tooltips);
        }

        /// <summary>
        /// The map is immutable, so a caller enumerating it while closing windows keeps iterating
        /// the snapshot it got, unaffected by RegisterClosed.
        /// </summary>
        private ImmutableDictionary<WindowType, PopoutWindow> _GetWindowsMap()
        {
            return _windowTracker.GetMap();
        }

        /// <summary>
        /// The window manager, CDB detector and schedulers are taken from the service provider
        /// once; the tracker calls _OnWindowOpened on every registration.
        /// </summary>
        public WindowFactory(
            ApplicationInfo appInfo,
            Window mainWindow,
            IWorkflowPreferences workflowPreferences,
            IServiceProvider serviceProvider,
            IDialogServiceFactory dialogServiceFactory
            )
        {
            _appInfo = appInfo;
            _mainWindow = mainWindow;
            _workflowPreferences = workflowPreferences;
            _serviceProvider = serviceProvider;
            _windowManager = serviceProvider.WindowManager;
            _dialogServiceFactory = dialogServiceFactory;
            _altatecCdbDetector = serviceProvider.AltatecCdbDetector;
            _schedulerProvider = serviceProvider.DesktopSchedulerProvider;
            _windowTracker = new WindowTracker(_OnWindowOpened);
        }

        /// <summary> Returns true if any windows are currently open. </summary>
        public bool AnyOpenWindows()
        {
            // Counts tracked entries, so hidden or minimised windows are included.
            return _GetWindowsMap().Count > 0;
        }

        /// <summary> Closes all windows linked with a system to a specific organisation. </summary>
        public void CloseOpenOrganisationLinkedWindows()
        {
            // Which types qualify is decided by _IsWindowLinkedToSingleOrg, and close prompts are
            // skipped.
            _PerformCloseWithIgnoredDialogs(_IsWindowLinkedToSingleOrg);
        }

        /// <summary> Closes all open windows regardless of type. </summary>
        public void CloseAllWindows()
        {
            _PerformCloseWithIgnoredDialogs(_ => true);
        }

        /// <summary>
        /// Sets _ignoreOpenDialogs for the closes and clears it in finally, so an exception does
        /// not leave prompts disabled. WPF raises Closing synchronously inside Close, so each
        /// handler reads the flag while it is still true.
        /// </summary>
        private void _PerformCloseWithIgnoredDialogs(
            Func<WindowType, bool> fnShouldCloseWindow)
        {
            _ignoreOpenDialogs = true;
            try
            {
                _GetWindowsMap()
                    .Where(kvp => fnShouldCloseWindow(kvp.Key))
                    .Select(x => x.Value)
                    .FilterNotNullImmutableArray()
                    .ForEach(w =>
                    {
                        // Closes go through the window manager, so each window's Closing and
                        // Closed handlers still run, with prompts disabled.
                        _windowManager.Close(w);
                    });
            }
            finally
            {
                _ignoreOpenDialogs = false;
            }
        }

        /// <summary>
        /// Sets only the dimensions given; a missing window is logged as an error and nothing
        /// changes.
        /// </summary>
        public void ResizeWindow(WindowType windowType, double? width, double? height)
        {
            var window = _GetWindow(windowType);

            if (window == null)
            {
                Log.Error("ResizeWindow: No window of type {WindowType} found", windowType);
                return;
            }

            if (width.HasValue)
            {
                window.Width = width.Value;
            }

            if (height.HasValue)
            {
                window.Height = height.Value;
            }
        }

        /// <summary>
        /// Restores and activates every tracked window except a compose, inbox or dictation window
        /// left minimised and out of the taskbar, the state _SetWindowAndHide produces.
        /// </summary>
        public void TryShowOpenWindows()
        {
            _GetWindowsMap()
                .Where(x => _ShouldWindowBeReactivated(x.Value, x.Key))
                .ForEach(x => _TryBringWindowBackIntoViewAndActivate(x.Key));
        }

        /// <summary>
        /// Null when nothing is tracked for the type.
        /// </summary>
        private PopoutWindow _GetWindow(WindowType type)
        {
            return _GetWindowsMap().TryGet(type, null);
        }

        /// <summary>
        /// Registers and shows the window so it is created, then hides it, removes it from the
        /// taskbar and minimises it; TryShowOpenWindows leaves windows in that state alone for the
        /// three types it checks.
        /// </summary>
        private void _SetWindowAndHide(WindowType windowType, PopoutWindow window)
        {
            _windowTracker.RegisterOpen(windowType, window);
            _windowManager.Show(window);
            _windowManager.Hide(window);
            window.ShowInTaskbar = false;
            window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Registration happens before Show, so the window is already in the map when it appears
        /// and the tooltip rule in _OnWindowOpened has already run.
        /// </summary>
        private void _SetWindowAndShow(WindowType type, PopoutWindow window)
        {
            _windowTracker.RegisterOpen(type, window);
            _windowManager.Show(window);
        }

        /// <summary>
        /// Opening any user workflow window closes a plain tooltip; TermsAndConditionsTooltip is
        /// not excluded from IsUserWorkflowWindow, so opening it closes a plain tooltip too.
        /// </summary>
        private void _OnWindowOpened(WindowType type)
        {
            if (IsUserWorkflowWindow(type))
            {
                _TryCloseWindow(WindowType.Tooltips);
            }
        }

        /// <summary>
        /// True means a tracked window was asked to close, not that it closed: a prompt handler can
        /// cancel the close, and the window then stays tracked.
        /// </summary>
        private bool _TryCloseWindow(WindowType type)
        {
            var window = _GetWindow(type);

            if (window == null)
            {
                return false;
            }

            _windowManager.Close(window);
            return true;
        }

        /// <summary>
        /// Hidden windows stay in the map and can be restored by _TryBringWindowBackIntoView.
        /// </summary>
        public bool HideWindow(WindowType type)
        {
            var window = _GetWindow(type);

            if (window == null)
            {
                return false;
            }

            _windowManager.Hide(window);
            return true;
        }

        private bool _TryBringWindowBackIntoViewAndActivate(WindowType type)
        {
            return _TryBringWindowBackIntoView(type, true);
        }

        /// <summary>
        /// Shows a hidden window and restores a minimised one to Normal, while a maximised window
        /// stays maximised. Returns false only when no window is tracked for the type.
        /// </summary>
        private bool _TryBringWindowBackIntoView(WindowType type, bool activateWindow)
        {
            var window = _GetWindow(type);

            if (window == null)
            {
                return false;
            }

            if (!window.IsVisible)
            {
                _windowManager.Show(window);
            }

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            if (activateWindow)
            {
                window.Activate();
            }

            return true;
        }

        /// <summary>
        /// Every type counts as a workflow window except these eight status, notification, tooltip
        /// and diagnostic types, so any new WindowType counts by default, closing plain tooltips
        /// and blocking new ones.
        /// </summary>
        private static bool IsUserWorkflowWindow(WindowType type)
        {
            return
                type != WindowType.UnsupportedChainVersion &&
                type != WindowType.InactiveInOrganisation &&
                type != WindowType.Tooltips &&
                type != WindowType.LogsAndAnalyticsEvents &&
                type != WindowType.LoginConfirmation &&
                type != WindowType.OrganisationConfirmation &&
                type != WindowType.PatientThreadNotification &&
                type != WindowType.PromptUserToJoinWorkspace;
        }

        /// <summary>
        /// False only for a minimised compose, inbox or dictation window not shown in the taskbar:
        /// a minimised inbox still in the taskbar is reactivated, while a hidden-and-minimised one
        /// is not.
        /// </summary>
        private static bool _ShouldWindowBeReactivated(Window window, WindowType type)
        {
            return !((type == WindowType.UnifiedCompose || type == WindowType.UnifiedInbox || type == WindowType.Dictation) && window.WindowState == WindowState.Minimized && !window.ShowInTaskbar);
        }

        /// <summary>
        /// Every type except these eleven is closed when the organisation changes; the switcher and
        /// the unified inbox are among those kept open.
        /// </summary>
        private static bool _IsWindowLinkedToSingleOrg(WindowType type)
        {
            return
                type != WindowType.UnsupportedChainVersion &&
                type != WindowType.Feedback &&
                type != WindowType.About &&
                type != WindowType.Settings &&
                type != WindowType.Disclaimer &&
                type != WindowType.LogsAndAnalyticsEvents &&
                type != WindowType.LogIn &&
                type != WindowType.LoginConfirmation &&
                type != WindowType.OrganisationSwitcher &&
                type != WindowType.UiBrowser &&
                type != WindowType.UnifiedInbox;
        }

        /// <summary>
        /// Detected on every call, not cached.
        /// </summary>
        private PrincipalSystemType _GetPrincipalSystemType() => _serviceProvider.ClinicalSystemService.DetectPrincipalSystemType();

        /// <summary>
        /// Does nothing when the window is missing or its data context is not a
        /// WrapperWindowViewModel.
        /// </summary>
        private void _SetTopMostOnWindow(WindowType windowType, bool topMost)
        {
            if (!(_GetWindow(windowType)?.DataContext is WrapperWindowViewModel wrapperWindowViewModel))
            {
                return;
            }

            wrapperWindowViewModel.TopMost = topMost;
        }

        /// <summary>
        /// Limits MaxHeight to the space between the window's top and the bottom of the virtual
        /// screen minus buffer, never below minimumMaxHeight: screen height 1080, Top 900 and
        /// buffer 50 give 130, while Top 1000 gives 30, raised to 100.
        /// </summary>
        private void _SetWindowMaxHeightToScreenWithBuffer(PopoutWindow window, int buffer = 50, int minimumMaxHeight = 100)
        {
            if (window != null)
            {
                double newMaxHeight = _serviceProvider.SystemParameters.VirtualScreenHeight - window.Top - buffer;
                window.MaxHeight = Math.Max(newMaxHeight, minimumMaxHeight);
            }
        }

        /// <summary>
        /// Describes one confirmation prompt; its only factory, CreateDouble, sets the style to
        /// AffirmativeAndNegative and defaults to Close and Cancel with focus on Cancel.
        /// </summary>
        private class WindowCloseOptions
        {
            public static WindowCloseOptions CreateDouble(
                Func<bool> shouldConfirmClose,
                string title,
                string message,
                string affirmativeButtonText = "Close",
                string negativeButtonText = "Cancel",
                MessageDialogResult defaultFocus = MessageDialogResult.Negative)

            {
                return new WindowCloseOptions(
                    shouldConfirmClose,
                    title,
                    message,
                    MessageDialogStyle.AffirmativeAndNegative,
                    affirmativeButtonText,
                    negativeButtonText,
                    defaultFocus);
            }

            private WindowCloseOptions(
                Func<bool> shouldConfirmClose,
                string title,
                string message,
                MessageDialogStyle style,
                string affirmativeButtonText,
                string negativeButtonText,
                MessageDialogResult defaultButtonFocus)
            {
                ShouldConfirmClose = shouldConfirmClose;
                Title = title;
                Message = message;
                Style = style;
                AffirmativeButtonText = affirmativeButtonText;
                NegativeButtonText = negativeButtonText;
                DefaultButtonFocus = defaultButtonFocus;
            }

            /// <summary>
            /// Evaluated each time a close is attempted, so the answer reflects state at that
            /// moment.
            /// </summary>
            public Func<bool> ShouldConfirmClose { get; }
            public string Title { get; }
            public string Message { get; }
            public MessageDialogStyle Style { get; }
            public string AffirmativeButtonText { get; }
            public string NegativeButtonText { get; }
            public MessageDialogResult DefaultButtonFocus { get; }

            /// <summary>
            /// Shows the prompt through the given dialog service, passing Negative as the default
            /// result for exceptions.
            /// </summary>
            public Task<MessageDialogResult> GetResult(IDialogService dialogService)
            {
                return dialogService.CreateMessageDialog(
                    Title,
                    Message,
                    Style,
                    (ex) => MessageDialogResult.Negative,
                    new MetroDialogSettings
                    {
                        AffirmativeButtonText = AffirmativeButtonText,
                        NegativeButtonText = NegativeButtonText,
                        DefaultButtonFocus = DefaultButtonFocus
                    });
            }
        }

        /// <summary>
        /// Adds a Closing handler that cancels the first close needing a prompt, shows it, and when
        /// the answer equals closeWindowResult marks the state ConfirmedClose and closes again so
        /// the second Closing passes. A different answer resets the state to Closed and the window
        /// stays. While the prompt is up, further closes are cancelled. The state lives in this
        /// closure, one per window.
        /// </summary>
        private void _AddOnCloseBehaviour(PopoutWindow popoutWindow, Func<WindowCloseOptions> fnGetCloseOptions, MessageDialogResult closeWindowResult)
        {
            DialogState dialogState = DialogState.Closed;

            popoutWindow.Closing +=
                async (object sender, System.ComponentModel.CancelEventArgs args) =>
                {
                    if (_ignoreOpenDialogs)
                    {
                        return;
                    }

                    // Options are fetched on every Closing, so they can depend on current state
                    // such as the selected SMS thread.
                    var showConfirmation = fnGetCloseOptions();

                    switch (dialogState)
                    {
                        case DialogState.Closed:
                            if (!showConfirmation.ShouldConfirmClose())
                            {
                                return;
                            }
                            break;
                        case DialogState.Open:
                            args.Cancel = true;
                            return;
                        case DialogState.ConfirmedClose:
                            return;
                    }

                    // Must be set before the await below: WPF reads Cancel when the async handler
                    // returns at its first await, and a value set later has no effect.
                    args.Cancel = true;
                    dialogState = DialogState.Open;

                    var dialogService = _dialogServiceFactory.Create(popoutWindow, _serviceProvider.SettingsService);

                    var result = await showConfirmation.GetResult(dialogService);

                    // With the SMS window, closeWindowResult is Negative, so Discard message
                    // closes it and Continue editing returns the state to Closed.
                    if (result != closeWindowResult)
                    {
                        dialogState = DialogState.Closed;
                    }
                    else
                    {
                        dialogState = DialogState.ConfirmedClose;
                        // Calling Close again raises Closing once more, which now finds
                        // ConfirmedClose and lets it through.
                        _windowManager.Close(popoutWindow);
                    }
                };
        }

        /// <summary>
        /// Shows the prompt only when ShouldConfirmClose is true; otherwise it answers Affirmative,
        /// which callers treat as going ahead. The dialog belongs to the window tracked for
        /// windowType, or to EmptyDialogService when none is.
        /// </summary>
        private async Task<MessageDialogResult> _CreateDialogForCloseOptions(WindowCloseOptions closeOptions, WindowCloseTracker tracker, WindowType windowType)
        {
            if (!closeOptions.ShouldConfirmClose())
            {
                return MessageDialogResult.Affirmative;
            }

            var dialogService = _CreateDialogServiceForWindowType(tracker, windowType);

            var result = await closeOptions.GetResult(dialogService);

            return result;
        }

        /// <summary>
        /// Right edges line up with the main window and the top sits below it: main Left 100 with
        /// ActualWidth 300 and a 400-wide popout gives Left 0, and main Top 50 with ActualHeight 60
        /// gives Top 115, or 110 when touching.
        /// </summary>
        private WindowHelper _BuildWindowHelperBelowMainWindow(double width, double height, bool touchingMainWindow = false)
        {
            var left = _mainWindow.Left + _mainWindow.ActualWidth - width;
            int buffer = touchingMainWindow ? 0 : 5;
            var top = _mainWindow.Top + _mainWindow.ActualHeight + buffer;

            return WindowHelper.LoadFromInputs(_serviceProvider.SystemParameters, top, left, height, width, 30);
        }

        /// <summary>
        /// Places the new window's right edge on the given window's left edge at the same top: a
        /// window at Left 800 with width 400 gives Left 400.
        /// </summary>
        private WindowHelper _BuildWindowHelperLeftOfWindow(Window window, double width, double height)
        {
            var left = window.Left - width;
            return WindowHelper.LoadFromInputs(_serviceProvider.SystemParameters, window.Top, left, height, width, 30);
        }

        /// <summary>
        /// Owns the type-to-window map; each change replaces the immutable dictionary, so readers
        /// holding an earlier map keep a consistent snapshot.
        /// </summary>
        private class WindowTracker
        {
            private readonly Action<WindowType> _onWindowOpen;
            private ImmutableDictionary<WindowType, PopoutWindow> _mapWindows;

            public WindowTracker(Action<WindowType> onWindowOpen)
            {
                _onWindowOpen = onWindowOpen;
                _mapWindows = ImmutableDictionary<WindowType, PopoutWindow>.Empty;
            }

            public ImmutableDictionary<WindowType, PopoutWindow> GetMap()
            {
                return _mapWindows;
            }

            /// <summary>
            /// SetItem replaces any entry for the type, and the open callback runs after the map is
            /// updated, so it already sees the new window.
            /// </summary>
            public void RegisterOpen(WindowType type, PopoutWindow window)
            {
                _UpdateFromExisting(x => x.SetItem(type, window));
                _onWindowOpen(type);
            }

            /// <summary>
            /// Removes whatever entry the type has at that moment.
            /// </summary>
            public void RegisterClosed(WindowType type)
            {
                _UpdateFromExisting(x => x.Remove(type));
            }

            private void _UpdateFromExisting(Func<ImmutableDictionary<WindowType, PopoutWindow>, ImmutableDictionary<WindowType, PopoutWindow>> fnUpdate)
            {
                _mapWindows = fnUpdate(_mapWindows);
            }
        }

        /// <summary>
        /// Pairs the prompt factory with the dialog result that means close: Affirmative for the
        /// content windows, Negative for SMS compose.
        /// </summary>
        private class WindowCloseHandler
        {
            private readonly Func<WindowCloseOptions> _fnGetCloseOptions;

            public WindowCloseHandler(Func<WindowCloseOptions> fnGetCloseOptions, MessageDialogResult closeWindowResult)
            {
                _fnGetCloseOptions = fnGetCloseOptions;
                CloseWindowResult = closeWindowResult;
            }

            public WindowCloseOptions GetCloseOptions() => _fnGetCloseOptions();
            public MessageDialogResult CloseWindowResult { get; }
        }

        /// <summary>
        /// Size-based overload: it places the window below the main window, right-aligned, with no
        /// gap for TouchingMainWindow and 5 otherwise, maps Center to CenterScreen, and forwards
        /// everything else with no undo/redo actions.
        /// </summary>
        private void _CreateWindowOrBringIntoView<T>(
            WindowType windowType,
            string name,
            Func<WindowCloseTracker, T> fnCreateViewModel,
            double width,
            double height,
            Action onClose = null,
            WindowCloseHandler windowCloseHandler = null,
            bool canMinimise = false,
            bool canMaximise = false,
            bool canResize = true,
            bool showTitleBar = true,
            bool showCloseButton = true,
            bool topMost = false,
            bool activateWindow = true,
            SizeToContent sizeToContent = SizeToContent.Manual,
            PopoutWindowStartupLocation popoutWindowStartupLocation = PopoutWindowStartupLocation.Manual,
            Brush windowTitleBrush = null,
            Brush titleForegroundBrush = null,
            Brush windowBackgroundBrush = null,
            Brush iconsBrush = null,
            Brush borderShadowBrush = null,
            int titleShadowThickness = 0,
            Action<T> fnOnWindowBroughtIntoView = null,
            AnalyticsProperties analyticsProperties = null,
            ViewModelBase titleBarViewModel = null,
            Action<Window, T> fnOnWindowCreated = null)
            where T : ViewModelBase
        {
            WindowHelper windowHelper = _BuildWindowHelperBelowMainWindow(width, height, popoutWindowStartupLocation == PopoutWindowStartupLocation.TouchingMainWindow);
            var windowStartupLocation = popoutWindowStartupLocation == PopoutWindowStartupLocation.Center ? WindowStartupLocation.CenterScreen : WindowStartupLocation.Manual;

            _CreateWindowOrBringIntoView(
                windowType,
                name,
                fnCreateViewModel,
                windowHelper,
                onClose,
                windowCloseHandler,
                canMinimise,
                canMaximise,
                canResize,
                showTitleBar,
                showCloseButton,
                topMost,
                activateWindow,
                sizeToContent,
                undoRedoActions: null,
                windowStartupLocation,
                windowTitleBrush,
                titleForegroundBrush,
                windowBackgroundBrush,
                iconsBrush,
                borderShadowBrush,
                titleShadowThickness,
                fnOnWindowBroughtIntoView,
                analyticsProperties,
                titleBarViewModel,
                fnOnWindowCreated);
        }

        /// <summary>
        /// When a window of this type is tracked it is restored and, if given,
        /// fnOnWindowBroughtIntoView receives its current view model; the factory, sizes and other
        /// callbacks are then ignored, which is why callers needing fresh content close the old
        /// window first. Otherwise a new view model, wrapper and PopoutWindow are built, wired,
        /// registered and shown.
        /// </summary>
        private void _CreateWindowOrBringIntoView<T>(
            WindowType windowType,
            string name,
            Func<WindowCloseTracker, T> fnCreateViewModel,
            WindowHelper windowHelper,
            Action onClose = null,
            WindowCloseHandler windowCloseHandler = null,
            bool canMinimise = false,
            bool canMaximise = false,
            bool canResize = true,
            bool showTitleBar = true,
            bool showCloseButton = true,
            bool topMost = false,
            bool activateWindow = true,
            SizeToContent sizeToContent = SizeToContent.Manual,
            UndoRedoActions undoRedoActions = null,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.Manual,
            Brush windowTitleBrush = null,
            Brush titleForegroundBrush = null,
            Brush windowBackgroundBrush = null,
            Brush iconsBrush = null,
            Brush borderShadowBrush = null,
            int titleShadowThickness = 0,
            Action<T> fnOnWindowBroughtIntoView = null,
            AnalyticsProperties analyticsProperties = null,
            ViewModelBase titleBarViewModel = null,
            Action<Window, T> fnOnWindowCreated = null)
            where T : ViewModelBase
        {
            void Code()
            {
                bool windowBroughtIntoView = _TryBringWindowBackIntoView(windowType, activateWindow);

                if (windowBroughtIntoView)
                {
                    if (fnOnWindowBroughtIntoView != null)
                    {
                        // The data context is cast directly to WrapperWindowViewModel and its
                        // current view model to T, matching how windows of this type are built
                        // below.
                        var wrapper = (WrapperWindowViewModel)_GetWindow(windowType)?.DataContext;
                        if (wrapper != null)
                        {
                            fnOnWindowBroughtIntoView((T)wrapper.CurrentViewModel);
                        }
                    }
                    return;
                }

                // One tracker per window, handed to the view-model factory so later dialog
                // requests can tell a closed window from one that is missing for another reason.
                var tracker = new WindowCloseTracker();
                var viewModel = fnCreateViewModel(tracker);

                var wrapperModel = new WrapperWindowViewModel(
                    name,
                    viewModel,
                    topMost,
                    showTitleBar,
                    showCloseButton,
                    undoRedoActions,
                    windowTitleBrush,
                    titleForegroundBrush,
                    windowBackgroundBrush,
                    iconsBrush,
                    borderShadowBrush,
                    titleShadowThickness,
                    titleBarViewModel);

                var popoutWindow = new PopoutWindow
                {
                    DataContext = wrapperModel,
                    ShowMinButton = canMinimise,
                    ShowMaxRestoreButton = canMaximise,
                    TitleCharacterCasing = CharacterCasing.Normal,
                    SizeToContent = sizeToContent,
                    WindowStartupLocation = windowStartupLocation,
                    ResizeMode = canResize ? ResizeMode.CanResize : ResizeMode.NoResize
                };

                // Size and position come from the WindowHelper built by the caller.
                popoutWindow.SetDimensions(windowHelper);

                // A close prompt is added only when a handler is supplied; other windows close at
                // once.
                if (windowCloseHandler != null)
                {
                    _AddOnCloseBehaviour(popoutWindow, windowCloseHandler.GetCloseOptions, windowCloseHandler.CloseWindowResult);
                }

                // Window closed, cleanup
                popoutWindow.Closed += (sender, args) =>
                    {
                        // Cleanup order: mark the tracker closed, run onClose, record the scribe
                        // close event, dispose the view model if disposable and then the wrapper,
                        // and last drop the map entry so the type can be opened again.
                        tracker.TrackWindowClosed();
                        onClose?.Invoke();
                        if (windowType == WindowType.AmbientScribe)
                        {
                            AnalyticsTracker.AmbientScribe(DesktopAnalytics.Tracker).TrackClose();
                        }
                        (viewModel as IDisposable)?.Dispose();
                        wrapperModel.Dispose();
                        _windowTracker.RegisterClosed(windowType);
                    };

                var sw = new Stopwatch();
                popoutWindow.SourceInitialized += (sender, args) =>
                    {
                        sw.Start();
                    };
                popoutWindow.ContentRendered += (sender, args) =>
                    {
                        sw.Reset();
                    };
                // Set before showing, so windows such as dictation and notifications appear
                // without taking focus.
                popoutWindow.ShowActivated = activateWindow;
                _SetWindowAndShow(windowType, popoutWindow);
                // Runs after registration and Show, so the events service receives a window
                // already in the map; it does not run for restored windows.
                fnOnWindowCreated?.Invoke(popoutWindow, viewModel);
            }

            // The whole create-or-restore step runs through PerformSafe.Action with a message
            // naming the type and title, at Information level.
            PerformSafe.Action(Code, message: $"Failed Attempt to Create Window or bring into view: {windowType}: {name}", Serilog.Events.LogEventLevel.Information);
        }

        /// <summary>
        /// Returns the window's current view model as T, or null when no window is tracked, its
        /// data context is null or the model is another type. Errors are logged only when
        /// logIfNotFound is set, which callers leave off where absence is expected, such as the
        /// notification popup.
        /// </summary>
        private T _GetModelFromWindow<T>(WindowType windowType, bool logIfNotFound)
            where T : ViewModelBase
        {
            var window = _GetWindow(windowType);
            var dataContext = window?.DataContext;
            if (dataContext == null)
            {
                if (logIfNotFound)
                {
                    Log.Error(window != null
                       ? "Null data context for window of enum {enum}"
                       : "Window for enum {enum} could not be found", windowType);
                }
                return null;
            }

            var currentViewModel = (dataContext as WrapperWindowViewModel)?.CurrentViewModel;

            if (currentViewModel is T model)
            {
                return model;
            }

            if (logIfNotFound)
            {
                Log.Error(
                    "Expecting window with enum {enum} to have wrapper model with type {type}. Actual type {actual}",
                    windowType, typeof(T), currentViewModel?.GetType());
            }

            return null;
        }

        /// <summary>
        /// Answers dialog requests for a window type with no tracked window: each call is logged at
        /// the chosen level and returns a neutral result, Canceled for message dialogs, default(T)
        /// for custom dialogs and empty arrays for file pickers, so prompts resolve as not
        /// confirmed.
        /// </summary>
        private class EmptyDialogService : IDialogService
        {
            private readonly WindowType _windowType;
            private readonly Serilog.Events.LogEventLevel _level;

            public EmptyDialogService(WindowType windowType, Serilog.Events.LogEventLevel level)
            {
                _windowType = windowType;
                _level = level;
            }

            Task<MessageDialogResult> IDialogService.CreateMessageDialog(string title, string message, MessageDialogStyle style, Func<Exception, MessageDialogResult> onExceptionDefaultResult, MetroDialogSettings dialogSettings)
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create dialog with {title} {message}", _windowType, title, message);
                return Task.FromResult(MessageDialogResult.Canceled);
            }

            public Task<T> CreateCustomDialog<T, V>(string name, Func<Action<T>, V> fnCreateViewModel, Action onClose = null, bool topmost = false)
                where V : ViewModelBase
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create dialog with name {name}", _windowType, name);
                return Task.FromResult(default(T));
            }

            ImmutableArray<string> IDialogService.GetFilePathsFromOpenFileDialog()
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create an open file dialog.", _windowType);
                return ImmutableArray<string>.Empty;
            }

            ImmutableArray<string> IDialogService.GetFilePathsFromOpenFileDialog(ImmutableArray<DialogFilter> allowedExtensions)
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create an open file dialog.", _windowType);
                return ImmutableArray<string>.Empty;
            }

            /// <summary>
            /// Modal dialogs have no result, so only the log entry is written.
            /// </summary>
            public void CreateAndShowModalDialog<T>(string name, Func<CustomDialog, T> fnCreateViewModel, Action onClose = null,
                bool topmost = false)
                where T : ViewModelBase
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create custom modal dialog {name} with {viewmodel}", _windowType, name, typeof(T));
            }

            public void CreateAndShowExistingViewInModalDialog<V, M>(string name, V view,
                Func<CustomDialog, M> fnGetViewModel, Action onClose = null, bool topmost = false)
                where M : ViewModelBase
                where V : FrameworkElement
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create custom modal dialog {name} with {viewmodel}", _windowType, name, typeof(M));
            }

            /// <summary>
            /// Returns Canceled with empty text.
            /// </summary>
            public Task<(MessageDialogResult result, string otherText)> CreateConversationOtherLabelMessageDialog(string title, MessageDialogStyle style, Func<Exception, MessageDialogResult> onExceptionDefaultResult, MetroDialogSettings dialogSettings = null)
            {
                Log.Write(_level, "EmptyDialogService: No window of type {windowType}. Attempt to create dialog with {title}", _windowType, title);
                return Task.FromResult((MessageDialogResult.Canceled, string.Empty));
            }
        }

        /// <summary>
        /// Uses the tracked window for the type when there is one. Otherwise the fallback logs at
        /// Information when this window's tracker records a close, an expected case, and at Error
        /// when it does not.
        /// </summary>
        private IDialogService _CreateDialogServiceForWindowType(WindowCloseTracker tracker, WindowType windowType)
        {
            var window = _GetWindow(windowType);

            if (window == null)
            {
                var dialogService = new EmptyDialogService(windowType, tracker.WindowHasClosed
                    ? Serilog.Events.LogEventLevel.Information
                    : Serilog.Events.LogEventLevel.Error);

                return dialogService;
            }

            return _dialogServiceFactory.Create(window, _serviceProvider.SettingsService);
        }

        /// <summary>
        /// Per-window flag set once by the Closed handler and never reset.
        /// </summary>
        private class WindowCloseTracker
        {
            public bool WindowHasClosed { get; private set; }

            public void TrackWindowClosed()
            {
                WindowHasClosed = true;
            }
        }
    }
}
