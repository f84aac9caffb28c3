/*
 * Owns one fixed and one dynamic API provider pool built from the same wrapper factory, and
 * exposes both as IApiProviderPool. Settings resets and disposal are forwarded to each pool, fixed
 * pool first.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public class ApiProviderPoolSet : IApiProviderPoolSet, IDisposable
    {
        private readonly ApiProviderFixedPool _fixedPool;
        private readonly ApiProviderDynamicPool _dynamicPool;

        public ApiProviderPoolSet(IApiWrapperFactory factory, ISystemCalls systemCalls)
        {
            // Only the fixed pool receives systemCalls.
            _fixedPool = new ApiProviderFixedPool(factory, systemCalls);
            _dynamicPool = new ApiProviderDynamicPool(factory);
        }

        public IApiProviderPool FixedPool => _fixedPool;

        public IApiProviderPool DynamicPool => _dynamicPool;

        public void ResetOnSettingsChange()
        {
            _fixedPool.ResetOnSettingsChange();
            _dynamicPool.ResetOnSettingsChange();
        }

        public void Dispose()
        {
            _fixedPool.Dispose();
            _dynamicPool.Dispose();
        }
    }
}
