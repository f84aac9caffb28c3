using System;

namespace valviRel.Launcher
{
    /// <summary>
    /// The web environment a repair downloads from; Default is the build's own server.
    /// </summary>
    public enum UrlEnvironment
    {
        Default,
        Development,
        Demo,
        Production
    }

    /// <summary>
    /// Shows the user-launched window, handing it the repair and uninstall routines.
    /// </summary>
    public delegate void LaunchUpdatingUiWithCallBack(
        Func<UrlEnvironment, Action<string>, ExitCode> fnRepair,
        Func<Action<string>, ExitCode> fnUninstall,
        bool eagerlyRunRepair);

    /// <summary>
    /// Shows a window whose button runs the call-back.
    /// </summary>
    public delegate void LaunchUiWithCallBack(Func<ExitCode> callBack);
}
