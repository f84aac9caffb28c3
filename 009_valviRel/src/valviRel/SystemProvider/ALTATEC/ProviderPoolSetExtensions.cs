/*
 * Picks the fixed or dynamic pool from a pool set by ProviderPoolType; any other value throws
 * ArgumentOutOfRangeException carrying that value.
 */
using System;

namespace valviRel.SystemProvider.ALTATEC
{
    public static class ProviderPoolSetExtensions
    {
        public static IApiProviderPool GetProviderPool(this IApiProviderPoolSet poolSet, ProviderPoolType poolType) =>
            poolType switch
            {
                ProviderPoolType.FixedPool => poolSet.FixedPool,
                ProviderPoolType.DynamicPool => poolSet.DynamicPool,
                _ => throw new ArgumentOutOfRangeException(nameof(poolType), poolType, null)
            };
    }
}
