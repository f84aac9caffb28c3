/*
 * Reports the WebView2 setup as a Webview2VersionDetails that pairs the library's browser-version
 * answer with the registry's runtime version. The loader location is set first. The version string
 * is then classed as missing, unparsable, too old or installed, and any exception becomes
 * FetchFailed. Every return goes through one helper, which adds the registry lookup.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class WebView2InstallationVersion : Interfaces.Webview.IWebView2InstallationVersion
    {
        private readonly IRegistryHelper _registryHelper;
        private readonly Interfaces.Webview.IWebview2Calls _webview2Calls;

        public WebView2InstallationVersion(IRegistryHelper registryHelper, Interfaces.Webview.IWebview2Calls webview2Calls)
        {
            _registryHelper = registryHelper;
            _webview2Calls = webview2Calls;
        }

        public Webview2VersionDetails GetInstalledWebView2VersionSafe()
        {
            try
            {
                // Done before the version query so that the lookup uses the loader DLL from the
                // executing assembly's folder where one is there.
                _webview2Calls.SetLoaderDllLocation();
                var installedVersion = _webview2Calls.GetAvailableBrowserVersionForWebview();
                if (installedVersion.IsNullEmptyOrWhiteSpace())
                {
                    return _CreateWebview2InstallationDetails(Webview2LibraryInstallationType.NotInstalled, "Not found");
                }

                // Only the leading component counts: "120.0.2210.91" gives 120, while a
                // non-numeric first part gives null.
                var major = installedVersion.Split('.')[0].TryParseInt();
                if (major == null)
                {
                    Log.Warning("Unexpected WebView2 version {Version}", installedVersion);
                    return _CreateWebview2InstallationDetails(Webview2LibraryInstallationType.VersionError, "Not found");
                }

                // Majors below 109 are too old, so 108 gives NotSupported and 109 gives Installed;
                // the full version string is kept as the library version.
                var type = major.Value < 109
                    ? Webview2LibraryInstallationType.NotSupported 
                    : Webview2LibraryInstallationType.Installed;
                return _CreateWebview2InstallationDetails(type, installedVersion);
            }
            catch (Exception exception)
            {
                Log.Information(exception, "Could not get WebView2 version");
                return _CreateWebview2InstallationDetails(Webview2LibraryInstallationType.FetchFailed, "Failed");
            }
        }

        private Webview2VersionDetails _CreateWebview2InstallationDetails(Webview2LibraryInstallationType type, string libraryVersion)
        {
            // The registry result is looked up separately from the library result and is attached
            // to every outcome, including the failure path.
            var (version, installType) = _registryHelper.GetInstalledWebView2RuntimeVersion();
            return new Webview2VersionDetails(installType, version, type, libraryVersion);
        }
    }
}
