/*
 * Static helpers for WebView2 file locations: pointing the loader at the executing assembly's
 * folder, the per-user install folder under local app data, and a fixed profile prefix.
 */
using System;
using System.IO;
using Valvirel.Library.Extensions;
using Microsoft.Web.WebView2.Core;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class Webview2FileLocation
    {
        public static void SetLoaderDllLocation()
        {
            try
            {
                CoreWebView2Environment.SetLoaderDllFolderPath(SystemCalls.ExecutingAssemblyDirectoryStatic);
            }
            catch (InvalidOperationException)
            {
                // Appears the function has been called already and is locked - ignoring it appears to just work fine
            }
            catch (Exception e)
            {
                // Any other failure is logged and swallowed, so callers go on with the default
                // loader lookup instead of failing.
                Log.Warning(e, $"WebView2 loader not found, will default to WebView2 implementation");
            }
        }

        public static string GetWebView2InstallLocation()
        {
            // Example result: %LOCALAPPDATA%\valviRel\WebView2.
            return Path.Combine(Path.Combine(SystemCalls.GetUserAppDataLocalFolderStatic(), "valviRel"), "WebView2");
        }

        public static string WebView2ProfilePrefix => "ValvirelDesktop";
    }
}
