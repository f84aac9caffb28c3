/*
 * Supplies one application context, built on first request from the application version, the
 * latest installed updater version and the machine identifier.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public class ChainApplicationContextProvider : IApplicationContextProvider
    {
        readonly Lazy<ApplicationContext> _lazyContext;

        public ChainApplicationContextProvider(
            ApplicationInfo applicationInfo,
            ISystemCalls systemCalls)
        {
            // Lazy delays the updater lookup and the machine identifier read until GetContext is
            // first called; later calls reuse the same instance.
            _lazyContext =
                LazyHelper.Create(
                    () =>
                    {
                        var updaterVersion = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls).GetLatestUpdaterVersion();
                        return ApplicationContext.CreateChain(
                            applicationInfo.Version,
                            updaterVersion,
                            systemCalls.GetMachineIdentifierSafe());
                    }
                );
        }

        public IApplicationContext GetContext()
        {
            return _lazyContext.Value;
        }
    }
}
