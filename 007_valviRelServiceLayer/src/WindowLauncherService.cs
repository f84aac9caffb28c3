/*
 * Relays window-launch requests as observables. A caller invokes a Launch method, and subscribers
 * to the matching observable receive either a Unit signal for unified compose or the given URL
 * provider for scribe settings. The service itself opens no windows.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.Webview;

namespace valviRel.ServiceLayer
{
    public class WindowLauncherService : IWindowLauncherService
    {
        private readonly DisposeSafeSubject<Unit> _launchUnifiedComposeSubject = new DisposeSafeSubject<Unit>();
        public IObservable<Unit> GetLaunchUnifiedComposeObservable() => _launchUnifiedComposeSubject.SafeObservable();

        public void LaunchUnifiedCompose() => _launchUnifiedComposeSubject.SafeOnNext(Unit.Instance);

        private readonly DisposeSafeSubject<IWebviewUrlProvider> _launchScribeSettingsSubject = new DisposeSafeSubject<IWebviewUrlProvider>();
        public IObservable<IWebviewUrlProvider> GetLaunchScribeSettingsObservable() => _launchScribeSettingsSubject.SafeObservable();
        public void LaunchScribeSettings(IWebviewUrlProvider urlProvider) => _launchScribeSettingsSubject.SafeOnNext(urlProvider);

    }
}
