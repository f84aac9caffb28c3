/*
 * Reports whether the WebView2 runtime is installed, its version, and whether that version is
 * supported.
 */
using System;
namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebView2InstallationVersionSupport
    {
        (bool installed, string version, bool isSupported) GetInstalledWebView2RuntimeVersionSafe();
    }
}
