/*
 * Contract between a webview and its view model. The view model supplies the start URI, cookies,
 * the WebView2 environment, the cookie SameSite policy, a script per source URL, and the
 * context-menu items allowed per target kind. Its methods receive navigation start and completion,
 * incoming web messages and error-page visibility. Messages to the page and URL changes flow
 * outward as observables. IsUrlChangeAllowed lets the view model accept or reject each navigation
 * by its URL string.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Services.Webview;
using Microsoft.Web.WebView2.Core;

namespace valviRel.UI.WebViews
{
    public interface IWebviewViewModel : IDisposable
    {
        Uri Source { get; }
        ImmutableArray<Cookie> GetCookies();
        Webview2VersionDetails WebView2Version { get; }
        Guid SessionId { get; }
        string ComponentName { get; }
        Action Close { get; }
        Action OnHide { get; }
        ICommand ErrorPageCloseCommand { get; }
        bool IsUrlChangeAllowed(string url);
        void NavigationCompleted(bool isSuccess);
        bool DoesWebviewPollMedicalRecord { get; }
        void OnReceivedMessageFromWebview(string message);
        IObservable<string> GetObservableMessagesForWebview();
        bool HideOnClose { get; }
        bool RequiresUserActivation { get; }
        Task OpenWindow(string newWindowUrl);
        IObservable<Uri> GetObservableUrlChanges();
        /// <summary>
        /// The allowed set depends on both the target kind and the link text, so the same kind can
        /// yield different items per link.
        /// </summary>
        ImmutableHashSet<string> GetAllowedContextMenuItems(CoreWebView2ContextMenuTargetKind kind, string linkText);
        void NavigationStarting();
        Action CloseAndReopenWindow { get; }
        WebviewErrorMessagesContent ErrorMessagesContent { get; }
        CoreWebView2CookieSameSiteKind CookiesPolicy { get; }
        Webviews.IMemoryUsageLogger MemoryUsageLogger { get; }
        string GetScriptToInject(string sourceUrl);
        Task<CoreWebView2Environment> GetWebview2Environment();
        void OnErrorPageVisibilityChanged(bool isVisible);
        bool IsErrorPageVisible { get; }
    }
}
