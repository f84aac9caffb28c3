/*
 * Builds the updater's application context on demand from three values: the installed chain's
 * version, the updater version given at construction and a machine id read at most once.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.Updater.Services
{
    public class UpdaterApplicationContextProvider : IApplicationContextProvider
    {
        private readonly ISystemCalls _systemCalls;
        private readonly Version _updaterVersion;
        private readonly Lazy<string> _lazyMachineId;

        public UpdaterApplicationContextProvider(ISystemCalls systemCalls, Version updaterVersion)
        {
            _systemCalls = systemCalls;
            _updaterVersion = updaterVersion;
            // The machine id is read once, on the first request that needs it.
            _lazyMachineId = new Lazy<string>(systemCalls.GetMachineIdentifierSafe);
        }

        public IApplicationContext GetContext()
        {
            // The chain path is looked up on every call, so an install made since the last call is
            // seen; when no chain is found, the chain version is null.
            return ApplicationContext.CreateUpdater(UpdaterHelpers.GetInstalledChainPath(_systemCalls)?.Version, _updaterVersion, _lazyMachineId.Value);
        }
    }
}
