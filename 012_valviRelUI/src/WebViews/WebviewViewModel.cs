/*
 * Backs the Compose and Inbox WebView windows. Both public constructors chain to a private one
 * that sets the component name and the close and reopen actions. It also builds two thread-pool
 * pipelines: page messages go to the IMessageProcessor, and its replies go back into
 * _messageSenderSubject. The Compose constructor adds a subscription that closes the window when
 * all of its related feature flags are turned off, and the Inbox constructor adds the disposable
 * returned by fnCreateHubRoutine. NavigationStarting resets per-page state, and HideOnClose uses
 * that state to choose between hiding and really closing.
 */
using valviRel.UI.Webviews;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Routing;
using valviRel.ServiceLayer.Services.ActivityMonitoring;
using valviRel.ServiceLayer.Services.MedicalRecordManagement;
using valviRel.ServiceLayer.Services.SideNavBar;
using valviRel.Shared.Constants;
using valviRel.Shared.Enums;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Shared.Classes;
using System.Windows;
using valviRel.ServiceLayer.Services.Webview;
using Microsoft.Web.WebView2.Wpf;
using Application = System.Windows.Application;

namespace valviRel.UI.WebViews
{
    // Handles accessing logic and data to be exposed to Webview
    public class WebviewViewModel : WebviewBase
    {
        /// <summary>
        /// Kept so that it can be reset on navigation start and disposed in Dispose.
        /// </summary>
        private readonly IMessageProcessor _messageProcessor;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IChainWebAppService _chainWebAppService;
        private readonly IInboxOpenProvider _inboxOpenProvider;
        private readonly IDisposable _disposable;
        private readonly int _idleTimeoutSecs;
        private bool _skipHideOnClose;
        private bool _hasReceivedAMessage;
        /// <summary>
        /// Message channels from the page to the processor and back, as in
        /// DictationWebviewViewModel but with no log context around the callbacks.
        /// </summary>
        private readonly DisposeSafeSubject<string> _messageReceiverSubject = DisposeSafe.CreateSubject<string>();
        private readonly DisposeSafeSubject<string> _messageSenderSubject = DisposeSafe.CreateSubject<string>();
        private bool _isNavigationCompletedSuccess;
        /// <summary>
        /// Compose windows: closed when the last of the related feature flags is turned off.
        /// </summary>
        public WebviewViewModel(ICookieStore cookieStore, IWebView2InstallationVersion webViewInstallationVersion, IApiConstants apiConstants,
            IWebviewUrlProvider webviewUrlProvider, Action closeWindow, IDesktopSchedulerProvider schedulerProvider, IMessageProcessor messageProcessor,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker, ISystemCalls systemCalls, IUriOpenerService uriOpenerService,
            IChainWebAppService chainWebAppService, ISettingsService settingsService, ImmutableHashSet<FeatureName> relatedFeatureFlags,
            Action refreshPopOutWindow, IMemoryUsageLogger memoryUsageLogger, IWebview2EnvironmentHandler webview2EnvironmentHandler)
            : this(cookieStore, webViewInstallationVersion, apiConstants, webviewUrlProvider, closeWindow, schedulerProvider, messageProcessor,
                "Compose", patientWorkflowWindowTracker, systemCalls, uriOpenerService, chainWebAppService, refreshPopOutWindow, memoryUsageLogger, webview2EnvironmentHandler)
        {
            // The private constructor has already set _disposable to the message subscriptions.
            // Wrapping it in a new CompositeDisposable keeps those and adds the feature flag
            // subscription, so Dispose ends all of them.
            _disposable = new CompositeDisposable(_disposable, _SubCloseOnFeatureFlagChange(settingsService, relatedFeatureFlags, true, false));
        }

        /// <summary>
        /// The inbox: keeps the practice hub connection restarting for as long as it is open.
        /// </summary>
        public WebviewViewModel(ICookieStore cookieStore, IWebView2InstallationVersion webViewInstallationVersion, IApiConstants apiConstants,
            IWebviewUrlProvider webviewUrlProvider, Action closeWindow, IDesktopSchedulerProvider schedulerProvider, IMessageProcessor messageProcessor,
            Func<IDisposable> fnCreateHubRoutine, IPatientWorkflowWindowTracker patientWorkflowWindowTracker, ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService, IChainWebAppService chainWebAppService, ISettingsService settingsService,
            Action refreshPopOutWindow, IMemoryUsageLogger memoryUsageLogger, IWebview2EnvironmentHandler webview2EnvironmentHandler)
            : this(cookieStore, webViewInstallationVersion, apiConstants, webviewUrlProvider, closeWindow, schedulerProvider, messageProcessor,
                "Inbox", patientWorkflowWindowTracker, systemCalls, uriOpenerService, chainWebAppService, refreshPopOutWindow, memoryUsageLogger, webview2EnvironmentHandler)
        {
            // fnCreateHubRoutine is called once, here, and its result is joined to the message
            // subscriptions so that it lives until Dispose.
            _disposable = new CompositeDisposable(_disposable, fnCreateHubRoutine());
        }

        private WebviewViewModel(ICookieStore cookieStore, IWebView2InstallationVersion webViewInstallationVersion, IApiConstants apiConstants,
            IWebviewUrlProvider webviewUrlProvider, Action closeWindow, IDesktopSchedulerProvider schedulerProvider, IMessageProcessor messageProcessor,
            string componentName, IPatientWorkflowWindowTracker patientWorkflowWindowTracker, ISystemCalls systemCalls, IUriOpenerService uriOpenerService,
            IChainWebAppService chainWebAppService, Action refreshPopOutWindow, IMemoryUsageLogger memoryUsageLogger, IWebview2EnvironmentHandler webview2EnvironmentHandler)
            : base(cookieStore, webViewInstallationVersion, apiConstants, patientWorkflowWindowTracker, webviewUrlProvider, systemCalls, schedulerProvider, memoryUsageLogger, webview2EnvironmentHandler)
        {
            _messageProcessor = messageProcessor;
            _uriOpenerService = uriOpenerService;
            _chainWebAppService = chainWebAppService;
            ComponentName = componentName;
            // Set for both Compose and Inbox. DictationWebviewViewModel returns false.
            DoesWebviewPollMedicalRecord = true;
            // Setting the flag first makes HideOnClose false, so an explicit close really closes.
            Close = () =>
            {
                _skipHideOnClose = true;
                closeWindow();
            };
            // Hiding needs no action in these windows.
            OnHide = () => { };
            // Calls Close first so the window really closes, then calls refreshPopOutWindow.
            CloseAndReopenWindow = () =>
            {
                Close();
                refreshPopOutWindow();
            };
            // Records the error page close click with ComponentName and SessionId before closing.
            ErrorPageCloseCommand = new RelayCommand(() =>
            {
                DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                Close();
            });
            // Page messages go to the processor, and its replies back to the page, off the UI thread.
            _disposable = new CompositeDisposable(
                _messageReceiverSubject.SafeObservable().ObserveOn(schedulerProvider.ThreadPool).Subscribe(x => messageProcessor.OnReceivedMessageFromWeb(x)),
                messageProcessor.GetObservableMessagesForWeb().ObserveOn(schedulerProvider.ThreadPool).Subscribe(_messageSenderSubject.SafeOnNext));
        }

        public override string ComponentName { get; }
        public override Action Close { get; }
        public override Action OnHide { get; }
        public override Action CloseAndReopenWindow { get; }
        public override ICommand ErrorPageCloseCommand { get; }

        /// <summary>
        /// Records the navigation outcome for HideOnClose.
        /// </summary>
        public override void NavigationCompleted(bool isSuccess)
        {
            _isNavigationCompletedSuccess = isSuccess;
            if (isSuccess)
            {
                _inboxOpenProvider?.Update(true);
            }
        }

        public override bool DoesWebviewPollMedicalRecord { get; }

        /// <summary>
        /// Any message from the page counts toward HideOnClose until the next NavigationStarting
        /// clears the flag.
        /// </summary>
        public override void OnReceivedMessageFromWebview(string message)
        {
            _hasReceivedAMessage = true;
            _messageReceiverSubject.SafeOnNext(message);
        }

        public override IObservable<string> GetObservableMessagesForWebview() { return _messageSenderSubject.SafeObservable(); }

        /// <summary>
        /// Runs the work through TaskRunTask. A URL that does not parse after CreateLaunchableUrl
        /// is logged and dropped, and a failed open from either service is logged as a warning.
        /// </summary>
        public override async Task OpenWindow(string newWindowUrl)
        {
            await _systemCalls.TaskRunTask(async () =>
            {
                string launchableUrl = newWindowUrl.CreateLaunchableUrl();
                Uri? uri = launchableUrl.TryParseUri();
                if (uri == null)
                {
                    Log.Information($"Webview attempt to open invalid url {{url}}", newWindowUrl);
                    return;
                }

                bool success;
                // For example, when WebServerUrl is set and the URL starts with it, a link ending
                // in /patients?id=1 opens inside the app as /patients?id=1 through
                // IChainWebAppService. Any other URL goes to the URI opener.
                if (_apiConstants.WebServerUrl != null && launchableUrl.StartsWith(_apiConstants.WebServerUrl)) //we need to open the url in UI App
                {
                    success = await _chainWebAppService.Open(uri.PathAndQuery);
                }
                else
                {
                    success = _uriOpenerService.Open(launchableUrl);
                }

                if (!success)
                {
                    Log.Warning($"Failed opening new window {{newWindowUrl}}", newWindowUrl);
                }
            });
        }

        /// <summary>
        /// All four conditions must hold to hide instead of close: Close has not been called, a
        /// message has arrived since the last navigation start, no new browser version is pending,
        /// and the last navigation succeeded. For example, during a reload NavigationStarting
        /// clears two of the flags, so closing at that moment really closes.
        /// </summary>
        public override bool HideOnClose => !_skipHideOnClose && _hasReceivedAMessage && !_webview2EnvironmentHandler.GetNewBrowserVersionAvailableObservable().LatestValue && _isNavigationCompletedSuccess;
        public override IObservable<Uri> GetObservableUrlChanges() { return Observable.Empty<Uri>(); }

        /// <summary>
        /// Clears per-page state and resets the processor before a new page loads, so state left
        /// from the previous page cannot make HideOnClose true.
        /// </summary>
        public override void NavigationStarting()
        {
            _hasReceivedAMessage = false;
            _isNavigationCompletedSuccess = false;
            _messageProcessor.Reset();
        }

        /// <summary>
        /// Disposes the base, both subjects, the subscriptions (including the hub routine or the
        /// flag subscription) and the processor, and logs. It then calls Close, which sets
        /// _skipHideOnClose and invokes closeWindow; PerformSafe.Action is given an Error level and
        /// a message for that call.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _messageReceiverSubject.Dispose();
            _messageSenderSubject.Dispose();
            _disposable.Dispose();
            _messageProcessor.Dispose();
            Log.Information("Closing Inbox when disposing WebviewViewModel");
            PerformSafe.Action(Close, "Error when closing inbox", LogEventLevel.Error);
        }

        /// <summary>
        /// Maps each settings value to whether any related flag is enabled, pairs the results with
        /// ScanPairChanges, and keeps pairs whose Previous equals prev and whose Next equals next;
        /// Compose passes true and false. Example: with flags A and B, A on and B off gives true,
        /// and turning A off gives false, so the true-to-false pair passes and Close runs. Turning
        /// A off while B is still on stays true, and nothing happens. Close is observed on the
        /// dispatcher scheduler, not on the thread pool used for the flag checks.
        /// </summary>
        private IDisposable _SubCloseOnFeatureFlagChange(ISettingsService settingsService,
            ImmutableHashSet<FeatureName> relatedFeatureFlags, bool prev, bool next)
        {
            return settingsService.GetObservableAppSettings(true)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(x => relatedFeatureFlags.Any(f => x.EnabledFeatures.Contains(f)))
                .ScanPairChanges()
                .Where(x => x.Previous == prev && x.Next == next)
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(x => Close());
        }
    }
}
