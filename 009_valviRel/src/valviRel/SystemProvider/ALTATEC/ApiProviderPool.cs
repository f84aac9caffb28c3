/*
 * Keeps a set of provider states, each owning one API wrapper connection that is registered when
 * first needed, and runs caller work on whichever state is free. Subclasses supply the states and
 * the search loop. Public calls go through _PerformOnAvailablePoolState, which orders the states
 * with _OrderProviders and calls ProviderPoolState.Perform on each until one returns something
 * other than Busy. A state creates and registers its wrapper on first use and reuses it while
 * calls succeed. It closes the wrapper after a failed call, so the next use registers again.
 * Dispose sets a flag that subclass loops read through _ShouldExitEarly so they stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using valviRel.Domain;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.SystemProvider.ALTATEC
{
    public abstract class ApiProviderPool : IApiProviderPool
    {
        /// <summary>
        /// Set once by Dispose and never cleared; after that, every pool search returns the
        /// "Disposed" result instead of calling a provider.
        /// </summary>
        private bool _isDisposed;

        public abstract ProviderPoolType PoolType { get; }

        public abstract int PoolCount { get; }

        protected abstract IEnumerable<ProviderPoolState> _GetProviders();

        protected abstract PerformResult<T> _PerformOnAvailablePoolState<T>(
            Func<IApiWrapper, SystemProviderResult<T>> fnPerform,
            CancellationToken? token,
            bool clearConnectionBeforeCall
        );

        /// <summary>
        /// Closes every state's connection and clears its stored registration, so the next call on
        /// each state builds and registers a fresh wrapper.
        /// </summary>
        public void ResetOnSettingsChange() => _GetProviders().ForEach(x => x.FinishWork());

        /// <summary>
        /// The work here is a no-op that returns Unit. Passing true for clearConnectionBeforeCall
        /// forces the chosen state to register again, so the returned registration reflects current
        /// settings. A null PerformResult or null registration becomes the "Empty Result" failure.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult() =>
            _PerformOnAvailablePoolState(_ => SystemProviderResult.Create(Unit.Instance), default, true)?.RegistrationResult ?? _EmptyResult<RegistrationResult>();

        /// <summary>
        /// Never returns null: a missing PerformResult, or one whose Result is null, turns into the
        /// "Empty Result" failure.
        /// </summary>
        public SystemProviderResult<T> PerformOnPool<T>(Func<IApiWrapper, SystemProviderResult<T>> fnPerform, CancellationToken? token) =>
            _PerformOnAvailablePoolState(fnPerform, token, false)?.Result ?? _EmptyResult<T>();

        public void Dispose()
        {
            // The flag is set before the states are disposed, so a search loop running on another
            // thread stops at its next _ShouldExitEarly check instead of using a state that is
            // being torn down.
            _isDisposed = true;

            _GetProviders().ForEach(x => x.Dispose());
            Log.Information("Disposing ApiProviderPool {poolType} with {providerCount} providers", PoolType, PoolCount);
        }

        /// <summary>
        /// True when the pool is disposed or a supplied token has been cancelled; a null token
        /// counts as not cancelled.
        /// </summary>
        protected bool _ShouldExitEarly(CancellationToken? token) => _isDisposed || token?.IsCancellationRequested == true;

        private static SystemProviderResult<T> _EmptyResult<T>() => SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Empty Result");

        /// <summary>
        /// Marked WithResult so subclass loops return it at once instead of treating it as Busy and
        /// retrying.
        /// </summary>
        protected static PerformResult<T> _DisposedPerformResult<T>() => new(MarkResult.WithResult, _DisposedError<T>(), _DisposedError<RegistrationResult>());

        protected static SystemProviderResult<T> _DisposedError<T>() => SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Disposed", MessageType.ConnectionProviderException);

        protected static IOrderedEnumerable<ProviderPoolState> _OrderProviders(ImmutableArray<ProviderPoolState> providers) =>
            providers.OrderByDescendingSafe(x => x.GetPreferenceRank());

        /// <summary>
        /// Owns at most one wrapper at a time. _isIdle is false while a call, registration or
        /// teardown is running, and that is what makes other callers get Busy.
        /// </summary>
        protected class ProviderPoolState : IDisposable
        {
            private readonly object _lock = new();
            private readonly IApiWrapperFactory _factory;

            private ApiWrapperSafe? _provider;
            private SystemProviderResult<RegistrationResult>? _registrationResult;
            private bool _isIdle = true;

            public ProviderPoolState(IApiWrapperFactory factory)
            {
                _factory = factory;
            }

            /// <summary>
            /// Idle with a live wrapper ranks 2, idle with no wrapper ranks 1, busy ranks 0.
            /// Sorting these in descending order tries already-registered states first, then states
            /// that need registering, then busy ones.
            /// </summary>
            public int GetPreferenceRank() =>
                _isIdle ? _provider == null ? 1 : 2 : 0;

            public PerformResult<T> Perform<T>(Func<IApiWrapper, SystemProviderResult<T>> fnPerform)
            {
                // A quick check without the lock lets callers skip a busy state without waiting on
                // it.
                if (!_isIdle)
                    return _CreateBusy<T>();

                lock (_lock)
                {
                    // Checked again under the lock because another thread may have claimed the
                    // state between the first check and taking the lock.
                    if (!_isIdle)
                        return _CreateBusy<T>();

                    // Marked busy before any wrapper work. Every path below sets it back to idle,
                    // either directly or through _ExecutePerform.
                    _isIdle = false;
                    if (_provider != null)
                    {
                        return _ExecutePerform(fnPerform);
                    }

                    // There is no wrapper yet, so a new one is created and registered first. The
                    // "Exception" failure is passed as the fallback result for the registration
                    // call.
                    _provider = new(_factory.Create());
                    var registrationResult = _provider.Perform(
                                                 x => x.Register(),
                                                 _CreateFail<RegistrationResult>("Exception", MessageType.ConnectionProviderException)
                                             );
                    // The registration result is kept so that later Busy and WithResult results
                    // from this state can report it.
                    _registrationResult = registrationResult;
                    // The work only runs when registration succeeded and the result says the API
                    // can be used; otherwise the wrapper is closed and discarded.
                    if (registrationResult.Success && registrationResult.Result.CanUseApi)
                    {
                        return _ExecutePerform(fnPerform);
                    }

                    _FinishProvider();
                    _isIdle = true;

                    // The registration failure is mapped to the caller's result type, so callers
                    // of PerformOnPool still get a failed result of type T.
                    return new(
                        MarkResult.FailedRegister,
                        registrationResult.MapProviderFail<T>(),
                        registrationResult
                    );
                }
            }

            public void FinishWork() => _FinishWork();

            public void Dispose() => _FinishWork();

            /// <summary>
            /// Takes the same lock as Perform, so it waits for a running call to finish before
            /// closing that call's wrapper.
            /// </summary>
            private void _FinishWork()
            {
                lock (_lock)
                {
                    // Marked busy during teardown so callers checking without the lock get Busy
                    // instead of the wrapper being closed under them.
                    _isIdle = false;

                    _FinishProvider();
                    _registrationResult = null;

                    _isIdle = true;
                }
            }

            private PerformResult<T> _ExecutePerform<T>(Func<IApiWrapper, SystemProviderResult<T>> fnPerform)
            {
                var result = _provider?.Perform(fnPerform, _CreateFail<T>("Exception", MessageType.ConnectionProviderException));
                // Any unsuccessful or null result drops the wrapper, so the next Perform on this
                // state registers a fresh connection.
                if (result is not { Success: true }) _FinishProvider();

                _isIdle = true;
                return new(
                    MarkResult.WithResult,
                    result,
                    _registrationResult
                );
            }

            private void _FinishProvider()
            {
                // Asks the wrapper to close its connection before the reference is dropped; with
                // no wrapper, nothing happens.
                _provider?.Perform(x => x.CloseConnection());
                _provider = null;
            }

            private static SystemProviderResult<T> _CreateFail<T>(string error, MessageType messageType) =>
                SystemProviderResult.Fail<T>(SystemProviderStateType.Error, error, messageType);

            private PerformResult<T> _CreateBusy<T>() => new(
                MarkResult.Busy,
                SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Busy"),
                _registrationResult
            );
        }

        protected enum MarkResult
        {
            /// <summary>
            /// ProviderPoolState never produces None; the pool loops treat it as out of range and
            /// throw.
            /// </summary>
            None,
            Busy,
            FailedRegister,
            WithResult
        }

        /// <summary>
        /// Carries the outcome mark along with the work result and the registration result that the
        /// public pool methods return.
        /// </summary>
        protected class PerformResult<T>
        {
            public PerformResult(
                MarkResult markResult,
                SystemProviderResult<T>? result,
                SystemProviderResult<RegistrationResult>? registrationResult
            )
            {
                MarkResult = markResult;
                Result = result;
                RegistrationResult = registrationResult;
            }

            public MarkResult MarkResult { get; }

            public SystemProviderResult<T>? Result { get; }

            public SystemProviderResult<RegistrationResult>? RegistrationResult { get; }
        }
    }
}
