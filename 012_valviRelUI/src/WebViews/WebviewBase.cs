/*
 * Shared base for view models behind a WebView2 window. The constructor stores the injected
 * services, reads the installed WebView2 version once and gives each instance a new SessionId. The
 * base then supplies the initial URL, the cookies, the context menu items to allow, the WebView2
 * environment and the error page state. Subclasses supply close and hide behaviour, the message
 * channel with the page, navigation hooks and the opening of new windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.Users;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services.Activity;
using valviRel.ServiceLayer.Services.MedicalRecordManagement;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.Shared.Classes;
using valviRel.Shared.Enums;
using valviRel.UI.Shared;
using valviRel.UI.Webviews;
using JetBrains.Annotations;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Serilog.Events;

namespace valviRel.UI.WebViews
{
    public abstract class WebviewBase : PatientInteractionViewModelBase, IWebviewViewModel
    {
        protected readonly IDesktopSchedulerProvider _schedulerProvider;
        protected readonly ISystemCalls _systemCalls;
        protected readonly IApiConstants _apiConstants;
        protected readonly IWebviewUrlProvider _webviewUrlProvider;
        protected readonly IWebview2EnvironmentHandler _webview2EnvironmentHandler;
        /// <summary>
        /// Allowed context menu item names for each target kind. GetAllowedContextMenuItems returns
        /// one of these sets.
        /// </summary>
        private readonly ImmutableHashSet<string> _rightClickImageOptions = ImmutableHashSet.Create("saveImageAs", "copyImage");
        private readonly ImmutableHashSet<string> _rightClickPageOptions = ImmutableHashSet.Create("openLinkInNewWindow", "copyLinkLocation");
        private readonly ImmutableHashSet<string> _rightClickTextOptions = ImmutableHashSet.Create("cut", "copy", "spellcheck", "paste");
        private readonly ICookieStore _cookieStore;

        public abstract Action Close { get; }
        public abstract Action OnHide { get; }
        public abstract ICommand ErrorPageCloseCommand { get; }

        public abstract void NavigationCompleted(bool isSuccess);
        public abstract bool DoesWebviewPollMedicalRecord { get; }
        public abstract void OnReceivedMessageFromWebview(string message);
        public abstract IObservable<string> GetObservableMessagesForWebview();

        [PublicAPI]
        public abstract bool HideOnClose { get; }
        public abstract string ComponentName { get; }
        public abstract Task OpenWindow(string newWindowUrl);
        public abstract IObservable<Uri> GetObservableUrlChanges();
        public abstract Action CloseAndReopenWindow { get; }
        public abstract void NavigationStarting();
        public IMemoryUsageLogger MemoryUsageLogger { get; }
        /// <summary>
        /// Defaults to false. Subclasses can override it, and likewise GetScriptToInject, which
        /// returns null here.
        /// </summary>
        public virtual bool RequiresUserActivation => false;
        /// <summary>
        /// New for each instance. Subclasses pass it to analytics together with ComponentName, for
        /// example on error page close clicks.
        /// </summary>
        public Guid SessionId { get; }
        public virtual string? GetScriptToInject(string sourceUrl) => null;

        /// <summary>
        /// Delegates to the environment handler's GetOrCreateEnvironment.
        /// </summary>
        public async Task<CoreWebView2Environment> GetWebview2Environment()
        {
            return await _webview2EnvironmentHandler.GetOrCreateEnvironment();
        }

        protected WebviewBase(ICookieStore cookieStore,
            IWebView2InstallationVersion webView2InstallationVersion,
            IApiConstants apiConstants,
            IPatientWorkflowWindowTracker workflowWindowTracker,
            IWebviewUrlProvider webviewUrlProvider,
            ISystemCalls systemCalls,
            IDesktopSchedulerProvider schedulerProvider,
            IMemoryUsageLogger memoryUsageLogger,
            IWebview2EnvironmentHandler webview2EnvironmentHandler)
            : base(workflowWindowTracker)
        {
            _cookieStore = cookieStore;
            _apiConstants = apiConstants;
            _webviewUrlProvider = webviewUrlProvider;
            _systemCalls = systemCalls;
            _schedulerProvider = schedulerProvider;
            this.MemoryUsageLogger = memoryUsageLogger;
            _webview2EnvironmentHandler = webview2EnvironmentHandler;
            this.ErrorMessagesContent = new WebviewErrorMessagesContent();
            // Read once here, so WebView2Version does not change for the life of this view model.
            WebView2Version = webView2InstallationVersion.GetInstalledWebView2VersionSafe();
            SessionId = Guid.NewGuid();
        }

        public void OnErrorPageVisibilityChanged(bool isVisible)
        {
            IsErrorPageVisible = isVisible;
        }

        public bool IsErrorPageVisible { get; private set; }

        /// <summary>
        /// Image targets get the image options, and selected text gets the text options. For a page
        /// target, linkText is run through CreateLaunchableUrl and parsed: if it fails to parse,
        /// the text options are returned, otherwise the link options. Any other target kind allows
        /// no items.
        /// </summary>
        public ImmutableHashSet<string> GetAllowedContextMenuItems(CoreWebView2ContextMenuTargetKind kind, string linkText) =>
            kind switch
            {
                CoreWebView2ContextMenuTargetKind.Image => _rightClickImageOptions,
                CoreWebView2ContextMenuTargetKind.Page => linkText.CreateLaunchableUrl().TryParseUri() == null ? _rightClickTextOptions : _rightClickPageOptions,
                CoreWebView2ContextMenuTargetKind.SelectedText => _rightClickTextOptions,
                _ => ImmutableHashSet<string>.Empty
            };

        /// <summary>
        /// Always the URL provider's InitialUrl. GetCookies uses its host.
        /// </summary>
        public Uri Source => _webviewUrlProvider.InitialUrl;

        public bool IsUrlChangeAllowed(string newUrl)
        {
            return _webviewUrlProvider.IsUrlChangeAllowed(newUrl);
        }

        /// <summary>
        /// A null result from the cookie store yields an empty array. When CanSetWebviewUrl is on,
        /// each loaded cookie's Domain is overwritten with Source's host before the cookie is
        /// added, so the cookies match the URL the webview starts on. Otherwise domains are left as
        /// stored.
        /// </summary>
        public ImmutableArray<Cookie> GetCookies()
        {
            IEnumerable<Cookie>? cookies = _cookieStore.LoadCookies();
            if (cookies == null)
                return ImmutableArray<Cookie>.Empty;

            return cookies.ToImmutableArray(x =>
            {
                if (_apiConstants.CanSetWebviewUrl)
                {
                    x.Domain = Source.Host;
                }

                return x;
            });
        }

        /// <summary>
        /// Strict unless overridden. DictationWebviewViewModel uses Lax.
        /// </summary>
        public virtual CoreWebView2CookieSameSiteKind CookiesPolicy => CoreWebView2CookieSameSiteKind.Strict;

        public Webview2VersionDetails WebView2Version { get; }
        public WebviewErrorMessagesContent ErrorMessagesContent { get; }
    }
}
