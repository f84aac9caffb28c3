using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.Webview;

namespace valviRel.ServiceLayer
{
    /// <summary>Requests to open a window (unified compose, scribe settings) that the UI observes.</summary>
    public interface IWindowLauncherService
    {
        IObservable<Unit> GetLaunchUnifiedComposeObservable();
        void LaunchUnifiedCompose();
        IObservable<IWebviewUrlProvider> GetLaunchScribeSettingsObservable();
        void LaunchScribeSettings(IWebviewUrlProvider urlProvider);
    }
}
