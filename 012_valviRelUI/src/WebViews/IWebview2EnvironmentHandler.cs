/*
 * Contract that returns an existing or new WebView2 environment, lists webview process ids with
 * their process kinds, and exposes the latest value of a new-browser-version flag as an
 * observable.
 */
using Valvirel.Library.Extensions;
using Microsoft.Web.WebView2.Core;

namespace valviRel.UI.Webviews
{
    public interface IWebview2EnvironmentHandler
    {
        System.Threading.Tasks.Task<CoreWebView2Environment> GetOrCreateEnvironment();
        System.Threading.Tasks.Task<System.Collections.Generic.List<(int processId, CoreWebView2ProcessKind kind)>> GetWebviewProcessInfo();
        LatestValueObservable<bool> GetNewBrowserVersionAvailableObservable();
    }
}
