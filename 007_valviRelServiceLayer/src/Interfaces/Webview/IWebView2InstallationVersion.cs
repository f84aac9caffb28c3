/*
 * Declares a lookup of the installed WebView2 version details.
 */
using valviRel.ServiceLayer.Services.Webview;

namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebView2InstallationVersion
    {
        Webview2VersionDetails GetInstalledWebView2VersionSafe();
    }
}
