/*
 * Reports whether a WebView2 runtime is installed, its version string and whether its major
 * version is at least 109, without throwing. Any exception gives "Failed", and a missing or
 * unreadable version gives "Not found".
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.Webview;
using Microsoft.Web.WebView2.Core;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview;

public class WebView2InstallationVersionSupport : IWebView2InstallationVersionSupport
{
    public (bool installed, string version, bool isSupported) GetInstalledWebView2RuntimeVersionSafe()
    {
        try
        {
            // The loader DLL location is set before the runtime version is queried.
            Webview2FileLocation.SetLoaderDllLocation();
            var runtimeVersion = CoreWebView2Environment.GetAvailableBrowserVersionString();

            if (runtimeVersion.IsNullEmptyOrWhiteSpace())
            {
                return (false, "Not found", false);
            }

            // The major version is the text before the first dot. For example, "120.0.2210.91"
            // gives 120 and is supported, while "108.0.1" counts as installed but unsupported.
            var major = runtimeVersion.Split('.')[0].TryParseInt();
            if (major == null)
            {
                Log.Warning("Unexpected WebView2 version {Version}", runtimeVersion);
                return (false, "Not found", false);
            }

            const int minSupportedVersion = 109;
            return (true, runtimeVersion, major >= minSupportedVersion);
        }
        catch (Exception e)
        {
            Log.Information(e, "Could not get WebView2 version");
            return (false, "Failed", false);
        }
    }
}
