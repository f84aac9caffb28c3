/*
 * Backs the dictation WebView window. It relays string messages between the page and a dictation
 * message processor, turns on the dictation hotkeys, and decides whether closing the window should
 * only hide it. Messages from the page enter _messageReceiverSubject and reach the processor on
 * the thread pool. The processor's outgoing messages are pushed into _messageSenderSubject, which
 * the host reads through GetObservableMessagesForWebview. A close signal from the processor hides
 * the window rather than closing it. Every subscription is held in _disposable, which Dispose ends
 * after turning off the transfer hotkey.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Routing;
using valviRel.ServiceLayer.Services.ActivityMonitoring;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.ServiceLayer.Services.MedicalRecordManagement;
using valviRel.ServiceLayer.Services.SideNavBar;
using valviRel.Shared.Constants;
using valviRel.Shared.Enums;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.UI.WebViews;
using Valvirel.Library.Extensions.Analytics;
using Microsoft.Web.WebView2.Core;
using Serilog.Events;
using valviRel.Shared.Classes;
using Sentry;

namespace valviRel.UI.Webviews
{
    // Handles accessing logic and data to be exposed to Webview
    public class DictationWebviewViewModel : WebviewBase
    {
        /// <summary>
        /// Created once per instance. Every _SetLogContext call tags its log context with this
        /// value, so log entries from all of this view model's callbacks can be grouped.
        /// </summary>
        private readonly string _correlationId = Guid.NewGuid().ToString();
        /// <summary>
        /// Carries raw messages from the page, fed by OnReceivedMessageFromWebview, to the
        /// processor subscription set up in the constructor.
        /// </summary>
        private readonly DisposeSafeSubject<string> _messageReceiverSubject = DisposeSafe.CreateSubject<string>();
        /// <summary>
        /// Carries messages bound for the page: the processor's output and the clear request sent
        /// by OnHide.
        /// </summary>
        private readonly DisposeSafeSubject<string> _messageSenderSubject = DisposeSafe.CreateSubject<string>();
        private readonly IUriOpenerService _uriOpenerService;
        private readonly CompositeDisposable _disposable;
        private readonly IGlobalHotkeyService _globalHotkeyService;
        /// <summary>
        /// Set by Close. Once it is true, HideOnClose stays false for the rest of this instance.
        /// </summary>
        private bool _skipHideOnClose;
        /// <summary>
        /// Outcome of the most recent NavigationCompleted. A failed or unfinished load makes
        /// HideOnClose false.
        /// </summary>
        private bool _isNavigationCompletedSuccess;

        public DictationWebviewViewModel(ICookieStore cookieStore, IWebView2InstallationVersion webView2InstallationVersion, IApiConstants apiConstants, IPatientWorkflowWindowTracker workflowWindowTracker,
            IWebviewUrlProvider webviewUrlProvider, ISystemCalls systemCalls, IDesktopSchedulerProvider schedulerProvider, IMemoryUsageLogger memoryUsageLogger,
            IUriOpenerService uriOpenerService, ServiceLayer.Services.LinkedBrowserSession.IDictationMessageProcessor messageProcessor, IGlobalHotkeyService globalHotkeyService,
            Action fnClose, Action fnHide, Action openWebView, IWebview2EnvironmentHandler webview2EnvironmentHandler) :
            base(cookieStore, webView2InstallationVersion, apiConstants, workflowWindowTracker, webviewUrlProvider, systemCalls, schedulerProvider, memoryUsageLogger, webview2EnvironmentHandler)
        {
            using (_SetLogContext())
            {
                _disposable = new CompositeDisposable();
                
                _uriOpenerService = uriOpenerService;
                _globalHotkeyService = globalHotkeyService;
                
                // Setting _skipHideOnClose before fnClose makes HideOnClose false, so the window
                // is really closed instead of hidden.
                Close = () =>
                {
                    _skipHideOnClose = true;
                    fnClose();
                };

                // Closes this window through Close, so it is not merely hidden, and then opens a
                // new one with openWebView.
                CloseAndReopenWindow = () =>
                {
                    Close();
                    openWebView();
                };

                // Records the error page close click with this component's name and SessionId,
                // then closes for real.
                ErrorPageCloseCommand = new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.WebView2().TrackErrorPageCloseClick(ComponentName, SessionId);
                    Close();
                });

                // A close request from the processor calls fnHide, not Close. _skipHideOnClose
                // therefore stays false, and the window can be shown again later.
                var d = messageProcessor.GetObservableCloseWindow()
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Subscribe(_ =>
                    {
                        using (_SetLogContext())
                        {
                            fnHide();
                        }
                    });
                _disposable.Add(d);

                // Processing happens on the thread pool, so OnReceivedMessageFromWebview returns
                // without waiting for the processor.
                var e = _messageReceiverSubject.SafeObservable()
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Subscribe(x =>
                    {
                        using (_SetLogContext())
                        {
                            messageProcessor.OnReceivedMessageFromWeb(x);
                        }
                    });
                _disposable.Add(e);

                // Processor output is forwarded into _messageSenderSubject, whose observable the
                // host reads to deliver messages to the page.
                var f = messageProcessor.GetObservableMessagesForWeb()
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Subscribe(x =>
                    {
                        using (_SetLogContext())
                        {
                            _messageSenderSubject.SafeOnNext(x);
                        }
                    });
                _disposable.Add(f);

                // Both hotkeys are turned on here. Each press goes to the message processor on the
                // thread pool.
                _globalHotkeyService.ActivateHotkey(HotkeyCommand.TransferDictationContent);
                _globalHotkeyService.ActivateHotkey(HotkeyCommand.StartStopDictation);

                // Both subscriptions share the pressed-hotkey observable, each filtered to one
                // command, so a press triggers only the matching processor call. Unlike the
                // message pipelines, these callbacks run without _SetLogContext.
                var g = _globalHotkeyService.GetHotkeyPressedObservable()
                    .Where(x => x == HotkeyCommand.TransferDictationContent)
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Subscribe(_ => messageProcessor.OnTransferRequested());
                _disposable.Add(g);
                
                var h = _globalHotkeyService.GetHotkeyPressedObservable()
                    .Where(x => x == HotkeyCommand.StartStopDictation)
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Subscribe(_ => messageProcessor.OnToggleRecordingRequested());
                _disposable.Add(h);
            }
        }

        /// <summary>
        /// Relaxes the base class default of Strict to Lax for this window's cookies.
        /// </summary>
        public override CoreWebView2CookieSameSiteKind CookiesPolicy => CoreWebView2CookieSameSiteKind.Lax;

        public override string ComponentName => "Dictation";

        /// <summary>
        /// Runs on another thread through TaskRun. Unlike WebviewViewModel.OpenWindow, every valid
        /// URL goes to the URI opener service and nothing is routed into the app. A URL that does
        /// not parse after CreateLaunchableUrl is logged at Information level and dropped. The
        /// doubled braces in the interpolated string leave a literal {url} placeholder for Serilog
        /// to fill.
        /// </summary>
        public override async Task OpenWindow(string newWindowUrl)
        {
            await _systemCalls.TaskRun(() =>
            {
                using (_SetLogContext())
                {
                    string launchableUrl = newWindowUrl.CreateLaunchableUrl();
                    if (launchableUrl.TryParseUri() == null)
                    {
                        Log.Information($"[Dictation][OpenWindow] Webview attempt to open invalid url: {{url}}", newWindowUrl);
                        return;
                    }

                    bool success = _uriOpenerService.Open(launchableUrl);

                    if (!success)
                    {
                        Log.Warning("[Dictation][OpenWindow] Failed opening new window: {newWindowUrl}", newWindowUrl);
                    }
                }
            });
        }

        /// <summary>
        /// Pushes a new Sentry scope tagged with product Dictation and creates an operation log
        /// context keyed by _correlationId. It returns the Sentry scope combined with that log
        /// context, for the caller's using block to dispose.
        /// </summary>
        private IDisposable _SetLogContext()
        {
            OperationLogContext logContext = OperationLogContext.CreateLogContextForOperation(nameof(DictationWebviewViewModel), _correlationId);
            IDisposable sentryContext = SentrySdk.PushScope();
            SentrySdk.ConfigureScope(scp =>
            {
                scp.SetTag("product", "Dictation");
            });
            return sentryContext.Combine(logContext);
        }

        /// <summary>
        /// Reports no URL changes and ignores navigation start, so _isNavigationCompletedSuccess
        /// keeps its last value until the next NavigationCompleted.
        /// </summary>
        public override IObservable<Uri> GetObservableUrlChanges() { return Observable.Empty<Uri>(); }
        public override void NavigationStarting() { }
        public override Action CloseAndReopenWindow { get; }

        public override void NavigationCompleted(bool isSuccess)
        {
            _isNavigationCompletedSuccess = isSuccess;
        }

        public override Action Close { get; }

        /// <summary>
        /// Hiding sends a clear-dictaphone request to the page through the same channel as
        /// processor output.
        /// </summary>
        public override Action OnHide => () =>
        {
            _messageSenderSubject.SafeOnNext(_ClearDictaphoneJsonRequest());
        };

        public override ICommand ErrorPageCloseCommand { get; }

        public override bool DoesWebviewPollMedicalRecord => false;

        public override void OnReceivedMessageFromWebview(string message)
        {
            _messageReceiverSubject.SafeOnNext(message);
        }

        public override IObservable<string> GetObservableMessagesForWebview() { return _messageSenderSubject.SafeObservable(); }

        /// <summary>
        /// Hides instead of closing only when Close has not been called and the last navigation
        /// succeeded. For example, after a failed load the window closes even though Close was
        /// never called.
        /// </summary>
        public override bool HideOnClose => !_skipHideOnClose && _isNavigationCompletedSuccess;

        /// <summary>
        /// Subscriptions are disposed before Close runs, so processor and hotkey callbacks stop
        /// first. Close is wrapped by PerformSafe.Action, which is given an Error log level and a
        /// message.
        /// </summary>
        public override void Dispose()
        {
            // Only the transfer hotkey is turned off here. The toggle-recording hotkey stays on:
            // the toolbar opens dictation with it, and DictationService decides when it is on.
            _globalHotkeyService.DeactivateHotkey(HotkeyCommand.TransferDictationContent);
            _disposable.Dispose();
            PerformSafe.Action(Close, "Error when closing inbox", LogEventLevel.Error);
            base.Dispose();
        }
        
        /// <summary>
        /// Builds a new ClearDictaphoneRequest and serializes it with camelCase names and enums as
        /// strings. It logs the request's RequestId and Type, then returns the JSON.
        /// </summary>
        private static string _ClearDictaphoneJsonRequest()
        {
            ClearDictaphoneRequest clearDictaphoneRequest = new();

            string toReturn = clearDictaphoneRequest.SerializeCamelCaseAndStringEnums();
            Log.Information("NativeToWebMessage: {RequestId} {RequestType}", clearDictaphoneRequest.RequestId, clearDictaphoneRequest.Type);
            return toReturn;
        }
    }
}
