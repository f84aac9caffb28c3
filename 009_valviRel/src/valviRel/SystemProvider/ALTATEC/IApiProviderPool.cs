/*
 * A pool of IApiWrapper connections of one ProviderPoolType; PerformOnPool runs a callback against
 * a pooled wrapper, can take a cancellation token, and returns the callback's result.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiProviderPool
    {
        ProviderPoolType PoolType { get; }
        int PoolCount { get; }

        SystemProviderResult<RegistrationResult> RegisterAndGetResult();

        SystemProviderResult<T> PerformOnPool<T>(Func<IApiWrapper, SystemProviderResult<T>> fnPerform, CancellationToken? token = null);
    }
}
