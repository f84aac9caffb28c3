/*
 * Web view model for a page at one fixed URL, used here for attachment previews. Close and reopen
 * are supplied by the caller. URL updates, new windows and incoming messages are not supported and
 * only log a warning. The window is never hidden on close. When navigation completes, it records
 * the render time measured from when the model was built.
 */
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.ServiceLayer.Services.Webview;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.WebViews
{
    public class StaticWebviewViewModel : WebviewBase
    {
        /// <summary>
        /// This tracker is static, so every instance shares one patient-thread analytics tracker.
        /// </summary>
        private static readonly AnalyticsPatientThreadTracker _threadTracker = DesktopAnalytics.Tracker.PatientThread();
        /// <summary>
        /// Captured when the field initialises, so the render time measured later includes all of
        /// the constructor work.
        /// </summary>
        private readonly DateTimeOffset _initialisedTimestamp = DateTimeOffset.UtcNow;

        public StaticWebviewViewModel(
            ICookieStore cookieStore,
            IWebView2InstallationVersionSupport webView2InstallationVersionSupport,
            IApiConstants apiConstants,
            Uri url,
            Action fnClose,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
            string componentName,
            ISystemCalls systemCalls,
            IDesktopSchedulerProvider schedulerProvider,
            IWebView2StartupArgsProvider webView2StartupArgsProvider,
            Action openWebView)
            : base(cookieStore,
                webView2InstallationVersionSupport,
                apiConstants,
                patientWorkflowWindowTracker,
                new FixedUrlProvider(url),
                systemCalls,
                schedulerProvider,
                webView2StartupArgsProvider)
        {
            // Close is assigned the caller's delegate directly, with no extra state, because this
            // view model never hides on close.
            Close = fnClose;
            ComponentName = componentName;
            // The old window is closed before openWebView creates its replacement.
            CloseAndReopenWindow = () =>
            {
                fnClose();
                openWebView();
            };

            ErrorPageCloseCommand = new RelayCommand(() =>
            {
                DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                Close();
            });
        }
        public override string ComponentName { get; }

        public override Action Close { get; }

        public override Task OpenWindow(string newWindowUrl)
        {
            Serilog.Log.Warning("Opening window from static webview not supported");
            return Task.CompletedTask;
        }

        public override void UpdateUrl(UrlUpdateType type, string value)
        {
            Serilog.Log.Warning("StaticWebview should not update conversation id");
        }

        public override IObservable<Uri> GetObservableUrlChanges() => Observable.Empty<Uri>();

        public override Action CloseAndReopenWindow { get; }

        /// <summary>
        /// Left empty, since there is no per-navigation state to reset.
        /// </summary>
        public override void NavigationStarting()
        {

        }

        public override ICommand ErrorPageCloseCommand { get; }

        public override void NavigationCompleted(DateTimeOffset timestamp, bool isSuccess)
        {
            // The elapsed time is reported in milliseconds under the fixed "PreviewAttachment"
            // label, whatever componentName was given. For example, construction at 0 ms and
            // completion at 350 ms reports 350. This runs whether or not the navigation succeeded.
            _threadTracker.TrackWebViewRendered("PreviewAttachment", this.WebView2Version, (timestamp - _initialisedTimestamp).TotalMilliseconds);
        }

        public override bool DoesWebviewPollMedicalRecord => false;

        public override void OnReceivedMessageFromWebview(string message)
        {
            Serilog.Log.Warning("StaticWebview should not have received message");
        }

        /// <summary>
        /// An empty stream completes at once, so no messages are ever pushed to the page.
        /// </summary>
        public override IObservable<string> GetObservableMessagesForWebview() => Observable.Empty<string>();

        public override bool SupportHideOnClose => false;

        public override bool HideOnClose => false;
    }
}
