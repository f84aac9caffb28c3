/*
 * Reads the WebView2 runtime version with its install type, and the machine OS.
 */
using System.Runtime.CompilerServices;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IRegistryHelper
    {
        (string Version, Webview2InstallationType InstallationType) GetInstalledWebView2RuntimeVersion();
        string GetMachineOs();
    }

    /// <summary>
    /// FetchFailed keeps a failed lookup distinct from NotInstalled.
    /// </summary>
    public enum Webview2InstallationType
    {
        Machine = 0,
        User = 1,
        NotInstalled = 2,
        FetchFailed = 3,
    }
}
