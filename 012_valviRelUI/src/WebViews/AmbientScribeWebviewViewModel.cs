/*
 * Hosts the ambient scribe page in a WebView2 window and relays messages between the page, a
 * scribe message processor and a system audio recorder. Strings from the page go into a receiver
 * subject and reach the processor on the thread pool. Processor output, and recorder events
 * serialized to JSON, both go into a single sender subject that the page reads through
 * GetObservableMessagesForWebview. The processor also emits booleans that start or stop the
 * recorder. Every callback opens its own log and Sentry scope through _SetLogContext, tagged with
 * one correlation id per view model instance.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Sentry;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services.AmbientScribe;
using Valvirel.Library.Extensions;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Serilog.Extensions.Logging;
using Tandem.Audio;
using System.Windows.Input;
using DisposeSafeExtensions = Valvirel.Library.Extensions.DisposableExtensions;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Services;
using System.Text.RegularExpressions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.Messaging.Inbox;
using System.Reactive.Linq;
using valviRel.UI.Webviews;
using valviRel.ServiceLayer.Services.Telemetry.Messaging;
using valviRel.Shared.Constants;

namespace valviRel.UI.WebViews
{
    public class AmbientScribeWebviewViewModel : WebviewBase
    {
        /// <summary>
        /// Inbound strings from the page; the constructor subscription hands them to the message
        /// processor on the thread pool.
        /// </summary>
        private readonly DisposeSafeSubject<string> _messageReceiverSubject = DisposeSafe.CreateSubject<string>();
        /// <summary>
        /// The one outbound stream to the page, fed by processor messages and by serialized
        /// recorder events.
        /// </summary>
        private readonly DisposeSafeSubject<string> _messageSenderSubject = DisposeSafe.CreateSubject<string>();
        /// <summary>
        /// Owns the constructor's subscriptions and the audio recorder, so Dispose releases all of
        /// them together.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        private readonly IUriOpenerService _uriOpenerService;
        private readonly IIdentityProvider _identityProvider;
        /// <summary>
        /// Injected, but owned here: it is added to _disposable in the constructor and disposed
        /// along with this view model.
        /// </summary>
        private IWrappedSystemAudioRecorder _systemAudioRecorder;
        /// <summary>
        /// Generated once per instance and passed to every log context, so entries from one window
        /// share a correlation id.
        /// </summary>
        private readonly string _correlationId = Guid.NewGuid().ToString();

        public AmbientScribeWebviewViewModel(
            ICookieStore cookieStore,
            IWebView2InstallationVersion webView2InstallationVersion,
            IApiConstants apiConstants,
            IPatientWorkflowWindowTracker workflowWindowTracker,
            IWebviewUrlProvider webviewUrlProvider,
            ISystemCalls systemCalls,
            IDesktopSchedulerProvider schedulerProvider,
            IUriOpenerService uriOpenerService,
            IIdentityProvider identityProvider,
            IAmbientScribeMessageProcessor messageProcessor,
            IMemoryUsageLogger memoryUsageLogger,
            IWrappedSystemAudioRecorder systemAudioRecorder,
            Action fnClose,
            Action openWebView,
            IWebview2EnvironmentHandler webview2EnvironmentHandler
        ) : base(
            cookieStore,
            webView2InstallationVersion,
            apiConstants,
            workflowWindowTracker,
            webviewUrlProvider,
            systemCalls,
            schedulerProvider,
            memoryUsageLogger,
            webview2EnvironmentHandler
        )
        {
            // This scope covers only the constructor body; the subscriptions below fire later, so
            // each callback opens its own context.
            using (_SetLogContext())
            {
                _uriOpenerService = uriOpenerService;
                _identityProvider = identityProvider;
                _systemAudioRecorder = systemAudioRecorder;
                // Recorder events carry objects, not strings, so _SendToWeb serializes them before
                // they join the outbound stream.
                _systemAudioRecorder.OnSendMessageToWeb += (_, message) => { _SendToWeb(message); };
                _disposable.Add(_systemAudioRecorder);

                Close = fnClose;
                // Close runs before openWebView, so the current window is closed before a
                // replacement is requested.
                CloseAndReopenWindow = () =>
                {
                    Close();
                    openWebView();
                };
                // Records the click in analytics with ComponentName and SessionId, then closes the
                // window.
                ErrorPageCloseCommand = new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                    Close();
                });

                // --- Web messaging
                _disposable.Add(messageProcessor
                    .GetObservableMessagesForWeb()
                    .ObserveOn(schedulerProvider.ThreadPool)
                    .Subscribe(x =>
                    {
                        // Runs on a thread-pool thread outside the constructor's scope, so it
                        // needs a fresh log context.
                        using (_SetLogContext())
                        {
                            _messageSenderSubject.SafeOnNext(x);
                        }
                    }));

                _disposable.Add(_messageReceiverSubject
                    .SafeObservable()
                    .ObserveOn(schedulerProvider.ThreadPool)
                    .Subscribe(x =>
                    {
                        using (_SetLogContext())
                        {
                            messageProcessor.OnReceivedMessageFromWeb(x);
                        }
                    }));

                // Each true starts recording and each false stops it, on the thread pool.
                _disposable.Add(messageProcessor
                    .GetObservableShouldRecordSystemAudio()
                    .ObserveOn(schedulerProvider.ThreadPool)
                    .Subscribe(_ToggleSystemAudioRecording));
            }
        }

        private void _ToggleSystemAudioRecording(bool shouldBeRecording)
        {
            using var _ = _SetLogContext();

            // A start while already recording restarts with a new recorder, because the wrapper
            // stops first; a stop while idle does nothing.
            if (shouldBeRecording) _systemAudioRecorder.StartRecording();
            else _systemAudioRecorder.StopRecording();
        }

        private void _SendToWeb(object message)
        {
            // Camel-case naming turns a property such as Status into "status" in the JSON the page
            // receives.
            var messageString = JSONHelpers.SerializeCamelCasePropertyNames(message);
            _messageSenderSubject.SafeOnNext(messageString);
        }

        // --- Abstract members

        public override CoreWebView2CookieSameSiteKind CookiesPolicy { get; } =
            CoreWebView2CookieSameSiteKind.Lax;

        public override string ComponentName { get; } = "AmbientScribe";

        /// <summary>
        /// Runs off the calling thread and applies the checks in order: unparsable URLs, then the
        /// video host, then the domain allowlist. Only URLs that pass all three reach the opener.
        /// </summary>
        public override async Task OpenWindow(string newWindowUrl) =>
            await _systemCalls.TaskRun(() =>
            {
                using var _ = _SetLogContext();

                // TryParseUri returns null when the launchable form is not a valid URI; such URLs
                // are logged at Information level and dropped.
                var launchableUrl = newWindowUrl.CreateLaunchableUrl();
                var newUri = launchableUrl.TryParseUri();
                if (newUri is null)
                {
                    Log.Information("[Scribe][OpenWindow] Webview attempt to open invalid url: {url}", newWindowUrl);
                    return;
                }
                else if (newUri.AbsoluteUri.StartsWith("https://www.loom.com"))
                {
                    Log.Information("[Scribe][OpenWindow] Webview attempt to open up video on external site: {url}",
                        newWindowUrl);
                    return;
                }
                else
                {
                    // Open the URL in an external browser only if it belongs to one of the allowed domains
                    var ValvirelUrlPattern = @"^https:\/\/([a-zA-Z0-9-]+\.)*vendor\.example(\/.*)?$";
                    bool isValvirelUrl = Regex.IsMatch(newUri.AbsoluteUri, ValvirelUrlPattern, RegexOptions.IgnoreCase);
                    var TandemUrlPattern = @"^https:\/\/([a-zA-Z0-9-]+\.)*scribe\.example(\/.*)?$";
                    bool isTandemUrl = Regex.IsMatch(newUri.AbsoluteUri, TandemUrlPattern, RegexOptions.IgnoreCase);
                    // Plain case-insensitive prefix test, so any path under that help-center
                    // prefix passes.
                    bool isIntercomHelpUrl = newUri.AbsoluteUri.StartsWith("https://intercom-help.eu/scribe-eu",
                        StringComparison.OrdinalIgnoreCase);

                    // A URL that matches none of the three is logged at Warning level and not
                    // opened.
                    if (!isValvirelUrl && !isTandemUrl && !isIntercomHelpUrl)
                    {
                        Log.Warning("[Scribe][OpenWindow] Attempted to open a url that is not allowed: {url}",
                            newWindowUrl);
                        return;
                    }
                }

                // Open reports failure through its return value; a false result is logged, not
                // thrown.
                if (!_uriOpenerService.Open(launchableUrl))
                {
                    Log.Warning("[Scribe][OpenWindow] Failed opening new window: {newWindowUrl}", newWindowUrl);
                }
            });

        /// <summary>
        /// Builds a script that loads the survey library and tags the visitor. For any page outside
        /// the scribe app's prefix it returns null instead of a script.
        /// </summary>
        public override string GetScriptToInject(string sourceUrl)
        {
            using var _ = _SetLogContext();

            // Case-insensitive prefix comparison, so differences in scheme or host casing still
            // match.
            if (!sourceUrl.StartsWith("https://app.scribe.example", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            // The current user's analytics identifier, which is interpolated into the script as
            // the user_id trait.
            var visitorId = _identityProvider.GetUser().AnalyticsUserIdentifier;

            // In this verbatim interpolated string, doubled braces become single JavaScript braces
            // and doubled quotes become single quotes. The first function inserts the survey
            // script asynchronously before the page's first script tag. The second sets the trait
            // at once if the library's global already exists, and otherwise waits for its ready
            // event.
            return @$"(function (w) {{
  var s = document.createElement('script');
  s.src = 'https://survey.survicate.com/workspaces/YOUR_SURVICATE_WORKSPACE_ID/web_surveys.js';
  s.async = true;
  var e = document.getElementsByTagName('script')[0];
  e.parentNode.insertBefore(s, e);
}})(window);

(function(w) {{
  function setAttributes() {{
    w._sva.setVisitorTraits({{
      user_id: ""{visitorId}""
    }});
  }}
  if (w._sva) {{
    setAttributes();
  }} else {{
    w.addEventListener(""SurvicateReady"", setAttributes);
  }}
}})(window);";
        }


        #region Changing URL logic - this logic remains the same no matter which Webview2-based module (eg Inbox, Directory etc) is being accessed

        // Subject poked with new values by the ViewModel
        private readonly DisposeSafeSubject<Uri> _uriSubject = DisposeSafe.CreateSubject<Uri>();

        // Generic method to poke the new value into the subject
        public void UpdateUrl(string value)
        {
            using var _ = _SetLogContext();

            // new Uri throws for a relative or malformed string, and in that case nothing is
            // pushed.
            var uri = new Uri(value);
            _uriSubject.SafeOnNext(uri);
        }

        // Subscribed to by classes that are interested in the URL changing
        public override IObservable<Uri> GetObservableUrlChanges() => _uriSubject.SafeObservable();

        #endregion

        /// <summary>
        /// Left empty on purpose. The directory view model uses this hook to reset its processor.
        /// </summary>
        public override void NavigationStarting()
        {
            // Single purpose logic that HAS to be in the subclass. Can be a noop for other modules.
        }

        public override Action CloseAndReopenWindow { get; }

        public override Action Close { get; }

        public override Action OnHide { get; } = () => { };

        public override ICommand ErrorPageCloseCommand { get; }

        public override void NavigationCompleted(bool isSuccess)
        {
            // Inbox specific behaviour, we don't need this for the ambient scribe
        }

        public override bool DoesWebviewPollMedicalRecord { get; }= true;

        /// <summary>
        /// Only enqueues the message and returns. The processor handles it later on the thread
        /// pool.
        /// </summary>
        public override void OnReceivedMessageFromWebview(string message)
        {
            _messageReceiverSubject.SafeOnNext(message);
        }

        public override IObservable<string> GetObservableMessagesForWebview()
        {
            return _messageSenderSubject.SafeObservable();
        }

        public override bool HideOnClose => false;

        public override bool RequiresUserActivation => true;

        /// <summary>
        /// Combines an operation log context (class name plus correlation id) with a pushed Sentry
        /// scope tagged with the product. Disposing the returned value releases both, and every
        /// caller here does so through using.
        /// </summary>
        private IDisposable _SetLogContext()
        {
            var messagingLogContext = OperationLogContext.CreateLogContextForOperation(
                nameof(AmbientScribeWebviewViewModel),
                _correlationId
            );

            var scope = SentrySdk.PushScope();
            SentrySdk.ConfigureScope(scp =>
            {
                scp.SetTag("product", "Scribe");
            });

            return DisposeSafeExtensions.Combine(scope, messagingLogContext);
        }

        public override void Dispose()
        {
            // Subscriptions and the recorder are released before the base class tears down the
            // webview.
            _disposable.Dispose();
            base.Dispose();
        }
    }
}
