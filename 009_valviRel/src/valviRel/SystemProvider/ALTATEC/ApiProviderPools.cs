/*
 * Two pool strategies built on the shared provider states. The fixed pool makes one state per
 * processor (at least one) at construction. It keeps cycling through those states, sleeping
 * between full passes, until one accepts the work or the pool is disposed or cancelled. The
 * dynamic pool starts empty and tries its existing states once; if all are busy, it creates, uses
 * and then keeps a new state. Both return as soon as a state reports FailedRegister or WithResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public partial class ApiProviderFixedPool : ApiProviderPool
    {
        private readonly ISystemCalls _systemCalls;
        private readonly ImmutableArray<ProviderPoolState> _providers;

        public override ProviderPoolType PoolType { get; } = ProviderPoolType.FixedPool;

        public override int PoolCount => _providers.Length;

        public ApiProviderFixedPool(
            IApiWrapperFactory factory,
            ISystemCalls systemCalls
        )
        {
            _systemCalls = systemCalls;

            // A processor count below one still gives one state, so the pool is never empty.
            var numberOfProviders = systemCalls.ProcessorCount().Max(1);
            _providers = Enumerable.Range(0, numberOfProviders).Select(_ => new ProviderPoolState(factory)).ToImmutableArray();
        }

        protected override IEnumerable<ProviderPoolState> _GetProviders() => _providers;

        protected override PerformResult<T> _PerformOnAvailablePoolState<T>(
            Func<IApiWrapper, SystemProviderResult<T>> fnPerform,
            CancellationToken? token,
            bool clearConnectionBeforeCall
        )
        {
            // Only a returned result, disposal or cancellation ends this loop. While every state
            // stays busy, the caller blocks here indefinitely.
            while (true)
            {
                foreach (var provider in _OrderProviders(_providers))
                {
                    if (_ShouldExitEarly(token)) return _DisposedPerformResult<T>();

                    // Used by RegisterAndGetResult: each state tried is torn down first, so
                    // Perform has to register it again before running the work.
                    if (clearConnectionBeforeCall) provider.FinishWork();
                    var result = provider.Perform(fnPerform);
                    switch (result.MarkResult)
                    {
                        case MarkResult.Busy:
                            // A busy state is skipped and the next one in rank order is tried.
                            break;
                        case MarkResult.FailedRegister:
                        case MarkResult.WithResult:
                            return result;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Reached only when every state was busy on this pass. ThreadSleep(50) is called
                // before the states are ranked again, since ranks may have changed in the
                // meantime.
                _systemCalls.ThreadSleep(50);
            }
        }
    }

    public class ApiProviderDynamicPool : ApiProviderPool
    {
        private readonly IApiWrapperFactory _factory;
        private readonly ConcurrentBag<ProviderPoolState> _providers = new();

        public override ProviderPoolType PoolType { get; } = ProviderPoolType.DynamicPool;

        public override int PoolCount => _providers.Count;

        public ApiProviderDynamicPool(IApiWrapperFactory factory)
        {
            _factory = factory;
        }

        protected override IEnumerable<ProviderPoolState> _GetProviders() => _providers;

        protected override PerformResult<T> _PerformOnAvailablePoolState<T>(
            Func<IApiWrapper, SystemProviderResult<T>> fnPerform,
            CancellationToken? token,
            bool clearConnectionBeforeCall
        )
        {
            // Each state is tried once; with an empty bag, the loop body never runs and a new
            // state is created below.
            foreach (var provider in _GetOrdered())
            {
                if (_ShouldExitEarly(token)) return _DisposedPerformResult<T>();

                if (clearConnectionBeforeCall) provider.FinishWork();
                var result = provider.Perform(fnPerform);
                switch (result.MarkResult)
                {
                    case MarkResult.Busy:
                        break;
                    case MarkResult.FailedRegister:
                    case MarkResult.WithResult:
                        return result;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Checked again because an empty bag, or a bag whose states were all busy, reaches
            // this point without any check inside the loop.
            if (_ShouldExitEarly(token)) return _DisposedPerformResult<T>();

            var newProvider = new ProviderPoolState(_factory);
            // The new state runs the work, registering first, before it is added to the bag, so
            // other callers cannot pick it mid-call. It is kept even when registration failed, and
            // it will try to register again on its next use.
            var performResult = newProvider.Perform(fnPerform);
            _providers.Add(newProvider);

            return performResult;
        }

        //! Avoid unnecessary heavy-lifting
        private IEnumerable<ProviderPoolState> _GetOrdered() => _providers.Count switch
        {
            0 => Enumerable.Empty<ProviderPoolState>(),
            1 => new[] { _providers.First() },
            _ => _OrderProviders(_providers.ToImmutableArray())
        };
    }
}
