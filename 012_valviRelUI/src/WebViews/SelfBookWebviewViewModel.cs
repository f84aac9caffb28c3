/*
 * Web view model for the self-book compose page. Messages from the page are forwarded to a
 * callback on the thread pool. The window closes itself when the SelfBookEnabled and BookingsInWeb
 * features both become disabled, or after it has stayed hidden too long. It decides whether
 * closing only hides the window by tracking the navigation and message state of the current page.
 * All subscriptions are gathered into one disposable, which Dispose releases before it closes the
 * window.
 */
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using Valvirel.Library.Extensions;
using Serilog.Events;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static valviRel.Shared.Constants.FeatureName;
using static Valvirel.Library.Extensions.Analytics.AnalyticsTrackerExtensions;

namespace valviRel.UI.WebViews
{
    public class SelfBookWebviewViewModel : WebviewBase
    {

        /// <summary>
        /// Combines every subscription and subject made in the constructor so that Dispose can
        /// release them in a single call.
        /// </summary>
        private readonly IDisposable _disposable;
        private readonly DisposeSafeSubject<string> _messageReceiverSubject = DisposeSafe.CreateSubject<string>();
        private readonly DisposeSafeSubject<string> _messageSenderSubject = DisposeSafe.CreateSubject<string>();

        private const int _idleTimeoutSecs = 6 * 60 * 60; //6hours
        /// <summary>
        /// This shorter timeout replaces the six-hour one while the base class reports that a newer
        /// browser version is available.
        /// </summary>
        private const int _webView2UpgradeIdleTimeoutSecs = 30 * 60; //30 minutes
        /// <summary>
        /// These three flags feed HideOnClose; NavigationStarting resets two of them for each new
        /// page.
        /// </summary>
        private bool _isNavigationCompletedSuccess;
        private bool _skipHideOnClose;
        private bool _hasReceivedAMessage;

        public SelfBookWebviewViewModel(
            ICookieStore cookieStore,
            IWebView2InstallationVersionSupport webView2InstallationVersionSupport,
            IApiConstants apiConstants,
            IWebviewUrlProvider fixedUrlProvider,
            Action fnClose,
            IDesktopSchedulerProvider schedulerProvider,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
            ISystemCalls systemCalls,
            ISettingsService settingsService,
            IWebView2StartupArgsProvider startupArgsProvider,
            Action openWebView,
            Action<string> onReceivedMessageFromWebview)
            : base(cookieStore,
                webView2InstallationVersionSupport,
                apiConstants,
                patientWorkflowWindowTracker,
                fixedUrlProvider,
                systemCalls,
                schedulerProvider,
                startupArgsProvider)
        {
            ComponentName = "SelfBookCompose";
            // The flag is set before fnClose runs so that any HideOnClose check made during the
            // close returns false and the window is really closed rather than hidden.
            Close = () =>
            {
                _skipHideOnClose = true;
                fnClose();

            };

            CloseAndReopenWindow = () =>
            {
                Close();
                openWebView();
            };

            ErrorPageCloseCommand = new RelayCommand(() =>
            {
                DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                Close();
            });

            // The callback is run on the thread pool, so it must not touch UI objects directly.
            var messagesSubscriber = _messageReceiverSubject.SafeObservable().ObserveOn(schedulerProvider.ThreadPool).Subscribe(onReceivedMessageFromWebview);

            var relatedFeatureFlags = ImmutableList.Create(SelfBookEnabled, BookingsInWeb);
            // ScanPairChanges followed by Previous && !Next fires only on a change from true to
            // false. For example, the sequence true, true, false closes the window once, while a
            // sequence that starts with false never closes it.
            var closeOnFeatureRemoved = settingsService.GetObservableAppSettings(true)
                        .ObserveOn(schedulerProvider.ThreadPool)
                        .Select(x => relatedFeatureFlags.Any(f => x.EnabledFeatures.Contains(f)))
                        .ScanPairChanges()
                        .Where(x => x.Previous && !x.Next)
                        .ObserveOn(schedulerProvider.Dispatcher)
                        .Subscribe(x =>
                        {
                            Close();
                        });

            var autoCloseDisposable = _GetObservableWindowVisible(true)
                        .CombineLatest(_latestNewBrowserVersionAvailable.GetObservable(), (isVisible, newBrowserVersionAvailable) => (isVisible, newBrowserVersionAvailable))
                        .ObserveOn(schedulerProvider.ThreadPool)
                        .Select(x =>
                        {
                            // Switch drops the previous timer each time a new visibility or
                            // version pair arrives. If the window is hidden, becomes visible, and
                            // is hidden again, the countdown therefore restarts, and a visible
                            // window never times out.
                            return x.isVisible
                                ? Observable.Never<bool>()
                                : Observable.Timer(TimeSpan.FromSeconds(x.newBrowserVersionAvailable ? _webView2UpgradeIdleTimeoutSecs : _idleTimeoutSecs), schedulerProvider.ThreadPool)
                                    .Select(_ => x.newBrowserVersionAvailable);
                        })
                        .Switch()
                        .ObserveOn(schedulerProvider.Dispatcher)
                        .Subscribe(newBrowserVersionAvailable =>
                        {
                            var reason = newBrowserVersionAvailable ? "NewBrowserVersionAvailable" : "UserIdle";
                            Serilog.Log.Information("Closing idle webview {Reason} {WebviewContext}", reason, ComponentName);
                            Close();
                        });


            _disposable = DisposableExtensions.Combine(
                closeOnFeatureRemoved,
                messagesSubscriber,
                autoCloseDisposable,
                _messageReceiverSubject,
                _messageSenderSubject);

        }
        public override string ComponentName { get; }

        public override Task OpenWindow(string newWindowUrl)
        {
            Serilog.Log.Warning("Opening window from SelfBookWebviewViewModel not supported");
            return Task.CompletedTask;
        }

        public void UpdateUrl(UrlUpdateType type, string value)
        {
            Serilog.Log.Warning("SelfBookWebviewViewModel should not updated");
        }

        public override IObservable<Uri> GetObservableUrlChanges() => Observable.Empty<Uri>();

        public override void NavigationStarting()
        {
            // A new navigation clears the success and message flags, so the window cannot be
            // hidden until this page loads successfully and sends a message.
            _isNavigationCompletedSuccess = false;
            _hasReceivedAMessage = false;
        }

        public override Action Close { get; }

        public override Action CloseAndReopenWindow { get; }

        public override Action OnHide { get; } = () => { };

        public override ICommand ErrorPageCloseCommand { get; }


        public override void NavigationCompleted(bool isSuccess)
        {
            _isNavigationCompletedSuccess = isSuccess;
        }

        public override bool DoesWebviewPollMedicalRecord => false;

        public override void OnReceivedMessageFromWebview(string message)
        {
            _hasReceivedAMessage = true;
            _messageReceiverSubject.SafeOnNext(message);
        }

        public override IObservable<string> GetObservableMessagesForWebview() => _messageSenderSubject.SafeObservable();

        /// <summary>
        /// This property is not marked override, unlike HideOnClose.
        /// </summary>
        public bool SupportHideOnClose => true;

        /// <summary>
        /// The window is hidden instead of closed only when all of these hold: closing was not
        /// forced, the page has sent a message, no browser upgrade is pending, and the last
        /// navigation succeeded.
        /// </summary>
        public override bool HideOnClose => !_skipHideOnClose && _hasReceivedAMessage && !_latestNewBrowserVersionAvailable.LatestValue && _isNavigationCompletedSuccess;

        public override void Dispose()
        {
            // Subscriptions are released before Close runs, so no timer or feature-flag
            // subscription can fire during the final close.
            base.Dispose();
            _disposable.Dispose();
            Serilog.Log.Information("Closing self book configuration when disposing SelfBookWebviewViewModel");
            // Close is run through PerformSafe, so an exception from the close callback is logged
            // at Error level rather than escaping Dispose.
            PerformSafe.Action(Close, "Error when closing self book configuration", LogEventLevel.Error);
        }
    }
}
