/*
 * StartUp receives an IAppStart. RestartMode then reports which of the four restart actions should
 * follow, from none to a forced logout and restart.
 */
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.UI
{
    public enum RestartMode
    {
        NoAction,
        RestartNormal,
        LogoutThenRestart,
        ForceLogoutThenRestart
    }

    public interface IAppStartHelper : IDisposable
    {
        void StartUp(IAppStart appStart);
        RestartMode RestartMode { get; }
    }
}
