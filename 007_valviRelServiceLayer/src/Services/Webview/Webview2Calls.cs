/*
 * Thin wrapper that exposes the WebView2 static version query and loader-folder setup through
 * IWebview2Calls, which WebView2InstallationVersion calls.
 */
using valviRel.ServiceLayer.Interfaces.Webview;
using Microsoft.Web.WebView2.Core;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class Webview2Calls : IWebview2Calls
    {
        public string GetAvailableBrowserVersionForWebview()
        {
            return CoreWebView2Environment.GetAvailableBrowserVersionString();
        }

        public void SetLoaderDllLocation() => Webview2FileLocation.SetLoaderDllLocation();
    }
}
