/*
 * Hosts the directory page in a WebView2 window and connects it to a message processor. Page
 * strings and processor replies pass through two subjects and are observed on the thread pool. The
 * window closes itself when the related feature flags switch from any enabled to none enabled.
 * New-window requests go to the in-app web service for the configured web server and to an
 * external opener for everything else.
 */
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.Telemetry.Messaging;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.UI.Webviews;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Serilog;

namespace valviRel.UI.WebViews
{
    public class UnifiedDirectoryWebviewViewModel : WebviewBase
    {
        private readonly IMessageProcessor _messageProcessor;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IChainWebAppService _chainWebAppService;

        /// <summary>
        /// Holds the three constructor subscriptions: inbound messages, outbound messages and the
        /// feature-flag close.
        /// </summary>
        private readonly IDisposable _disposable;

        private readonly int _idleTimeoutSecs;

        private readonly DisposeSafeSubject<string> _messageReceiverSubject = DisposeSafe.CreateSubject<string>();
        private readonly DisposeSafeSubject<string> _messageSenderSubject = DisposeSafe.CreateSubject<string>();

        public UnifiedDirectoryWebviewViewModel(ICookieStore cookieStore, IWebView2InstallationVersion webViewInstallationVersion, IApiConstants apiConstants,
            IWebviewUrlProvider webviewUrlProvider, Action closeWindow, IDesktopSchedulerProvider schedulerProvider, IMessageProcessor messageProcessor,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker, ISystemCalls systemCalls, IUriOpenerService uriOpenerService,
            IChainWebAppService chainWebAppService, ISettingsService settingsService, ImmutableHashSet<FeatureName> relatedFeatureFlags,
            Action refreshPopOutWindow, IMemoryUsageLogger memoryUsageLogger, IWebview2EnvironmentHandler webview2EnvironmentHandler)
            : base(cookieStore, webViewInstallationVersion, apiConstants, patientWorkflowWindowTracker, webviewUrlProvider, systemCalls, schedulerProvider, memoryUsageLogger, webview2EnvironmentHandler)
        {
            _messageProcessor = messageProcessor;
            _uriOpenerService = uriOpenerService;
            _chainWebAppService = chainWebAppService;
            // Also the name reported to analytics when the error page is closed.
            ComponentName = "Directory";
            Close = closeWindow;
            OnHide = () => { };
            // Closes this window, then calls the supplied refresh action to reopen it.
            CloseAndReopenWindow = () =>
            {
                Close();
                refreshPopOutWindow();
            };
            ErrorPageCloseCommand = new RelayCommand(() =>
            {
                DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                Close();
            });
            // Page messages go to the processor, and its replies back to the page, off the UI thread.
            _disposable = new CompositeDisposable(
                _messageReceiverSubject.SafeObservable().ObserveOn(schedulerProvider.ThreadPool).Subscribe(x => messageProcessor.OnReceivedMessageFromWeb(x)),
                messageProcessor.GetObservableMessagesForWeb().ObserveOn(schedulerProvider.ThreadPool).Subscribe(_messageSenderSubject.SafeOnNext),
                _SubCloseOnFeatureFlagChange(settingsService, relatedFeatureFlags, true, false));
        }

        // --- Abstract members

        public override string ComponentName { get; }

        public override Action Close { get; }

        public override Action OnHide { get; }

        public override Action CloseAndReopenWindow { get; }

        public override ICommand ErrorPageCloseCommand { get; }

        public override void NavigationCompleted(bool isSuccess)
        {
            // Inbox specific behaviour, we don't need this for the directory
        }

        public override bool DoesWebviewPollMedicalRecord { get; } = false;

        public override void OnReceivedMessageFromWebview(string message)
            => _messageReceiverSubject.SafeOnNext(message);

        public override IObservable<string> GetObservableMessagesForWebview()
            => _messageSenderSubject.SafeObservable();

        /// <summary>
        /// Unlike the scribe view, this applies no domain allowlist. Any parsable URL is opened,
        /// and only the choice of opener depends on the URL.
        /// </summary>
        public override async Task OpenWindow(string newWindowUrl) =>
            await _systemCalls.TaskRunTask(async () =>
            {
                var processedUrl = newWindowUrl.CreateLaunchableUrl();
                var newUri = processedUrl.TryParseUri();
                if (newUri is null)
                {
                    Log.Information("Webview attempt to open invalid url {url}", newWindowUrl);
                    return;
                }

                bool success;
                // The null check comes first because StartsWith with a null argument throws. URLs
                // under the configured web server are routed in-app.
                if (_apiConstants.WebServerUrl != null && processedUrl.StartsWith(_apiConstants.WebServerUrl))
                {
                    // Only the path and query are passed on, so a URL under the web server root
                    // with path /patients and query id=1 becomes "/patients?id=1".
                    success = await _chainWebAppService.Open(newUri.PathAndQuery);
                }
                else
                {
                    success = _uriOpenerService.Open(processedUrl);
                }

                // A failure from either opener is logged the same way and not thrown.
                if (!success)
                {
                    Log.Warning("Failed opening new window {newWindowUrl}", newWindowUrl);
                }
            });

        // ---Changing URL logic---

        // Subject poked with new values by the ViewModel
        private readonly DisposeSafeSubject<Uri> _uriSubject = DisposeSafe.CreateSubject<Uri>();

        // Generic method to poke the new value into the subject
        public void UpdateUrl(string value)
        {
            // The URL is logged before parsing; new Uri then throws on a relative or malformed
            // value, and nothing is pushed.
            Log.Information("[Directory] UpdateUrl: {url}", value);
            var uri = new Uri(value);
            _uriSubject.SafeOnNext(uri);
        }

        public override bool HideOnClose { get; } = false;

        // Subscribed to by classes that are interested in the URL changing
        public override IObservable<Uri> GetObservableUrlChanges() => _uriSubject.SafeObservable();

        /// <summary>
        /// Calls Reset on the processor each time a navigation starts.
        /// </summary>
        public override void NavigationStarting()
        {
            _messageProcessor.Reset();
        }

        /// <summary>
        /// This view model owns the message processor and disposes it, along with all three
        /// subjects and the subscriptions.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _messageReceiverSubject.Dispose();
            _messageSenderSubject.Dispose();

            _disposable.Dispose();

            _messageProcessor.Dispose();

            _uriSubject.Dispose();
        }

        /// <summary>
        /// Maps each settings value to whether any related flag is enabled, then pairs consecutive
        /// results and acts only on the pair matching prev and next. For example, with flags {A,
        /// B}: going from {A} enabled to neither enabled gives (true, false), which matches the
        /// arguments used here.
        /// </summary>
        private IDisposable _SubCloseOnFeatureFlagChange(
            ISettingsService settingsService,
            ImmutableHashSet<FeatureName> relatedFeatureFlags,
            bool prev,
            bool next
        )
        {
            return settingsService
                .GetObservableAppSettings(true)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(x => relatedFeatureFlags.Any(f => x.EnabledFeatures.Contains(f)))
                .ScanPairChanges()
                .Where(x => x.Previous == prev && x.Next == next)
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(x =>
                {
                    // Observed on the dispatcher, so Close runs on the UI thread.
                    Close();
                });
        }
    }
}
