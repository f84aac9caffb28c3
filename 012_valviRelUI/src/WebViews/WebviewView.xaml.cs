/*
 * Hosts a WebView2 browser control inside a WPF view and drives it from an IWebviewViewModel taken
 * from the data context. On a data-context change the view records the model's identity, wires
 * control-level events and then creates the WebView2 with a per-component profile. The
 * initialization-completed handler then loads cookies, applies settings, hooks core events and
 * subscribes to the model's message and URL streams, and only after that sets the source.
 * Navigation, process-failure, permission and close events feed back into the model, and failures
 * end in a page shown by WebviewErrorHandlerView. Two TrackedObservables sets separate hooks that
 * live with the view from subscriptions that belong to one WebView2 control, so the control can be
 * thrown away and rebuilt.
 */
using Valvirel.Library.Extensions;
using valviRel.DotNetExtensions;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.UI.ToastNotifications;
using valviRel.UI.ViewModel;
using valviRel.UI.Webviews;
using Sentry;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using valviRel.Desktop.Shared.ViewModels;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Serilog.Events;
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using valviRel.ServiceLayer;
using valviRel.UI.Shared;

namespace valviRel.UI.WebViews 
{
    public partial class WebviewView
    {
        /// <summary>
        /// Registrations that live as long as the view itself: the loaded, data-context and unload
        /// hooks, plus the window-cover tracking added for models that poll the medical record.
        /// </summary>
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        /// <summary>
        /// Subscriptions bound to the current WebView2 control. They are disposed on unload and
        /// before a reinitialisation swaps in a new control, so the old control's tracked handlers
        /// and message/URL subscriptions are released.
        /// </summary>
        private readonly TrackedObservables _trackedWebviewObservables = new TrackedObservables();
        /// <summary>
        /// Counts refreshes still pending after a cancelled login navigation. A refresh is only
        /// tried while this is zero, and a successful navigation decrements it, so only one
        /// automatic refresh can be outstanding at a time.
        /// </summary>
        private int _manualRefreshCount;
        /// <summary>
        /// Limit used by _ReInitialiseWebview. The fourth consecutive attempt (counter 4 &gt; 3)
        /// shows the error page instead of rebuilding the control.
        /// </summary>
        private const int _maxReInitialiseAttempts = 3;
        /// <summary>
        /// Number of consecutive reinitialisations. It is reset to zero by the next successful
        /// navigation.
        /// </summary>
        private int _reInitialiseAttemptCount;
        /// <summary>
        /// Identity passed to the logger calls and the error handler. Its fields are filled from
        /// the model on a data-context change, and the component name also chooses the browser
        /// profile.
        /// </summary>
        private readonly WebviewInstanceInformation _webviewInstanceInformation = new WebviewInstanceInformation();
        /// <summary>
        /// Timestamps for view open, init handler, first navigation and content loading. They are
        /// logged together each time a navigation completes.
        /// </summary>
        private WebviewMonitoringData _webviewMonitoringData;
        /// <summary>
        /// Set on unload and cleared on load. It lowers the log level of init failures after
        /// unload, lets the aborted-initialisation catch apply, and stops messages being posted
        /// once the view is gone.
        /// </summary>
        private bool _isViewUnloaded;
        private readonly WebviewErrorHandlerView _webviewErrorHandler;


        public WebviewView()
        {
            // ViewOpened is the baseline against which the later monitoring timestamps are read.
            _webviewMonitoringData = new WebviewMonitoringData
            {
                ViewOpened = DateTimeOffset.UtcNow
            };

            // Receives the same instance-information object, so it sees the identity fields once
            // they are filled in later.
            _webviewErrorHandler = new WebviewErrorHandlerView(_webviewInstanceInformation);
            InitializeComponent();
            // WebviewErrorHandlerControl only exists after InitializeComponent, so the handler can
            // only be placed into it at this point.
            WebviewErrorHandlerControl.Content = _webviewErrorHandler;

            // All further setup is driven by these two hooks; the constructor itself never touches
            // the WebView2.
            _trackedObservables.RegisterOnLoaded(this, _RegisterOnLoaded);
            _trackedObservables.RegisterOnDataContextChanged(this, _RegisterOnDataContextChanged);
        }

        /// <summary>
        /// Returns the live object, not a snapshot, so callers see the fields that
        /// _RegisterOnDataContextChanged fills in later.
        /// </summary>
        public WebviewInstanceInformation GetWebviewInstanceInformation() => _webviewInstanceInformation;

        /// <summary>
        /// Checks that the runtime is available, builds controller options with a per-component
        /// profile name and awaits EnsureCoreWebView2Async. The rest of setup continues in the
        /// InitializationCompleted handler, which _SetupWebviewEvents registers before this method
        /// runs.
        /// </summary>
        private async Task _InitializeAsync(IWebviewViewModel model)
        {
            // An empty or whitespace component name makes this view use the bare prefix profile
            // (see below), which other unnamed views would share; that is why it is logged as a
            // warning.
            if (_webviewInstanceInformation.ComponentName.IsNullEmptyOrWhiteSpace())
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Webview initialising using shared profile", LogEventLevel.Warning);
            }

            try
            {
                // When the runtime is not installed or not supported, the dedicated page is shown
                // and the method returns before any environment is requested.
                if (model.WebView2Version.IsNotInstalledOrSupported)
                {
                    WebviewLogger.LogWithContext(_webviewInstanceInformation, "Webview not installed/supported on machine {versionDetails}", LogEventLevel.Information, null, model.WebView2Version);
                    _DisplayWebviewNotInstalledErrorPage(model.ErrorMessagesContent);
                    return;
                }
                var environment = await model.GetWebview2Environment();
                CoreWebView2ControllerOptions coreWebView2ControllerOptions = environment.CreateCoreWebView2ControllerOptions();
                string profilePrefix = Webview2FileLocation.WebView2ProfilePrefix;
                // Example: prefix P with component "Notes" gives profile "P_Notes", while an empty
                // name gives just "P". Separate profiles keep separate cookie and storage data.
                coreWebView2ControllerOptions.ProfileName = _webviewInstanceInformation.ComponentName.IsNullEmptyOrWhiteSpace()
                    ? profilePrefix
                    : $"{profilePrefix}_{_webviewInstanceInformation.ComponentName}";
                await Webview.EnsureCoreWebView2Async(environment, coreWebView2ControllerOptions);
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Webview2 runtime least stable version initialisation complete - {WebView2LeastStableVersion}", LogEventLevel.Information, null, environment.BrowserVersionString);
            }
            catch (COMException e) when (e.Message.StartsWith("Operation aborted") && _isViewUnloaded)
            {
                // Treated as harmless only when the COM message starts with "Operation aborted"
                // and the view is already unloaded: it is logged at Information and no error page
                // is shown. An abort while the view is still loaded falls through to the general
                // catch.
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2 initialisation aborted", LogEventLevel.Information, e);
            }
            catch (Exception e)
            {
                // Every other failure, including an abort while loaded, goes to the repair page or
                // the generic error page.
                _InitialisationFailure(model, e);
            }
        }

        /// <summary>
        /// Picks the repair page or the generic "InitialisationError" page. The compiler fills in
        /// the caller name, so the log shows which path failed, and the whole handling runs inside
        /// PerformSafeWithLogContext with its own failure message.
        /// </summary>
        private void _InitialisationFailure(IWebviewViewModel model, Exception? exception = null, [CallerMemberName] string caller = null)
        {
            WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () =>
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Webview2 initialisation failed {Caller}", LogEventLevel.Information, exception, caller);
                
                // The repair case takes priority; the return keeps the generic error page from
                // replacing it.
                if (model.WebView2Version.NeedsRepair)
                {
                    WebviewLogger.LogWithContext(_webviewInstanceInformation, "Webview needs to be repaired {versionDetails}", LogEventLevel.Information, null, model.WebView2Version);
                    _DisposeAndShowWebviewNeedsRepairErrorPage(model.ErrorMessagesContent);
                    return;
                }
                _DisposeAndShowErrorPage(model, "InitialisationError");
            }, "WebView2 could not handle failure {Caller}", caller);
        }

        /// <summary>
        /// Runs on every Loaded event. It clears the unloaded flag and, through the view-lifetime
        /// set, binds _CleanupDuringUnload for the current data context to the following unload.
        /// </summary>
        private void _RegisterOnLoaded()
        {
            _isViewUnloaded = false;
            WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebviewView loaded");
            this.WithDataContextOf((IWebviewViewModel vm) => _trackedObservables.BindDisposeOnUnloaded(this, () => _CleanupDuringUnload(vm)));
        }

        /// <summary>
        /// Sets the unloaded flag before anything is disposed, so events raised during disposal see
        /// the view as gone. The order is: unregister from the memory logger, release control
        /// subscriptions, then dispose the control.
        /// </summary>
        private void _CleanupDuringUnload(IWebviewViewModel model)
        {
            WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebviewView unloaded");
            _isViewUnloaded = true;
            WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () =>
            {
                model.MemoryUsageLogger.Unregister(_webviewInstanceInformation);
                _trackedWebviewObservables.Dispose();
                Webview.Dispose();
            }, "Failed to cleanup during unload");
        }

        /// <summary>
        /// Fills the instance information before anything else, so the profile name and every later
        /// log line carry the component name, version and session.
        /// </summary>
        private async Task _RegisterOnDataContextChanged()
        {
            await Webview.WithDataContextOfAsync(async (WebviewBase model) =>
            {
                _webviewInstanceInformation.ComponentName = model.ComponentName;
                _webviewInstanceInformation.WebviewVersion = model.WebView2Version.InstalledVersionFromLibrary;
                _webviewInstanceInformation.SessionId = model.SessionId;

                // Only models that poll the medical record get tracking of whether another window
                // fully covers this view. It is tied to the view-lifetime set, not the control
                // set.
                if (model.DoesWebviewPollMedicalRecord)
                {
                    PatientInteractionViewHelpers.RegisterAnyOtherWindowFullyCoversThis(this, model, _trackedObservables);
                }

                // Setup webview event listening
                _SetupWebviewEvents(model);

                // Setup the webview
                await _InitializeAsync(model);
            }, true);
        }

        /// <summary>
        /// Registers four control-level handlers in _trackedWebviewObservables. It is called once
        /// for each WebView2 control: at first setup and again after _ReInitialiseWebview creates a
        /// replacement.
        /// </summary>
        private void _SetupWebviewEvents(IWebviewViewModel model)
        {
            // Records when the handler starts and ends and runs the main setup inside the logging
            // wrapper.
            _trackedWebviewObservables.RegisterWebViewInitializationCompleted(Webview, (sender, eventArgs) =>
            {
                _webviewMonitoringData.InitHandlerStarted = DateTimeOffset.UtcNow;
                var success = WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewCoreWebView2InitializationCompleted(sender, eventArgs, model),
                    "Failed to process {EventName} event",
                    "CoreWebView2InitializationCompleted");
                
                _webviewMonitoringData.InitHandlerCompleted = DateTimeOffset.UtcNow;
                
                // A false result from the wrapper is treated as an initialisation failure and
                // leads to an error page.
                if (!success)
                {
                    _InitialisationFailure(model);
                }
            });

            // Gives keyboard focus to the browser after navigation only when its window is topmost
            // and focused. A null answer counts as false through GetValueOrDefault.
            _trackedWebviewObservables.RegisterWebViewNavigationCompleted(Webview, (_, _) =>
            {
                // A view not yet placed in a window has no parent Window, so focusing is skipped.
                var window = UIHelpers.FindParent<Window>(this);

                if (window == null)
                {
                    return;
                }
                
                // The focus check and Focus call are queued on the dispatcher instead of running
                // inside the event.
                Dispatcher.InvokeAsync(() =>
                {
                    if (window.IsWindowTopMostAndFocusedSafe().GetValueOrDefault())
                    {
                        Webview.Focus();
                    }
                });
            });

            // Handles each navigation start. It is observed on the current dispatcher scheduler,
            // and its async result is awaited so a false outcome can trigger failure handling.
            _trackedWebviewObservables.RegisterWebViewNavigationStarting(Webview, async (sender, eventArgs) =>
            {
                // Only the very first navigation hides the control, while NavigationStarted is
                // still unset. _NavigationCompleted makes it visible again; later navigations
                // leave the current page visible.
                if (!_webviewMonitoringData.NavigationStarted.HasValue)
                {
                    Webview.Visibility = Visibility.Hidden;
                }
                
                _webviewMonitoringData.NavigationStarted = DateTimeOffset.UtcNow;
                var success = await WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewNavigationStarting(sender, eventArgs, model),
                    "Failed to process {EventName} event",
                    "NavigationStarting");

                // A false result from the awaited wrapper sends the view to
                // _InitialisationFailure.
                if (!success)
                {
                    _InitialisationFailure(model);
                }
            }, DispatcherScheduler.Current);

            // Records only a timestamp, which is later logged with the other monitoring data.
            _trackedWebviewObservables.RegisterWebViewContentLoading(Webview, () => { _webviewMonitoringData.ContentLoading = DateTimeOffset.UtcNow; });
        }

        /// <summary>
        /// Lets allowed URLs proceed after notifying the model and re-applying cookies. Any other
        /// URL is cancelled and then either gets one refresh back to model.Source (login URLs) or
        /// goes to the "InvalidCookies" error page with cookie metadata logged.
        /// </summary>
        private async Task _WebViewNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs args, IWebviewViewModel model)
        {
            var nextUrl = args.Uri;
            var webView2 = sender as WebView2;
            
            if (model.IsUrlChangeAllowed(nextUrl))
            {
                model.NavigationStarting();
                // Cookies are re-applied on every allowed navigation start, not only at
                // initialisation.
                _LoadCookies(webView2?.CoreWebView2);
                return;
            }
            
            // The navigation is cancelled before choosing a branch, so a disallowed URL never
            // loads, whichever branch follows.
            args.Cancel = true;
            
            // Example: the first cancelled URL containing "login" (case-sensitive) finds the count
            // at 0, raises it to 1 and resets Source. A second such cancel before any successful
            // navigation finds 1 and falls to the error branch.
            if (nextUrl.Contains("login") && webView2 != null && _manualRefreshCount == 0)
            {
                Interlocked.Increment(ref _manualRefreshCount);
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Refreshing page");
                WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () => webView2.Source = model.Source, "Could not refresh page");
            }
            else
            {
                // Cookies are read only for the diagnostic log. Without a WebView2 sender the
                // result is null, and the null-conditional chain below leaves the metadata null.
                var cookies = await WebviewLogger.PerformSafeWithLogContextAsync(_webviewInstanceInformation, async () =>
                {
                    if (webView2 == null)
                    {
                        return null;
                    }
                    // No URI filter is passed here, so the domain filter below is what narrows the
                    // list.
                    return await webView2.CoreWebView2.CookieManager.GetCookiesAsync(null);
                }, "Could not check cookies");

                // Only name, domain, expiry and path of cookies whose domain contains "valvirel"
                // are logged, never cookie values.
                var cookiesMetadata = cookies
                    ?.Where(x => x.Domain.ToLower().Contains("valvirel"))
                    .Select(x => new
                    {
                        x.Name,
                        x.Domain,
                        x.Expires,
                        x.Path
                    })
                    .ToImmutableArray();
        
                // The @ prefix makes Serilog destructure the anonymous metadata objects. The
                // initial, current and next URLs are logged alongside the refresh count.
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Navigation cancelled {InitialUrl} {CurrentUrl} {NextUrl} {@CookieMetadata} {RefreshCount}",
                    LogEventLevel.Warning,
                    null,
                    model.Source,
                    webView2?.Source?.AbsoluteUri,
                    nextUrl,
                    cookiesMetadata,
                    _manualRefreshCount);
                // Reached for every disallowed non-login URL, and for login URLs once the single
                // refresh has already been used.
                _DisposeAndShowErrorPage(model, "InvalidCookies");
            }
        }
        
        /// <summary>
        /// Completes setup once the core exists. Order matters: memory logging, cookies, settings,
        /// core events and stream subscriptions are all in place before Source is set, so the first
        /// navigation runs with them.
        /// </summary>
        private void _WebViewCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs args, IWebviewViewModel model)
        {
            // A failed initialisation is only logged, at Information after unload and Error
            // otherwise, and returns without calling _InitialisationFailure.
            if (!args.IsSuccess)
            {
                var level = _isViewUnloaded ? LogEventLevel.Information : LogEventLevel.Error;
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "CoreWebView2 initialisation failed", level, args.InitializationException);
                return;
            }

            // If the sender is not a WebView2, or its core is missing, setup cannot continue and
            // the failure page path is taken.
            var coreWebView2Sender = sender as WebView2;
            if (coreWebView2Sender == null)
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2 reference in sender is null {method}", LogEventLevel.Error, null, nameof(_WebViewCoreWebView2InitializationCompleted));
                _InitialisationFailure(model);
                return;
            }

            var coreWebView2 = coreWebView2Sender.CoreWebView2;

            if (coreWebView2 == null)
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2 core is not initialised", LogEventLevel.Error);
                _InitialisationFailure(model);
                return;
            }
            // Paired with the Unregister call in _CleanupDuringUnload.
            model.MemoryUsageLogger.Register(_webviewInstanceInformation);
            _LoadCookies(coreWebView2);
            _RegisterWebView2Settings(coreWebView2);
            _RegisterCoreWebView2Events(coreWebView2, model);
            // Model messages are posted on the dispatcher. The subscription is tracked, so
            // disposing the control set on unload or reinitialisation stops posting to this core.
            var observablePostMessageSubscription = model.GetObservableMessagesForWebview()
                .ObserveOn(DispatcherScheduler.Current)
                .Subscribe(x => _PostMessageToViewSafe(coreWebView2, x, model));
            _trackedWebviewObservables.RegisterSubscription(observablePostMessageSubscription);

            // Sets Source on the Webview field, meaning whichever control is current at the moment
            // the URL arrives.
            var observableUrlChangesSubscription = model.GetObservableUrlChanges()
                .ObserveOn(DispatcherScheduler.Current)
                .Subscribe(uri => Webview.Source = uri);
            _trackedWebviewObservables.RegisterSubscription(observableUrlChangesSubscription);

            // The first navigation starts only here, after every handler and cookie is ready.
            Webview.Source = model.Source;
        }

        /// <summary>
        /// Applied once per core instance right after it is initialised, before the first source is
        /// set.
        /// </summary>
        private static void _RegisterWebView2Settings(CoreWebView2 coreWebView2)
        {
            coreWebView2.Settings.AreHostObjectsAllowed = false;
            coreWebView2.Settings.IsGeneralAutofillEnabled = false;
            coreWebView2.Settings.IsPasswordAutosaveEnabled = false;
            coreWebView2.Settings.IsStatusBarEnabled = false;
            coreWebView2.Settings.IsSwipeNavigationEnabled = false;
            coreWebView2.Settings.IsPinchZoomEnabled = false;
            coreWebView2.Settings.IsZoomControlEnabled = false;
        }

        /// <summary>
        /// Attaches the core-level handlers directly with += rather than through the tracked set.
        /// Each one runs its work inside PerformSafeWithLogContext with the event name as a log
        /// argument.
        /// </summary>
        private void _RegisterCoreWebView2Events(CoreWebView2 coreWebView2, IWebviewViewModel model)
        {
            coreWebView2.PermissionRequested += WebView2_PermissionRequested;
            
            coreWebView2.ContextMenuRequested += (o, args) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewContextMenuRequested(model, args),
                    "Failed to process {EventName} event",
                    "ContextMenuRequested");
            };

            // Async handler; the wrapper's task is awaited so reinitialisation is sequenced inside
            // it.
            coreWebView2.ProcessFailed += async (o, args) =>
            {
                await WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewProcessFailed(o, args, model),
                    "Failed to process {EventName} event",
                    "ProcessFailed");
            };

            coreWebView2.WebMessageReceived += (o, args) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewWebMessageReceived(o, args, model),
                    "Failed to process {EventName} event",
                    "WebMessageReceived");
            };

            coreWebView2.WindowCloseRequested += (_, _) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewWindowCloseRequested(model),
                    "Failed to process {EventName} event",
                    "WindowCloseRequested");
            };

            coreWebView2.NewWindowRequested += async (o, args) =>
            {
                await WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewNewWindowRequested(args, model),
                    "Failed to process {EventName} event",
                    "NewWindowRequested");
            };

            // Runs in addition to the control-level NavigationCompleted handler wired in
            // _SetupWebviewEvents.
            coreWebView2.NavigationCompleted += (_, args) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _NavigationCompleted(args, model),
                    "Failed to process {EventName} event",
                    "NavigationCompleted");
            };

            coreWebView2.SourceChanged += (o, args) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewSourceChanged(o, model),
                    "Failed to process {EventName} event",
                    "SourceChanged");
            };

            coreWebView2.ServerCertificateErrorDetected += (o, args) =>
            {
                WebviewLogger.PerformSafeWithLogContext(
                    _webviewInstanceInformation,
                    () => _WebViewServerCertificateErrorDetected(o, args),
                    "Failed to process {EventName} event",
                    "ServerCertificateErrorDetected");
            };
        }

        /// <summary>
        /// Grants only microphone requests automatically. Every other permission kind is left
        /// unhandled, so WebView2's default handling applies.
        /// </summary>
        private void WebView2_PermissionRequested(object? a, CoreWebView2PermissionRequestedEventArgs args)
        {
            if (args.PermissionKind == CoreWebView2PermissionKind.Microphone)
            {
                args.State = CoreWebView2PermissionState.Allow;
                args.Handled = true;
            }
        }
        
        /// <summary>
        /// After each source change, asks the model for a script for the new source and runs it
        /// when one is returned. ExecuteScriptAsync is not awaited, so the wrapper returns before
        /// the script runs.
        /// </summary>
        private void _WebViewSourceChanged(object sender, IWebviewViewModel model)
        {
            if (sender is CoreWebView2 webview)
            {
                WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () =>
                {
                    var script = model.GetScriptToInject(webview.Source);

                    if (script != null)
                        webview.ExecuteScriptAsync(script);
                }, "Failed to inject script post source changed");
            }
        }

        /// <summary>
        /// Reads the model from Webview's data context and copies each cookie into the WebView2
        /// cookie manager. Every copy is forced to HttpOnly and Secure, with the model's SameSite
        /// policy.
        /// </summary>
        private void _LoadCookies(CoreWebView2 coreWebView2)
        {
            Webview.WithDataContextOf((IWebviewViewModel model) =>
            {
                var cookieManager = coreWebView2.CookieManager;
                
                if (cookieManager == null)
                {
                    WebviewLogger.LogWithContext(_webviewInstanceInformation, "Loading cookies, WebView2 cookie manager is not initialised", LogEventLevel.Error);
                    return;
                }
                
                var cookies = model.GetCookies();

                // An empty cookie list is logged as an error and nothing is added.
                if (cookies.IsEmpty)
                {
                    WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2 cookie not created", LogEventLevel.Error);
                    return;
                }

                cookies.ForEach(x =>
                {
                    var newCookie = cookieManager.CreateCookieWithSystemNetCookie(x);
                    // A cookie that cannot be converted is skipped with a warning; the remaining
                    // cookies are still added.
                    if (newCookie == null)
                    {
                        WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2 cookie not created", LogEventLevel.Warning);
                        return;
                    }

                    newCookie.IsHttpOnly = true;
                    newCookie.IsSecure = true;
                    newCookie.SameSite = model.CookiesPolicy;
                    cookieManager.AddOrUpdateCookie(newCookie);
                });
            });
        }

        /// <summary>
        /// Removes every menu item whose name the model does not allow for this target kind. If the
        /// filtering itself fails, the whole menu is cleared instead.
        /// </summary>
        private void _WebViewContextMenuRequested(IWebviewViewModel model, CoreWebView2ContextMenuRequestedEventArgs args)
        {
            var removeContextMenuItemsSuccess = WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () =>
            {
                // Link text is passed only when the target has some; otherwise the model gets
                // null.
                var allowedItemNames = model.GetAllowedContextMenuItems(
                    args.ContextMenuTarget.Kind,
                    args.ContextMenuTarget.HasLinkText
                        ? args.ContextMenuTarget.LinkText
                        : null);

                // Iterates backwards so RemoveAt never shifts unvisited items. Example: items
                // [A,B,C] with {B} allowed: i=2 removes C, i=1 keeps B, i=0 removes A.
                for (int i = args.MenuItems.Count - 1; i >= 0; --i)
                {
                    if (!allowedItemNames.Contains(args.MenuItems[i].Name))
                    {
                        args.MenuItems.RemoveAt(i);
                    }
                }
            }, "Failed to remove context menu items {Type}", args.ContextMenuTarget.Kind);
            
            // When filtering did not complete, clearing the menu means no unfiltered items are
            // shown.
            if (!removeContextMenuItemsSuccess)
            {
                args.MenuItems.Clear();
            }
        }

        /// <summary>
        /// Reads Reason and Kind through the logger's property helper and then picks a recovery. A
        /// browser exit or unresponsive renderer gets a rebuild; a renderer exit gets a rebuild if
        /// out of memory and a reload otherwise; a frame renderer exit only logs frames; anything
        /// else is logged at Information.
        /// </summary>
        private async Task _WebViewProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs args, IWebviewViewModel model)
        {
            var processReason = WebviewLogger.PerformGetPropertyWithLogContextStruct<CoreWebView2ProcessFailedReason>(_webviewInstanceInformation, () => args.Reason, nameof(args.Reason));
            var failedKind = WebviewLogger.PerformGetPropertyWithLogContextStruct<CoreWebView2ProcessFailedKind>(_webviewInstanceInformation, () => args.ProcessFailedKind, nameof(args.ProcessFailedKind));

            switch (failedKind)
            {
                case CoreWebView2ProcessFailedKind.BrowserProcessExited:
                case CoreWebView2ProcessFailedKind.RenderProcessUnresponsive:
                    WebviewLogger.LogProcessFailedError(_webviewInstanceInformation, args, processReason, failedKind, LogEventLevel.Warning);
                    await _ReInitialiseWebview(model);
                    break;
                case CoreWebView2ProcessFailedKind.RenderProcessExited:
                    WebviewLogger.LogProcessFailedError(_webviewInstanceInformation, args, processReason, failedKind, LogEventLevel.Warning);
                    // Only out-of-memory render exits get a full rebuild; other render exits try a
                    // lighter reload first.
                    if (processReason == CoreWebView2ProcessFailedReason.OutOfMemory)
                    {
                        await _ReInitialiseWebview(model);
                    }
                    else
                    {
                        _ReloadWebview(sender, model);
                    }
                    break;
                case CoreWebView2ProcessFailedKind.FrameRenderProcessExited:
                    WebviewLogger.LogFrameInfos(_webviewInstanceInformation, args);
                    break;
                default:
                    WebviewLogger.LogProcessFailedError(_webviewInstanceInformation, args, processReason, failedKind, LogEventLevel.Information);
                    break;
            }
        }

        /// <summary>
        /// The ProcessFailed sender is normally the CoreWebView2, which is reloaded in place. Any
        /// other sender falls back to the model's close-and-reopen action.
        /// </summary>
        private void _ReloadWebview(object sender, IWebviewViewModel model)
        {
            if (sender is CoreWebView2 webview)
            {
                WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () => webview.Reload(), "Failed to safely reload Webview");
            }
            else
            {
                model.CloseAndReopenWindow.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds the control from scratch, up to the limit. Interlocked.Increment gives the
        /// attempt number: attempts 1–3 rebuild, and attempt 4 shows "ReinitialisationFailed" with
        /// reason "FailedAfter 3 Attempts".
        /// </summary>
        private async Task _ReInitialiseWebview(IWebviewViewModel model)
        {
            var attempts = Interlocked.Increment(ref _reInitialiseAttemptCount);

            if (attempts > _maxReInitialiseAttempts)
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "Reinitialisation limit exceeded after {MaxAttempts} attempts", LogEventLevel.Error, null, _maxReInitialiseAttempts);
                _DisposeAndShowErrorPage(model, "ReinitialisationFailed", $"FailedAfter {_maxReInitialiseAttempts} Attempts");
                return;
            }

            WebviewLogger.LogWithContext(_webviewInstanceInformation, "Reinitialising webview, attempt {AttemptNumber} of {MaxAttempts}", LogEventLevel.Information, null, attempts, _maxReInitialiseAttempts);
            
            // The old control is detached from the container before its subscriptions and the
            // control itself are disposed.
            if (WebViewContainer.Children.Contains(Webview))
            {
                WebViewContainer.Children.Remove(Webview);
            }

            _trackedWebviewObservables.Dispose();
            Webview.Dispose();

            var webView2 = new WebView2();
            WebViewContainer.Children.Add(webView2);
            // Reassigning the Webview field points all later handlers and helpers at the new
            // control.
            Webview = webView2;

            // Control events are re-wired before initialisation so the new InitializationCompleted
            // event is caught.
            _SetupWebviewEvents(model);

            await _InitializeAsync(model);
        }

        /// <summary>
        /// Hides the progress ring, hides and disposes the current control, and shows the given
        /// error type. The model's close-and-reopen action becomes the page's refresh action.
        /// </summary>
        private void _DisposeAndShowErrorPage(IWebviewViewModel model, string errorType, string? errorReason = null)
        {
            ProgressRing.Visibility = Visibility.Collapsed;

            if (Webview != null)
            {
                Webview.Visibility = Visibility.Collapsed;
                Webview?.Dispose();
            }

            _ShowErrorPage(model.CloseAndReopenWindow, errorType, errorReason);
        }

        /// <summary>
        /// The error handler receives the refresh action together with the error type and optional
        /// reason.
        /// </summary>
        private void _ShowErrorPage(Action refreshAction, string errorType, string? errorReason)
        {
            _webviewErrorHandler.ShowErrorPage(refreshAction, errorType, errorReason);
            Webview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the not-installed page and hides both the progress ring and the control.
        /// </summary>
        private void _DisplayWebviewNotInstalledErrorPage(WebviewErrorMessagesContent errorMessagesContent)
        {
            _webviewErrorHandler.DisplayWebviewNotInstalledErrorPage(errorMessagesContent);
            ProgressRing.Visibility = Visibility.Collapsed;
            Webview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the repair page and hides both the progress ring and the control.
        /// </summary>
        private void _DisposeAndShowWebviewNeedsRepairErrorPage(WebviewErrorMessagesContent modelErrorMessagesContent)
        {
            _webviewErrorHandler.DisplayWebviewNeedsRepairErrorPage(modelErrorMessagesContent);
            ProgressRing.Visibility = Visibility.Collapsed;
            Webview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closing is delegated to the model through _CloseSafe.
        /// </summary>
        private void _WebViewWindowCloseRequested(IWebviewViewModel model)
        {
            _CloseSafe(model);
        }

        /// <summary>
        /// Runs on every completion, successful or not: it hides any error page and the ring, shows
        /// the control and logs the monitoring timings. Only a successful completion adjusts the
        /// refresh and reinitialisation counters.
        /// </summary>
        private void _NavigationCompleted(CoreWebView2NavigationCompletedEventArgs args, IWebviewViewModel model)
        {
            _webviewErrorHandler.HideErrorPage();
            ProgressRing.Visibility = Visibility.Collapsed;
            ProgressRing.IsActive = false;
            Webview.Visibility = Visibility.Visible;
            // Null on success, so the monitoring log records an error status only for failed
            // navigations.
            _webviewMonitoringData.NavigationCompleteErrorStatus = args.IsSuccess ? null : args.WebErrorStatus;
            _webviewMonitoringData.NavigationCompleted = DateTimeOffset.UtcNow;
            WebviewLogger.LogMonitor(_webviewInstanceInformation, _webviewMonitoringData, "NavigationCompleted");
            
            WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () => model.NavigationCompleted(args.IsSuccess), "Error processing model navigation complete");

            if (args.IsSuccess)
            {
                // Releasing one pending refresh lets a later cancelled login navigation try a
                // refresh again.
                if (_manualRefreshCount > 0)
                {
                    Interlocked.Decrement(ref _manualRefreshCount);
                }

                // Resetting here means the reinitialisation limit counts only consecutive failures
                // without a successful load between them.
                if (_reInitialiseAttemptCount > 0)
                {
                    Interlocked.Exchange(ref _reInitialiseAttemptCount, 0);
                }

                // For pages that need a user activation, focuses the control, blocks the UI thread
                // for 100 ms and sends the F15 key as a synthetic key press. A Win32Exception from
                // SendKeys is only logged as a warning.
                if (model.RequiresUserActivation)
                {
                    try
                    {
                        Webview.Focus();
                        Thread.Sleep(100);
                        System.Windows.Forms.SendKeys.SendWait("{F15}");
                    }
                    catch (Win32Exception ex)
                    {
                        WebviewLogger.LogWithContext(_webviewInstanceInformation, "SendKeys failed for user activation - user may need to click to activate microphone: {ErrorMessage}", LogEventLevel.Warning, ex, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Marking the request handled keeps WebView2 from opening its own window; the model opens
        /// the URI instead.
        /// </summary>
        private async Task _WebViewNewWindowRequested(CoreWebView2NewWindowRequestedEventArgs args, IWebviewViewModel model)
        {
            args.Handled = true;
            await model.OpenWindow(args.Uri);
        }

        /// <summary>
        /// Passes the message in its JSON form to the model. Any exception is logged together with
        /// the message source rather than rethrown.
        /// </summary>
        private void _WebViewWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args, IWebviewViewModel model)
        {
            try
            {
                var webMessage = args.WebMessageAsJson;
                model.OnReceivedMessageFromWebview(webMessage);
            }
            catch (Exception e)
            {
                WebviewLogger.LogWithContext(_webviewInstanceInformation, "WebView2: could not receive message from Webview {source}", LogEventLevel.Error, e, args.Source);
            }
        }

        private void _WebViewServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs args)
        {
            if (Uri.TryCreate(args.RequestUri, UriKind.Absolute, out var requestUri)
                && requestUri.Scheme == Uri.UriSchemeHttps
                && requestUri.Host == "localhost")
            {
                args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
            }
        }

        /// <summary>
        /// Drops the message when the model reports its error page as visible or the view has been
        /// unloaded; otherwise posts it as JSON inside the logging wrapper.
        /// </summary>
        private void _PostMessageToViewSafe(CoreWebView2 coreWebView2, string message, IWebviewViewModel model)
        {
            if (model.IsErrorPageVisible)
            {
                return;
            }
            
            if (!_isViewUnloaded)
            {
                WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () => coreWebView2.PostWebMessageAsJson(message), "WebView2: could not send message to Webview");
            }
        }

        /// <summary>
        /// Calls the model's Close inside the logging wrapper, so a failure there is logged with
        /// the given message.
        /// </summary>
        private void _CloseSafe(IWebviewViewModel model)
        {
            WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, () => model.Close(), "Failed to safely close Webview");
        }
    }
}
