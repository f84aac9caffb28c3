/*
 * Disposable bundle giving access to the app settings, application info, composition root and UI
 * service provider.
 */
using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.Host
{
    public interface IChainStartupClasses : IDisposable
    {
        Domain.IReadAppSettings AppSettings { get; }
        ApplicationInfo ApplicationInfo { get; }
        ICompositionRoot CompositionRoot { get; }
        UI.IServiceProvider ServiceProvider { get; }
    }
}
