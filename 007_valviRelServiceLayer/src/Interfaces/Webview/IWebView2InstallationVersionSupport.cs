using System;
namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebView2InstallationVersionSupport
    {
        (bool supported, String version, bool safetyFallbackUsed) GetInstalledWebView2RuntimeVersionSafe();
    }
}
