/*
 * Combines the registry's view of the WebView2 runtime with the library's version lookup and
 * derives two verdicts from them.
 */
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services.Webview
{
    public record Webview2VersionDetails(
        Webview2InstallationType RuntimeInstallationType,
        string InstalledVersionFromRuntime,
        Webview2LibraryInstallationType LibraryInstallationType,
        string InstalledVersionFromLibrary)
    {
        /// <summary>
        /// True when the library version is too old, or when neither source found a runtime. E.g.
        /// registry NotInstalled with library FetchFailed gives true. A registry runtime of Machine
        /// or User with library FetchFailed gives false here and counts under NeedsRepair instead.
        /// </summary>
        public bool IsNotInstalledOrSupported =>
            LibraryInstallationType == Webview2LibraryInstallationType.NotSupported ||
            (RuntimeInstallationType is Webview2InstallationType.NotInstalled or Webview2InstallationType.FetchFailed &&
             LibraryInstallationType is Webview2LibraryInstallationType.NotInstalled
                 or Webview2LibraryInstallationType.VersionError or Webview2LibraryInstallationType.FetchFailed);

        /// <summary>
        /// Relies on enum ordering: an installed runtime (Machine or User), combined with
        /// a library lookup that produced no usable version.
        /// </summary>
        public bool NeedsRepair => RuntimeInstallationType <= Webview2InstallationType.User &&
                                   LibraryInstallationType is Webview2LibraryInstallationType.NotInstalled
                                       or Webview2LibraryInstallationType.VersionError
                                       or Webview2LibraryInstallationType.FetchFailed;
    }
}
