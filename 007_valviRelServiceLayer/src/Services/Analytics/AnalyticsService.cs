/*
 * Tags analytics events with the current user, organisation and role by keeping one telemetry
 * client per lazily built state and feeding it from three observable subscriptions. The state is
 * built on Initialise or on first use. It asks the subclass for a client through CreateClient and
 * stamps it with version, OS and machine id. It then subscribes on the thread pool to user state,
 * the clinical-system user role and the current organisation, each of which pushes setter calls
 * into that client. Reset swaps in a fresh unevaluated state and tears the old one down, and
 * Dispose flushes through AppCloseHelpers. The subscriptions and the client are retired together
 * through AnalyticsServiceState.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Logging;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services.Analytics;

/// <summary>
/// List of responsibilities :
/// Observes user identity to correctly tag analytics. e.g. a change of organisation will call:
///     <see cref="ITelemetryClientWrapper.SetOrganisationDetails" />
///     <see cref="ITelemetryClientWrapper.SetAuthenticatedUser" />
///     <see cref="ITelemetryClientWrapper.SetUserProfile" />
/// IAnalyticsListener events will be tagged against the above identity
/// </summary>
public abstract class AnalyticsService : IAnalyticsService, IAnalyticsListener, IDisposable
{
    private readonly ISystemCalls _systemCalls;
    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IIdentityProvider _identityProvider;
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IClinicalSystemProvider _clinicalSystemProvider;
    /// <summary>
    /// Not readonly because Reset replaces it; client access goes through _state.Value or
    /// IfCreatedDo, so after a Reset the calls reach the newly installed state.
    /// </summary>
    private Lazy<AnalyticsServiceState> _state;

    public AnalyticsService(
        ISystemCalls systemCalls,
        ISchedulerProvider schedulerProvider,
        IIdentityProvider identityProvider,
        IApplicationContextProvider applicationContextProvider,
        IClinicalSystemProvider clinicalSystemProvider)
    {
        _systemCalls = systemCalls;
        _schedulerProvider = schedulerProvider;
        _identityProvider = identityProvider;
        _applicationContextProvider = applicationContextProvider;
        _clinicalSystemProvider = clinicalSystemProvider;
        // Only the Lazy is built here and its factory runs when it is evaluated, which lets
        // subclasses assign the fields their CreateClient reads after this base constructor
        // returns.
        _state = _GetInitialisedState();
    }

    /// <summary>
    /// Supplies the backend-specific client; it is invoked once per state, so each Reset obtains a
    /// new client instance from the subclass.
    /// </summary>
    protected abstract ITelemetryClientWrapper CreateClient();

    private Lazy<AnalyticsServiceState> _GetInitialisedState() =>
        LazyHelper.Create(
            () =>
            {
                var appContext = _applicationContextProvider.GetContext();
                var client = _CreateAnalyticsClient(appContext);
                // The tuple includes Id even though the handler does not use it, so a change of
                // identity Id alone still re-runs the handler and starts a new session id.
                var userLifecycleDisposable = _identityProvider
                    .GetObservableUserState()
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Select(userState => (
                        userState.AuthorisedStatus,
                        Id: userState.UserIdentity?.Id,
                        AnalyticsUserIdentifier: userState.UserIdentity?.AnalyticsUserIdentifier,
                        organisationUserRole: userState.OrganisationUserState?.Role))
                    .DistinctUntilChangedStruct()
                    .Subscribe(ulc => _HandleUserLifecycleChanges(
                        client,
                        ulc.AuthorisedStatus,
                        ulc.AnalyticsUserIdentifier,
                        ulc.organisationUserRole));
                // Each successful clinical-system initialisation re-reads the user role by waiting
                // on GetUser().Result on a thread-pool thread; SkipWhile drops only the nulls
                // before the first real role, so a later null role still reaches
                // _HandleUserProfileChanges.
                var subRole = _clinicalSystemProvider
                    .ObserveExistingInitialiseSuccess(true)
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Select(userNotUsed => _clinicalSystemProvider.GetUser().Result?.Role?.Role)
                    .SkipWhile(ur => ur == null)
                    .DistinctUntilChangedSafe()
                    .Subscribe(ur => _HandleUserProfileChanges(client, ur));
                // Starts as a no-op and is reassigned on each organisation change; the teardown
                // lambda captures the variable itself, so it disposes whichever history logger was
                // assigned last, and earlier ones are simply replaced.
                IDisposable finalLog = EmptyDisposable.Instance;
                // Scan keeps every distinct (id, name) pair seen since this state was built, e.g.
                // organisations 10 then 12 yield [(10, A), (12, B)], which drives both the change
                // log and the final history count.
                var currentOrganisationDisposable = _identityProvider
                    .GetObservableOrganisation(true)
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .Select(x => (x.ValviRelId, x.Name))
                    .DistinctUntilChangedStruct()
                    .Scan(
                        ImmutableList<(int? OrgId, string OrgName)>.Empty,
                        (agg, x) => agg.Add(x))
                    .Subscribe(lst =>
                    {
                        // The last entry is the current organisation; its id is tagged as a
                        // string, and the principal system type is re-detected on every change.
                        var current = lst.Last();
                        _HandleCurrentOrganisationChanges(
                            client,
                            current.OrgId?.ToString(),
                            current.OrgName,
                            _clinicalSystemProvider.DetectPrincipalSystemType());
                        // The first organisation in a state is not a change, so only tagging
                        // happens; with two or more entries the previous one is lst[Count - 2],
                        // e.g. 10 in [10, 12].
                        if (lst.Count <= 1)
                            return;

                        Log.Information(
                            "Organisation Changed from {previousOrgId} to {currentOrgId}",
                            lst[lst.Count - 2].OrgId,
                            current.OrgId);
                        // Logging of the full history is deferred until teardown; with [10, 12] it
                        // logs Count 2 and Ids [10, 12] when the state is disposed.
                        finalLog = ActionDisposable.Create(()
                            => Log.Information(
                                "Organisation Change History. Count: {count}. Ids: {ids}",
                                lst.Count,
                                lst.ToImmutableArray(x => x.OrgId)));
                    });
                // Teardown disposes the user, role and organisation subscriptions in that order,
                // then the deferred history log.
                return new AnalyticsServiceState(
                    client,
                    ActionDisposable.Create(
                        () =>
                        {
                            userLifecycleDisposable.Dispose();
                            subRole.Dispose();
                            currentOrganisationDisposable.Dispose();
                            finalLog.Dispose();
                        }));
            },
            true
        );

    /// <summary>
    /// The new state is installed before the old one is torn down, so events tracked meanwhile
    /// reach the new client, not a disposed one.
    /// </summary>
    /// <summary>Makes the client and its subscriptions now, rather than on the first event.</summary>
    public void Initialise() => _state.Evaluate();

    public void Reset()
    {
        var oldState = _state;
        _state = _GetInitialisedState();
        // The old state is flushed by calling Flush on its own client directly, not through the
        // AppCloseHelpers path that Dispose uses.
        _DisposeSafe(oldState, x => x.Flush());
    }

    /// <summary>
    /// Reading _state.Value builds the state on first use; the call is wrapped in
    /// PerformSafe.Action with an Error-level message.
    /// </summary>
    public void TrackEvent(string eventName, AnalyticsProperties properties = null) =>
        PerformSafe.Action(() => _state.Value.Client.TrackEvent(eventName, properties), "Error tracking analytics event", LogEventLevel.Error);

    /// <summary>
    /// Exposed publicly so event can be called by <see cref="AppCloseHelpers" /> before null-ing out clients etc.
    /// </summary>
    public void FlushLocalEvents() => _FlushLocalEventsSafe();

    /// <summary>
    /// The flush step waits on AppCloseHelpers.FlushLocalEventsAsync(this);
    /// AnalyticsServiceState.DisposeSafe runs it after disposing the subscriptions and before
    /// disposing the client.
    /// </summary>
    public void Dispose() =>
        _DisposeSafe(
            _state,
            _ =>
                AppCloseHelpers.WaitAllWithLongRunningLoggingSafe(_schedulerProvider, AppCloseHelpers.FlushLocalEventsAsync(this))
        );

    private ITelemetryClientWrapper _CreateAnalyticsClient(IApplicationContext applicationContext)
    {
        // Values that stay fixed for the client's life are set once here, right after the subclass
        // creates it and before any subscription pushes user or organisation data.
        var client = CreateClient();
        client.SetComponentVersion(applicationContext.ApplicationVersion?.ToString());
        client.SetDeviceOperatingSystem(_systemCalls.GetOperatingSystemVersionSafe());
        client.SetMachineId(applicationContext.MachineId);
        return client;
    }

    private void _HandleUserLifecycleChanges(
        ITelemetryClientWrapper telemetryClient,
        AuthorisedStatus newAuthorisedStatus,
        string newAnalyticsUserIdentifier,
        OrganisationUserRole? organisationUserRole)
    {
        // Unknown and UnAuthorised both fall back to an anonymous machine-based id; any other
        // status leaves the client's user untouched.
        switch (newAuthorisedStatus)
        {
            case AuthorisedStatus.Unknown:
            case AuthorisedStatus.UnAuthorised:
                _SetAnonymousUser(telemetryClient);
                break;
            case AuthorisedStatus.AuthorisedIdentity:
                _SetAuthenticatedUser(telemetryClient, newAnalyticsUserIdentifier, organisationUserRole);
                break;
            default:
                break;
        }
    }

    private void _HandleUserProfileChanges(ITelemetryClientWrapper telemetryClient, string userRole)
    {
        // The role passes through SanitisePii before it reaches the client.
        telemetryClient.SetUserProfile(userRole.SanitisePii());
    }

    private void _SetAnonymousUser(ITelemetryClientWrapper telemetryClient)
    {
        // A fresh session id is set on every switch to anonymous, so each move into or out of the
        // authorised state starts a new session.
        telemetryClient.SetSessionId(Guid.NewGuid().ToString());
        telemetryClient.SetAnonymousUser(_BuildAnonymousUserId());
    }

    private void _SetAuthenticatedUser(ITelemetryClientWrapper telemetryClient, string authenticatedUserId, OrganisationUserRole? organisationUserRole)
    {
        // The session id is set before the user so that any events SetAuthenticatedUser tracks
        // itself carry the new session.
        telemetryClient.SetSessionId(Guid.NewGuid().ToString());
        telemetryClient.SetAuthenticatedUser(authenticatedUserId, organisationUserRole);
    }

    private static void _HandleCurrentOrganisationChanges(
        ITelemetryClientWrapper telemetryClient,
        string currentOrganisationId,
        string currentOrganisationName,
        PrincipalSystemType principalSystemType)
    {
        telemetryClient.SetOrganisationDetails(currentOrganisationId, currentOrganisationName);
        telemetryClient.SetPrincipalSystemType(principalSystemType.ToString());
    }

    /// <summary>
    /// Concatenates the Windows user name and the machine name and uses the string's hash as the
    /// id, so the same user on the same machine maps to one value within a process.
    /// </summary>
    private string _BuildAnonymousUserId() =>
        (_systemCalls.CurrentWindowsUserNameSafe() + _systemCalls.MachineName).GetHashCode().ToString();

    private void _FlushLocalEventsSafe()
    {
        // Goes through IfCreatedDo rather than _state.Value; flush errors are logged at
        // Information level.
        _state.IfCreatedDo(x => PerformSafe.Action(x.Client.Flush, "Error flushing events", LogEventLevel.Information));
    }

    private void _DisposeSafe(Lazy<AnalyticsServiceState> state, Action<ITelemetryClientWrapper> fnFlush)
    {
        // Reset and Dispose both route here, each with its own flush step.
        state.IfCreatedDo(x => x.DisposeSafe(fnFlush));
    }

    /// <summary>
    /// Pairs a client with the combined disposable of the subscriptions feeding it, so both are
    /// retired together.
    /// </summary>
    private class AnalyticsServiceState
    {
        private readonly IDisposable _subscriptionDisposables;

        public AnalyticsServiceState(ITelemetryClientWrapper client, IDisposable subscriptionDisposables)
        {
            Client = client;
            _subscriptionDisposables = subscriptionDisposables;
        }

        public ITelemetryClientWrapper Client { get; }

        public void DisposeSafe(Action<ITelemetryClientWrapper> fnFlush)
        {
            // Subscriptions are disposed first so no further setter calls reach the client while
            // it flushes; each of the three steps is wrapped in its own PerformSafe.Action.
            PerformSafe.Action(_subscriptionDisposables.Dispose, "Error Disposing SubscriptionDisposables", LogEventLevel.Error);
            PerformSafe.Action(() => fnFlush(Client), "Error Flushing Client", LogEventLevel.Information);
            // Only clients that implement IDisposable, such as RudderStackClientWrapper, are
            // disposed here; for others the cast yields null and nothing happens.
            PerformSafe.Action(() => (Client as IDisposable)?.Dispose(), "Error Disposing Client", LogEventLevel.Information);
        }
    }
}
