/*
 * Implements IWebviewViewModel and IDisposable with no browser behind it. Cookie and context-menu
 * queries return empty collections, every URL change is allowed, navigation and message hooks do
 * nothing, and Dispose releases nothing. Source is a fixed HTTPS address, and cookies use the
 * Strict same-site policy.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.UI.WebViews;
using valviRel.ServiceLayer.Services.Webview;
using Microsoft.Web.WebView2.Core;
using valviRel.UI.Webviews;

namespace valviRel.UI.DesignerViewModels
{
    public class WebviewMockViewModel : IWebviewViewModel, IDisposable
    {
        public ImmutableArray<Cookie> GetCookies()
        {
            return ImmutableArray<Cookie>.Empty;
        }

        public Webview2VersionDetails WebView2Version { get; }

        public Guid SessionId { get; }
        public string ComponentName { get; }

        /// <summary>
        /// A new Uri is constructed from the same string on each read.
        /// </summary>
        public Uri Source => new Uri("https://www.clinic-portal.example");
        public Action Close => null;

        public Action OnHide => null;

        public ICommand ErrorPageCloseCommand => null;

        public CoreWebView2CookieSameSiteKind CookiesPolicy => CoreWebView2CookieSameSiteKind.Strict;

        public IMemoryUsageLogger MemoryUsageLogger { get; }

        /// <summary>
        /// Returns null for every source URL.
        /// </summary>
        public string GetScriptToInject(string sourceUrl)
        {
            return null;
        }
        public Task<CoreWebView2Environment> GetWebview2Environment()
        {
            return null;
        }

        /// <summary>
        /// Returns true for any URL, including null or empty.
        /// </summary>
        public bool IsUrlChangeAllowed(string url)
        {
            return true;
        }

        public void OnErrorPageVisibilityChanged(bool isVisible) { }
        public void NavigationCompleted(bool isSuccess) { }
        public void NavigationStarting() { }
        /// <summary>
        /// Unlike Close and OnHide, which are null, this returns a lambda that does nothing, so it
        /// can be invoked without a null check.
        /// </summary>
        public Action CloseAndReopenWindow => () => { };
        public WebviewErrorMessagesContent ErrorMessagesContent => new WebviewErrorMessagesContent();

        public bool IsErrorPageVisible { get; }

        public bool DoesWebviewPollMedicalRecord => false;

        public void OnReceivedMessageFromWebview(string message) { }
        /// <summary>
        /// Returns null instead of an observable, as GetObservableUrlChanges does.
        /// </summary>
        public IObservable<string> GetObservableMessagesForWebview()
        {
            return null;
        }
        public void Dispose() { }

        public bool HideOnClose => false;

        public bool RequiresUserActivation => false;

        public Task OpenWindow(string newWindowUrl)
        {
            return Task.CompletedTask;
        }

        public IObservable<Uri> GetObservableUrlChanges()
        {
            return null;
        }

        /// <summary>
        /// Returns the empty set for every target kind and link text.
        /// </summary>
        public ImmutableHashSet<string> GetAllowedContextMenuItems(CoreWebView2ContextMenuTargetKind kind, string linkText) => ImmutableHashSet<string>.Empty;
    }
}
