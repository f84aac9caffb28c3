using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    /// <summary>
    /// A request (from the web app) to log out and restart; the toolbar observes and performs it.
    /// </summary>
    public interface ILogoutAndRestartProvider
    {
        IObservable<Unit> Changes();
        void Trigger();
    }
}
