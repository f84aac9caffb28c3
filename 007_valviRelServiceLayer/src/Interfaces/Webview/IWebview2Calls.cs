/*
 * Declares two WebView2 calls: reading the available browser version and setting the loader DLL
 * location.
 */
using valviRel.ServiceLayer.Services.Webview;

namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebview2Calls
    {
        string GetAvailableBrowserVersionForWebview();
        void SetLoaderDllLocation();
    }
}
