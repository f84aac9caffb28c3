/*
 * Manages one hub connection for a subclass that supplies the route, the subscriptions and the
 * disconnect call. _RunHub, serialised by a one-slot semaphore, tears down the old hub and builds
 * a new one from cookies, query values and the stored proxy override. It then starts the hub and
 * tags it with a fresh Guid, and each step publishes a ConnectionStateId that the tracker also
 * records. CreateAutoRestartRoutine watches for Closed while the user is authorised and reruns
 * _RunHub after a delay that doubles on failed starts. Failures go through _HandleException, which
 * logs by kind and may change the proxy override.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using Microsoft.AspNetCore.SignalR;
using Serilog;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    ///     Class to manage a connection of type IHubConnection
    ///     Requires implementation of each Hub client type to provide route
    ///     Also implements restarting
    ///     Remember those proxy messages are not handlers, simply way of calling the server!
    ///     Server buffers by connection, so do not need to worry about reconnecting
    ///     Reconnect will not run in locked: sync using a semaphore ensures at most one time running
    /// </summary>
    public abstract partial class HubClient : IDisposable, IHubClient, IWebViewSignalRProxy
    {
        /// <summary>
        ///     Forces the minimum time between connection opening and closing and connection open and stopping to qualify for we
        ///     open the service immediately
        /// </summary>
        private static readonly TimeSpan _immediateReconnectMinimumSpan = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Built on the first InitialiseHub call. It holds the subscription that waits for the
        /// first authorised status and then runs the initial hub start.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyInitialise;
        /// <summary>
        /// Latest published connection state. Its CreatedAt feeds the ten-minute
        /// immediate-reconnect rule, and its State is what GetConnectionState returns.
        /// </summary>
        private readonly LatestValueObservable<ConnectionStateId> _subConnectionState;

        protected readonly ISchedulerProvider _schedulerProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly ICookieStore _cookieStore;
        private readonly IHubConnectionFactory _hubConnectionFactory;
        private readonly IIdentityProvider _identityProvider;
        private readonly ILocalPersistence _localPersistence;
        private readonly string _serverUrl;
        private readonly ConnectionTracker _connectionTracker;
        /// <summary>
        /// Set first in Dispose, so a _RunHub still holding the semaphore logs the
        /// ObjectDisposedException from Release instead of throwing it.
        /// </summary>
        private bool _isDisposing = false;

        /// <summary>
        /// Mutated in place rather than replaced, so readers take a local snapshot of Hub before
        /// using it. ConnectionId stays null from a teardown until the next successful start.
        /// </summary>
        private readonly HubConnectionData _currentConnection = HubConnectionData.Empty;
        /// <summary>
        /// Subscriptions the subclass created for the current hub; they are drained and disposed
        /// when that hub is torn down.
        /// </summary>
        private readonly ConcurrentQueue<IDisposable> _subscriptions = new ConcurrentQueue<IDisposable>();
        /// <summary>
        /// One handler subscription per method name on the current hub, guarded by
        /// _proxySubscriptionsLock.
        /// </summary>
        private readonly Dictionary<string, IDisposable> _proxySubscriptionsByMethod = new Dictionary<string, IDisposable>();
        private readonly object _proxySubscriptionsLock = new object();
        /// <summary>
        /// Lets only one _RunHub proceed at a time, so two restarts cannot build hubs side by side.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        protected HubClient(
            ISchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            ICookieStore cookieStore,
            IApiConstants apiConstants,
            IHubConnectionFactory hubConnectionFactory,
            IIdentityProvider identityProvider,
            ILocalPersistence localPersistence)
        {
            _schedulerProvider = schedulerProvider;
            _systemCalls = systemCalls;
            _cookieStore = cookieStore;
            _hubConnectionFactory = hubConnectionFactory;
            _identityProvider = identityProvider;
            _localPersistence = localPersistence;
            // Starts as Uninitialised with no connection id, so GetConnectionState has a value
            // before any start attempt.
            _subConnectionState = LatestValueObservable.Create<ConnectionStateId>(
                new ConnectionStateId(
                    HubConnectionState.Uninitialised,
                    null,
                    false,
                    _systemCalls.DateTimeNow),
                object.Equals);
            _serverUrl = apiConstants.SignalRServerUrl;
            _connectionTracker = new ConnectionTracker(systemCalls);

            // Only the first AuthorisedIdentity status triggers a start. The predicate passes only
            // while no connection id is set, so the run returns FailedUnSynced if a hub has
            // already started.
            _lazyInitialise = LazyHelper.Create(
                () => _identityProvider.GetObservableAuthStatus()
                    .Where(x => x == AuthorisedStatus.AuthorisedIdentity)
                    .Take(1)
                    .SubscribeAsync(
                        schedulerProvider.ThreadPool,
                        _ => _RunHub(() => _currentConnection.ConnectionId == null, ConnectionQueryData.Initial)
                    ),
                true);
        }

        /// <summary>
        /// Path appended to the server URL when the hub address is built.
        /// </summary>
        protected abstract string _GetHubRoute();

        /// <summary>
        /// Called with the outgoing hub only during final disposal, before subscriptions are
        /// disposed and the hub is stopped; its failures are swallowed.
        /// </summary>
        protected abstract Task _MarkDisconnected(IHubConnection snap);

        /// <summary>
        /// Called for each new hub before it starts. The returned disposables are queued in
        /// _subscriptions and disposed at the next teardown.
        /// </summary>
        protected abstract ImmutableArray<IDisposable> _NewHubCreateSubscriptions(IHubConnection hubConnection);

        /// <summary>
        /// Extra disposables released at the end of Dispose.
        /// </summary>
        protected abstract ImmutableArray<IDisposable> _GetDisposables();

        /// <summary>
        /// Order matters here. The tracker logs its summary first, and the hub is torn down with a
        /// disconnect notice while the state observable still exists. The semaphore goes last
        /// because a running _RunHub releases it in its finally block.
        /// </summary>
        public void Dispose()
        {
            _isDisposing = true;
            _connectionTracker.Dispose();
            _DisposeHubAndSubscriptions(true);
            _subConnectionState.Dispose();
            _GetDisposables().ForEach(x => x.Dispose());
            _semaphoreSlim.Dispose();
        }

        /// <summary>
        ///     Initialise the IDataHubClient
        ///     This is called at application startup and enables the signalR connection
        /// </summary>
        /// <returns>Return disposable which can be used to stop the signalR connection</returns>
        public IDisposable InitialiseHub()
        {
            // Lazy makes repeated calls return the same subscription instead of starting another
            // hub.
            return _lazyInitialise.Value;
        }

        /// <summary>
        ///     Builds a subscription to monitor the connection state of our hub, re-initialising it if it goes down due to botched
        ///     connection!
        ///     re-initialisation can depend on the Hub user and organisation
        ///     Subscription lives for lifetime of IDataHubClient: must be only created once
        ///     For Hub connections (inc Hub), nothing should call CreateAutoRestartRoutine: as restarting will already be
        ///     handled by this machinery
        /// </summary>
        public IDisposable CreateAutoRestartRoutine(HubRestartParams restartParams)
        {
            // Passing true includes the current value, so a hub already Closed when the routine is
            // created is handled without waiting for a new state.
            var observableState = _subConnectionState.GetObservable(true);
            var observableUserState = _identityProvider.GetObservableUserState();
            (TimeSpan reconnectDelay, bool allowImmediateReconnect) dynamicDelay = 
                (_GetInitialReconnectDelay(restartParams), true);

            // Restarts only while the hub is Closed and the user is authorised. CombineLatest also
            // re-emits on user changes, so a user becoming authorised while Closed triggers a
            // restart too. The delay selector reads the captured dynamicDelay when each value
            // arrives. A zero delay needs both the state's own flag and the flag from the previous
            // attempt.
            return observableState.CombineLatest(
                    observableUserState,
                    (a, b) => (HubState: a.State, Auth: b, a.ConnectionId, a.AllowImmediateReconnect))
                .Where(x => x.HubState == HubConnectionState.Closed && x.Auth.AuthorisedStatus == AuthorisedStatus.AuthorisedIdentity)
                .Delay(
                    x => x.AllowImmediateReconnect && dynamicDelay.allowImmediateReconnect
                        ? Observable.Return(0L)
                        : Observable.Timer(
                            dynamicDelay.reconnectDelay,
                            _schedulerProvider.ThreadPool))
                .SubscribeAsync(
                    _schedulerProvider.ThreadPool,
                    async state =>
                    {
                        // The organisation id comes from the user state that passed the filter.
                        // The Closed state's connection id lets _RestartHub skip the run if
                        // another run has already replaced that connection.
                        var connectionQueryData = ConnectionQueryData.Reconnect(
                            state.Auth.OrganisationIdentity?.ValviRelId);
                        // Rewrites the captured tuple, so the next Closed value waits for a delay
                        // based on this attempt's outcome.
                        dynamicDelay = await _RestartHub(
                            state.ConnectionId,
                            restartParams,
                            dynamicDelay.reconnectDelay,
                            connectionQueryData);
                    });
        }

        public async Task PostConnectInitialise(Func<Task<bool>> onHubOpen)
        {
            // Snapshot taken before the callback, so the Closed state names the connection the
            // callback ran against even if a restart replaces it meanwhile.
            var snapShotConnectionId = _currentConnection.ConnectionId;

            // A false result publishes Closed with immediate reconnect disallowed, which an
            // auto-restart routine turns into a delayed rerun. An exception from the callback
            // propagates to the caller.
            if (await onHubOpen.Invoke())
            {
                return;
            }

            // bad initialisation of Hub: close it
            _RaiseConnectionClosedPostInitialiseFail(snapShotConnectionId);
        }

        /// <summary>
        /// Projects to the bare state and drops repeats, so changes only to the connection id or
        /// the immediate-reconnect flag emit nothing.
        /// </summary>
        public IObservable<HubConnectionState> GetObservableConnectionState(bool withInitialValue) =>
            _subConnectionState
                .GetObservable(withInitialValue)
                .Select(x => x.State)
                .DistinctUntilChangedStruct();

        /// <summary>
        /// Reads the latest value directly without subscribing.
        /// </summary>
        public HubConnectionState GetConnectionState() => _subConnectionState.LatestValue.State;

        /// <summary>
        /// Returns false when no hub is current or when the call throws; a throw also publishes
        /// Closed.
        /// </summary>
        public async Task<bool> InvokeAsync(string methodName) => await _PerformInvokeSafe(hc =>
            hc.InvokeAsync(methodName),
            nameof(InvokeAsync));

        public async Task<bool> InvokeAsync(string methodName, object arg) => await _PerformInvokeSafe(hc =>
            hc.InvokeAsync(methodName, arg),
            nameof(InvokeAsync));

        /// <summary>
        /// Attaches a handler only to a hub that already exists, so with no current hub the call
        /// does nothing. A second handler for the same method name is ignored until
        /// ResetSignalRProxy clears the first.
        /// </summary>
        public void On(string methodName, Action<object> handler) => _AddProxySubscription(methodName, handler);

        public void ResetSignalRProxy()
        {
            lock (_proxySubscriptionsLock)
            {
                // Keys are copied first so that entries can be removed while looping.
                var existingMethodNames = _proxySubscriptionsByMethod.Keys.ToArray();
                foreach (var methodName in existingMethodNames)
                {
                    if (!_proxySubscriptionsByMethod.TryGetValue(methodName, out var subscription))
                    {
                        continue;
                    }

                    subscription.Dispose();
                    _proxySubscriptionsByMethod.Remove(methodName);
                }
            }
        }

        /// <summary>
        /// Wraps a call that returns no value. Success maps to true, and both a missing hub and a
        /// failure map to false.
        /// </summary>
        protected Task<bool> _PerformInvokeSafe(Func<IHubConnection, Task> fnPerform, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) =>
            _PerformInvokeSafe<bool>(async hc =>
            {
                await fnPerform(hc);
                return true;
            }, false, caller);

        protected Task<bool> _PerformInvokeSafe(Func<IHubConnection, Task<bool>> fnPerform, [System.Runtime.CompilerServices.CallerMemberName] string caller = null) =>
            _PerformInvokeSafe(fnPerform, false, caller);

        protected async Task<T> _PerformInvokeSafe<T>(
            Func<IHubConnection, Task<T>> fnPerform,
            T defaultValue,
            [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            try
            {
                // The local snapshot keeps this call on one hub even if a restart clears or
                // replaces _currentConnection meanwhile.
                var snap = _currentConnection.Hub;
                if (snap == null)
                {
                    return defaultValue;
                }

                // running the task on the thread pool is required by signalR
                return await Task.Run(() => fnPerform(snap));
            }
            catch (Exception e)
            {
                _HandleException(e, "Hub exception", $"Caller: {caller}");
                // A failed invoke is treated as a lost connection. Closed is published without
                // immediate reconnect, so an auto-restart routine rebuilds the hub after its
                // delay.
                _RaiseConnectionClosed(e, false);
                return defaultValue;
            }
        }

        private void _AddProxySubscription<T>(string methodName, Action<T> handler)
        {
            // Checked before taking the lock. Handlers registered here are removed by
            // ResetSignalRProxy during hub teardown.
            var hubConnection = _currentConnection.Hub;
            if (hubConnection == null)
            {
                return;
            }
            lock (_proxySubscriptionsLock)
            {
                if (_proxySubscriptionsByMethod.ContainsKey(methodName))
                {
                    return;
                }
                var subscription = hubConnection.On(methodName, handler);
                _proxySubscriptionsByMethod.Add(methodName, subscription);
            }
        }

        /// <summary>
        ///     Gets the initial reconnect delay
        ///     We use the startup time (which is roughly the start of the day) and the organisation to create a number between
        ///     0 and 1 (that is always the same for an org on a given day - but varies for all the orgs and across days)
        ///     We then use this to determine the percentage of the delay we wait.
        ///     This stops the connection attempts from orgs all happening at the same time after an outage
        ///     Organisation 0 means no org, and thus the request will never actually happen, so we don't have to worry about this
        ///     being the same for all non-org users
        /// </summary>
        private TimeSpan _GetInitialReconnectDelay(HubRestartParams restartParams)
        {
            // When the organisation id is null, the fraction is a new random value on each call
            // rather than a hash.
            var organisationValviRelId = _identityProvider.GetOrganisation().ValviRelId;
            var fraction0To1 = organisationValviRelId != null
                ? $"{_systemCalls.DateTimeNow.Date:O}-{organisationValviRelId}".GetFraction0To1FromHashCode()
                : _systemCalls.RandomDouble();

            return restartParams.GetInitialReconnectDelay(fraction0To1);
        }

        // wait for current restart attempt
        private async Task<(TimeSpan reconnectDelay, bool allowImmediateReconnect)> _RestartHub(
            Guid? expectedConnectionId,
            HubRestartParams restartParams,
            TimeSpan currentDelay,
            ConnectionQueryData queryData)
        {
            // The predicate passes only if the connection that closed is still current. After a
            // failed start ConnectionId stays null and that Closed state carries null, so the next
            // restart still proceeds.
            switch (await _RunHub(() => _currentConnection.ConnectionId == expectedConnectionId, queryData))
            {
                case RunHubResult.FailedUnSynced:
                    // Another run has already replaced the closed connection, so the delay is kept
                    // but immediate reconnect is disallowed.
                    return (currentDelay, false);

                // failed - backoff, disallow immediate reconnect
                case RunHubResult.FailedHubStart:
                    // Doubles the delay, bounded through Min by restartParams.UpperRetryWait; for
                    // example 30s becomes 60s, then 120s, until the bound is reached.
                    return (currentDelay.Add(currentDelay).Min(restartParams.UpperRetryWait), false);

                // success - reset wait to initial
                case RunHubResult.Success:
                    return (_GetInitialReconnectDelay(restartParams), true);

                case RunHubResult.None:
                default:
                    // _RunHub returns only FailedUnSynced, FailedHubStart or Success, so this
                    // branch only guards the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Create a new Hub connection, register an initialisation and subscriber(s)
        /// </summary>
        private async Task<RunHubResult> _RunHub(
            Func<bool> fnIsRunValidSynced,
            ConnectionQueryData queryData)
        {
            try
            {
                // The predicate is evaluated after acquiring the semaphore, so it sees the
                // connection left by any run that finished first.
                await _semaphoreSlim.WaitAsync();

                // Is this run for the latest active hub connection? If so continue, otherwise abort without any error
                if (!fnIsRunValidSynced())
                {
                    return RunHubResult.FailedUnSynced;
                }

                // ok to continue: this hub is the latest connection
                _RaiseStartingConnection();

                // Clears the old hub without the subclass disconnect call and blocks until it has
                // stopped, so the old hub is down before the new one is built.
                _DisposeHubAndSubscriptions(false);

                var hub = _ConstructHubConnection(queryData);

                // The close handler and subscriptions are attached before StartAsync, so a close
                // during start is still reported.
                _NewHubRegisterEventHandlers(hub);

                await hub.StartAsync();

                // A new Guid per successful start lets restarts and PostConnectInitialise tell
                // this connection apart from earlier ones.
                _currentConnection.Update(hub, Guid.NewGuid());

                _RaiseOpenConnection();
                return RunHubResult.Success;
            }
            catch (Exception ex)
            {
                // A start failure publishes Closed without immediate reconnect, and _RestartHub
                // turns FailedHubStart into a doubled delay.
                _HandleException(ex, "Error starting hub", "Start Hub");
                _RaiseConnectionClosed(ex, false);
                return RunHubResult.FailedHubStart;
            }
            finally
            {
                try
                {
                    // Dispose may already have disposed the semaphore; that race is tolerated only
                    // while _isDisposing is set.
                    _semaphoreSlim.Release();
                }
                catch (ObjectDisposedException ex) when (_isDisposing)
                {
                    Log.Information(ex, "Semaphore Release: Expected race on dispose");
                }
            }
        }

        private void _NewHubRegisterEventHandlers(IHubConnection hub)
        {
            // register connection event handler
            hub.RegisterOnClosedEvent(exClose =>
            {
                if (exClose != null)
                {
                    _HandleException(exClose, "Hub close exception", "Connection Closed with Error");
                }
                else
                {
                    Log.Verbose("Closing hub (no exception)");
                }
                // This is the only path that can allow an immediate reconnect. It does so only for
                // 401 or 404 close exceptions on a connection that stayed at least ten minutes in
                // its previous state.
                _RaiseConnectionClosed(exClose, _CanImmediatelyReconnectFromHubCloseException(exClose));
                return Task.CompletedTask;
            });

            // register subscriber(s)
            _NewHubCreateSubscriptions(hub).ForEach(_subscriptions.Enqueue);
        }

        private IHubConnection _ConstructHubConnection(ConnectionQueryData queryData)
        {
            // A cookie load failure is logged as Error, and the hub is built with no cookies
            // instead of failing the start.
            var cookies = PerformSafe.Perform(
                () => _cookieStore.LoadCookies(),
                "Hub: Load Cookies",
                Serilog.Events.LogEventLevel.Error) ?? Enumerable.Empty<System.Net.Cookie>();

            // IsReconnect is sent every time as True or False from bool.ToString, and
            // OrganisationId only when present. For example, Reconnect(42) adds IsReconnect=True
            // and OrganisationId=42, while Initial adds only IsReconnect=False.
            var uri = QueryBuilder.Empty()
                .Add(nameof(queryData.IsReconnect), queryData.IsReconnect.ToString())
                .AddIfHasValue(nameof(queryData.OrganisationId), queryData.OrganisationId?.ToString())
                .BuildWithUrl($"{_serverUrl}{_GetHubRoute()}");

            // With no stored override the proxy is used. _HandleException writes the override
            // after certain errors.
            var isUsingProxy = _localPersistence.LoadOverrideUseWebProxy() ?? true;
            Log.Verbose("SignalR is using proxy state: {isUsingProxy}", isUsingProxy);

            return _hubConnectionFactory.BuildConnection(uri, cookies, isUsingProxy);
        }

        private void _RaiseStartingConnection()
        {
            // Starting carries no connection id, matching the cleared connection that follows it
            // in _RunHub.
            _OnNextConnection(_CreateStateId(HubConnectionState.Starting, null, false));
        }

        private void _RaiseOpenConnection()
        {
            // Reads the Guid that _RunHub assigned just before this call.
            _OnNextConnection(_CreateStateId(HubConnectionState.Open, _currentConnection.ConnectionId, false));
        }

        private void _RaiseConnectionClosed(Exception ex, bool allowImmediateReconnect)
        {
            // Type and message of the exception, shown after the interval in the tracker summary;
            // null when the close had no exception.
            var closeContext = ex != null ? $"{ex.GetType().FullName} : {ex.Message}" : null;

            // LatestValue is still the state before this Closed, so the span is how long the hub
            // stayed in it. A 401 close after 12 minutes Open qualifies, while one after 5 minutes
            // does not.
            var immediateReconnectAllowed = allowImmediateReconnect &&
                                            _systemCalls.DateTimeNow - _subConnectionState.LatestValue.CreatedAt >=
                                            _immediateReconnectMinimumSpan;

            _OnNextConnection(
                _CreateStateId(
                    HubConnectionState.Closed,
                    _currentConnection.ConnectionId,
                    immediateReconnectAllowed),
                closeContext);
        }

        private void _RaiseConnectionClosedPostInitialiseFail(Guid? connectionId)
        {
            // Unlike _RaiseConnectionClosed, this uses the caller's snapshot id rather than the
            // current one.
            _OnNextConnection(
                _CreateStateId(
                    HubConnectionState.Closed,
                    connectionId,
                    false),
                closeContext: "Post Hub open action invalid");
        }

        /// <summary>
        /// Stamps the state with the current time, which later feeds the ten-minute rule and the
        /// log line.
        /// </summary>
        private ConnectionStateId _CreateStateId(HubConnectionState state, Guid? connectionId, bool allowImmediateReconnect)
            => new ConnectionStateId(
                state,
                connectionId,
                allowImmediateReconnect,
                _systemCalls.DateTimeNow);

        private void _OnNextConnection(ConnectionStateId state, string closeContext = null)
        {
            // IsSameState ignores CreatedAt. A repeated state therefore keeps the existing
            // instance, with the original CreatedAt the ten-minute rule measures from, and is not
            // logged again.
            _subConnectionState.UpdateFromExisting(exist =>
            {
                if (exist.IsSameState(state))
                {
                    return exist;
                }

                Log.Information(
                    "{time} Connection state: {state}",
                    state.CreatedAt.ToString("o"),
                    state.State);
                return state;
            });
            // The tracker records every call, repeats included, so its summary shows repeated
            // transitions as separate intervals.
            _connectionTracker.Register(state.State, closeContext);
        }

        private bool _CanImmediatelyReconnectFromHubCloseException(Exception ex)
        {
            // Matches on message text, so only HttpRequestExceptions containing these status
            // phrases qualify; every other exception type returns false.
            if (ex is HttpRequestException httpRequestException)
            {
                // unauthorised and not found mean we can immediately reconnect
                if (httpRequestException.Message.Contains("401 (Unauthorized)") ||
                    httpRequestException.Message.Contains("404 (Not Found)"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Outer message of HttpRequestExceptions whose actual cause sits in an inner exception,
        /// which is checked with _AnyExceptionDeepContains.
        /// </summary>
        private const string _httpRequestExceptionErrorOccurred = "An error occurred while sending the request";
        private const string _noConnectionMadeMachineRefused = "No connection could be made because the target machine actively refused it";

        private void _HandleException(Exception ex, string errorMessage, string context)
        {
            // Runs before logging for every handled exception, so start, invoke and close failures
            // can all change the proxy choice for the next connection.
            var shouldUseProxy = _ShouldUseProxyFromException(ex);
            if (shouldUseProxy.HasValue)
            {
                _localPersistence.SetOverrideUseWebProxy(shouldUseProxy.Value);
            }

            void LogVerbose(string templateMsg)
            {
                Log.Verbose(
                    ex,
                    $"SignalR: {templateMsg}. {{message}} {{context}}",
                    errorMessage,
                    context);
            }

            // Known transient messages go to Verbose, 429 to Error and OutOfMemoryException to
            // Fatal. Anything unmatched jumps to default and is logged at Information.
            switch (ex)
            {
                // Logged and returned without rethrowing, so the caller still goes on to publish
                // Closed.
                case OutOfMemoryException memoryException:
                    Log.Fatal(
                        memoryException,
                        "SignalR Unexpected Error. OutOfMemoryException: {message} {context}",
                        errorMessage,
                        context);
                    return;
                case HttpRequestException httpRequestException:
                {
                    // The checks run top to bottom and the first match wins; a message matching
                    // none reaches goto default.
                    if (httpRequestException.Message.Contains("429 (Too Many Requests)"))
                    {
                        Log.Error(
                            httpRequestException,
                            $"SignalR Unexpected Error. 429 - too many requests - consider increasing limits. {{message}} {{context}}",
                            errorMessage,
                            context);
                    }
                    else if (httpRequestException.Message.Contains(
                        _ResponseStatusCodeNotSuccess("401")))
                    {
                        LogVerbose("401");
                    }
                    else if (httpRequestException.Message.Contains(_ResponseStatusCodeNotSuccess("403")))
                    {
                        LogVerbose("403");
                    }
                    else if (httpRequestException.Message.Contains(_ResponseStatusCodeNotSuccess("404")))
                    {
                        LogVerbose("404");
                    }
                    else if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                             _AnyExceptionDeepContains(httpRequestException,
                                 "The remote server returned an error: (407)"))
                    {
                        LogVerbose("407");
                    }
                    else if (httpRequestException.Message.Contains(_ResponseStatusCodeNotSuccess("502")))
                    {
                        LogVerbose("502");
                    }
                    else if (httpRequestException.Message.Contains(_ResponseStatusCodeNotSuccess("504")))
                    {
                        LogVerbose("504");
                    }
                    else if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                             _AnyExceptionDeepContains(httpRequestException, _noConnectionMadeMachineRefused))
                    {
                        // At work no internet connection
                        LogVerbose("No connection made target machine actively refused");
                    }
                    else if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                             _AnyExceptionDeepContains(httpRequestException,
                                 "A connection attempt failed because the connected party did not properly respond after a period of time"))
                    {
                        // At work no internet connection
                        LogVerbose("Connected party did not respond after a period of time");
                    }
                    else if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                             _AnyExceptionDeepContains(httpRequestException,
                                 "An existing connection was forcibly closed by the remote host"))
                    {
                        LogVerbose("An existing connection was forcibly closed by the remote host");
                    }
                    else if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                             _AnyExceptionDeepContains(httpRequestException, "The remote name could not be resolved"))
                    {
                        LogVerbose("The remote name could not be resolved");
                    }
                    else
                    {
                        goto default;
                    }
                    return;
                }

                // Matches the server's close reason in the message text; any unmatched reason
                // falls to default.
                case HubException hubException:
                    // Hub throws this whenever a websocket is abruptly closed
                    // From reading signalR code - Completion message error likely to be server error (CompletionMessage.Error)
                    if (hubException.Message.Contains(
                        "The server closed the connection with the following error: ServerOffline"))
                    {
                        LogVerbose("ServerOffline");
                    }
                    else if (hubException.Message.Contains(
                        "The server closed the connection with the following error: Server disconnected"))
                    {
                        LogVerbose("Server disconnected");
                    }
                    else if (hubException.Message.Contains(
                        "The server closed the connection with the following error: Connection closed with an error"))
                    {
                        LogVerbose("Connection closed with error");
                    }
                    else if (hubException.Message.Contains(
                        "The server closed the connection with the following error: Web application error"))
                    {
                        LogVerbose("Web application error");
                    }
                    else if (hubException.Message.Contains(
                        "The server closed the connection with the following error: PingTimeout"))
                    {
                        LogVerbose("PingTimeout");
                    }
                    else if (hubException.Message.Contains(
                        "The server closed the connection with the following error: Server connection dropped"))
                    {
                        LogVerbose("Server connection dropped");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case FormatException formatException:
                    if (formatException.Message.Contains("Incomplete message"))
                    {
                        LogVerbose("Incomplete Message");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case InvalidOperationException invalidOperationException:
                    // We don't know why closed to this amount of time - possibly heartbeat
                    if (invalidOperationException.Message.Contains("The server disconnected before"))
                    {
                        LogVerbose("Server disconnected");
                    }
                    else if (invalidOperationException.Message.Contains(
                        "The 'InvokeCoreAsync' method cannot be called if the connection is not active"))
                    {
                        LogVerbose("'InvokeCoreAsync' cannot be called if connection inactive");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case IOException ioException:
                    // A message that precedes the Websocket error below - takes longer to show up: 10-20 minutes
                    if (ioException.Message.Contains(
                        "The server disconnected before the handshake could be started"))
                    {
                        LogVerbose("IOException: The server disconnected before the handshake could be started");
                    }
                    // Happens when other end shuts down
                    else if (ioException.Message.Contains(
                        "Unable to read data from the transport connection:"))
                    {
                        LogVerbose("IOException: Unable to read data from the transport connection");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case TimeoutException timeoutException:
                    if (timeoutException.Message.Contains("Server timeout"))
                    {
                        LogVerbose("Server timeout");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case System.Net.WebSockets.WebSocketException webSocketException:
                    if (webSocketException.Message.Contains(
                        "An internal WebSocket error occurred"))
                    {
                        LogVerbose("WebSocket error: internal");
                    }
                    // Far more common and more graceful close - just shutting down
                    // So this error means didn't complete close
                    // Possibly in the minute (max) waiting for back end heartbeats to timeout
                    else if (webSocketException.Message.Contains(
                        "The remote party closed the WebSocket connection without completing the close handshake"))
                    {
                        LogVerbose("WebSocket error: incomplete close handshake");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case InvalidDataException invalidDataException:
                    // Counts as expected only when a JsonException is among the nested exceptions;
                    // the same message without one is logged at Information.
                    if (invalidDataException.Message.Contains("Invalid negotiation response received") &&
                        _AnyExceptionDeepOfType<JsonException>(invalidDataException))
                    {
                        // expected during signalr reaction window
                        LogVerbose("Invalid negotiation response received: JsonReaderException exception");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                case OperationCanceledException operationCanceledException:
                    if (operationCanceledException.Message.Contains("The operation was canceled"))
                    {
                        LogVerbose("Operation Canceled");
                    }
                    else if (operationCanceledException is TaskCanceledException taskCanceledException &&
                             taskCanceledException.Message.Contains("A task was canceled"))
                    {
                        LogVerbose("Task Canceled");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                // Same refusal text as the HttpRequestException case, but raised directly rather
                // than nested.
                case System.Net.Sockets.SocketException socketException:
                    if (socketException.Message.Contains(_noConnectionMadeMachineRefused))
                    {
                        LogVerbose("No connection made target machine actively refused");
                    }
                    else
                    {
                        goto default;
                    }
                    return;

                default:
                    Log.Information(
                        ex,
                        $"SignalR: {{message}} {{context}}",
                        errorMessage,
                        context);
                    return;
            }
        }

        /// <summary>
        /// This algorithm determines whether the next connection attempt should use a proxy or not - and sets a value in local storage
        /// If the same algorithm is used - the value will not be set
        /// If the proxy is causing any errors when trying to connect (a simple attempt)
        /// then we disable it - we continue trying to connect
        /// Once we succeed in connecting without an error - we remove the value from storage
        /// </summary>
        private static bool? _ShouldUseProxyFromException(Exception ex)
        {
            // A 407 Proxy Authentication Required or a 504 timeout turns the proxy on, and a
            // refused or unanswered connection turns it off. Anything else returns null, which
            // leaves the stored override as it is.
            if (ex is HttpRequestException httpRequestException)
            {
                if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                    _AnyExceptionDeepContains(httpRequestException,
                        "The remote server returned an error: (407) Proxy Authentication Required"))
                {
                    return true;
                }

                if (httpRequestException.Message.Contains(
                    _ResponseStatusCodeNotSuccess("504 (Connection to server timed out)")))
                {
                    return true;
                }

                if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                    _AnyExceptionDeepContains(httpRequestException, _noConnectionMadeMachineRefused))
                {
                    // some proxies cause this error - so we revert back to no proxy logic
                    return false;
                }

                if (httpRequestException.Message.Contains(_httpRequestExceptionErrorOccurred) &&
                    _AnyExceptionDeepContains(httpRequestException,
                        "A connection attempt failed because the connected party did not properly respond after a period of time"))
                {
                    // slight edge case on the same logic above
                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Callers append the status, so "401" gives "Response status code does not indicate
        /// success: 401".
        /// </summary>
        private static string _ResponseStatusCodeNotSuccess(string statusCodePart) =>
            $"Response status code does not indicate success: {statusCodePart}";

        /// <summary>
        /// Searches the messages of the exceptions that GetAllExceptionsDeep yields for outer.
        /// </summary>
        private static bool _AnyExceptionDeepContains(Exception outer, string msg) => outer
            .GetAllExceptionsDeep(true)
            .Any(ex => ex.Message.Contains(msg));

        private static bool _AnyExceptionDeepOfType<T>(Exception outer) where T : Exception => outer
            .GetAllExceptionsDeep(true)
            .OfType<T>()
            .Any();

        private void _DisposeHubAndSubscriptions(bool sendDisconnect)
        {
            // Clearing before teardown makes concurrent invokes and proxy registration see no hub
            // at once.
            var snap = _currentConnection.Hub;
            _currentConnection.Update(null, null);
            if (snap == null)
            {
                return;
            }

            // Runs on the thread pool and blocks with Wait, so callers, including _RunHub under
            // the semaphore, continue only after the old hub has stopped.
            Task.Run(async () =>
            {
                // can wait on disconnect online since running in task pool
                if (sendDisconnect)
                {
                    // Only final disposal tells the subclass to mark the disconnect; restarts skip
                    // this step.
                    await Task.Run(
                        () =>
                            PerformSafe.ActionTaskNoLog(
                                () =>
                                    _MarkDisconnected(snap)));
                }

                // dispose subscribers
                _subscriptions
                    .DequeueAll()
                    .ForEach(x => PerformSafe.ActionNoLog(x.Dispose));

                // Method handlers belong to the old hub, so they are removed here and must be
                // added again with On for the new one.
                ResetSignalRProxy();

                // stop also disposes underlying connection
                await PerformSafe.ActionTaskNoLog(() => snap.StopAsync());
                // Stop and dispose failures are swallowed like the earlier steps, so one failing
                // step does not skip the rest.
                await PerformSafe.ActionTaskNoLog(snap.DisposeAsync);
            }).Wait();
        }
    }
}
