/*
 * Possible WebView2 library installation states, separating a version error and a failed fetch
 * from plain absence.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using Microsoft.Web.WebView2.Core;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview
{
    public enum Webview2LibraryInstallationType
    {
        Installed,
        NotInstalled,
        VersionError,
        NotSupported,
        FetchFailed
    }
}
