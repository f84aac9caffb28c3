/*
 * Wraps an organisation hub client so that it starts lazily and exposes change notifications for
 * the current organisation. The first call that needs the client sets up its auto-restart routine
 * and initialises the hub, once. `Dispose` releases that setup only if it happened. Tick
 * observables fire when an organisation id becomes known or changes, when a push of a given change
 * type arrives for that organisation, and optionally on each hub reconnect.
 * `CombinePushesAndReconnect` turns those ticks into fetched web state and merges it with
 * reconnect data. The current organisation id is read from the identity provider at the moment
 * each filter runs.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using Serilog;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.ServiceLayer.Services;

public class OrganisationWebChangeService : IDisposable, IOrganisationWebChangeService
{
    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IIdentityProvider _identityProvider;
    private readonly Func<IOrganisationClient> _fnGetRunningClient;
    private readonly Action _fnDispose;

    public OrganisationWebChangeService(
        ISchedulerProvider schedulerProvider,
        IOrganisationClient client,
        IIdentityProvider identityProvider)
    {
        _schedulerProvider = schedulerProvider;
        _identityProvider = identityProvider;
        // Deferred so that constructing the service does not start the hub; the two setup handles
        // are combined into one for disposal.
        var lazyRunOnce = LazyHelper.Create(() =>
        {
            var disposeAutoRestart = client.CreateAutoRestartRoutine(HubRestartParams.OrganisationHub);
            var initialise = client.InitialiseHub();

            return disposeAutoRestart.Combine(initialise);
        });

        _fnGetRunningClient = () =>
        {
            // Evaluating again after the first call does not repeat the setup; every caller gets
            // the same client.
            lazyRunOnce.Evaluate();
            return client;
        };

        // Runs `Dispose` only on a created lazy value, so disposing an unused service never starts
        // the hub.
        _fnDispose = () => lazyRunOnce.IfCreatedDo(x => x.Dispose());
    }

    public IObservable<Unit> GetObservableDisconnect() =>
        _fnGetRunningClient().GetObservableRequestedDisconnect();

    public IObservable<Unit> GetObservableTicksOnTypePush(
        OrganisationChangeType type,
        bool initialTickWhenOrgKnown,
        bool tickOnReconnect = false)
    {
        // Emits the organisation id each time it becomes known or changes, and also on hub Open
        // states if `tickOnReconnect` is set.
        var obsOrgHubConnectAndOrgId = _GetHubOrOrganisationChangesWithInitial(tickOnReconnect);

        // The organisation check uses the id current when the push arrives, so pushes for another
        // organisation are dropped. `StartWith` provides a first value, so `CombineLatest` can
        // emit as soon as an organisation id is known, without waiting for a push.
        var obsChangesDuringCurrentOrg =
            _fnGetRunningClient().GetObservableOrganisationChanges()
                .Where(x =>
                    x is { OrganisationId: { } } &&
                    x.Type == type &&
                    x.OrganisationId == _GetCurrentOrganisationId())
                .ToObsUnit()
                .StartWith(Unit.Instance);

        // CombineLatest emits once an organisation id is known, then
        // re-emits on every later value from either source.
        var obsToEmitOnChanges = obsOrgHubConnectAndOrgId.CombineLatest(
            obsChangesDuringCurrentOrg,
            (_, _) => Unit.Instance);

        if (initialTickWhenOrgKnown) return obsToEmitOnChanges;

        // Drops the emission made when the organisation becomes known. For example, organisation 5
        // appears (skipped), then a matching push for 5 arrives (emitted).
        return obsToEmitOnChanges.Skip(1);
    }

    /// <summary>
    /// The web state of the current organisation: fetched from the server once the organisation is
    /// known and again on each push of the given type, and taken from the hub's reconnect data
    /// when it reconnects for that organisation. Nulls (failed fetches) are dropped, and a value
    /// the same as the last one (by fnOverrideAreReconnectAndServerSame, else by serialised
    /// content) is not repeated. With requiresApprovedUser, nothing is fetched for an unapproved
    /// user.
    /// </summary>
    public IObservable<TProp> CombinePushesAndReconnect<T, TProp>(
        OrganisationChangeType type,
        bool requiresApprovedUser,
        Func<int, Task<TProp>> fnGetWebStateFromOrgId,
        Func<IOrganisationClient, IObservable<T>> fnGetReconnectPush,
        Func<T, TProp> fnGetProperty,
        Func<TProp, TProp, bool> fnOverrideAreReconnectAndServerSame = null)
        where T : HubReconnectDataBase
        where TProp : class
    {
        // Passing true makes a fetch happen as soon as the organisation is known. The id is
        // re-read at tick time, and ticks without an id are dropped.
        var obsFromServer = GetObservableTicksOnTypePush(type, true)
            .Select(_ => _GetCurrentOrganisationId())
            .WhereHasValue()
            .Where(_ => !requiresApprovedUser || _identityProvider.IsUserApproved())
            .SelectAsync(orgId => fnGetWebStateFromOrgId(orgId), _schedulerProvider.ThreadPool);

        // Reconnect data counts only when it is non-null and belongs to the current organisation.
        var obsFromReconnect = fnGetReconnectPush(_fnGetRunningClient())
            .Where(x => x != null && x.OrganisationId == _GetCurrentOrganisationId())
            .Where(_ => !requiresApprovedUser || _identityProvider.IsUserApproved())
            .Select(fnGetProperty);

        var fnAreSame = fnOverrideAreReconnectAndServerSame ?? JSONHelpers.SerializeAreSame;
        // Compares each value only with the one before it; a value equal to an earlier,
        // non-adjacent value is still emitted.
        return Observable.Merge(obsFromServer, obsFromReconnect)
            .Where(x => x != null)
            .DistinctUntilChanged(new FuncEqualityComparer<TProp>(fnAreSame));
    }

    private sealed class FuncEqualityComparer<TItem>(Func<TItem, TItem, bool> fnEquals) : System.Collections.Generic.IEqualityComparer<TItem>
    {
        public bool Equals(TItem x, TItem y) => fnEquals(x, y);
        /// <summary>
        /// Returns 0 for every item, so equality rests entirely on `fnEquals`.
        /// `DistinctUntilChanged` calls `Equals` against the previous value.
        /// </summary>
        public int GetHashCode(TItem obj) => 0;
    }

    public void Dispose() => _fnDispose();

    private int? _GetCurrentOrganisationId() =>
        _identityProvider.GetOrganisation().ValviRelId;

    /// <summary>
    /// `DistinctUntilChangedStruct` stops a repeated, unchanged organisation id from producing
    /// another tick.
    /// </summary>
    private IObservable<int> _GetHubOrOrganisationChangesWithInitial(bool tickOnReconnect) =>
        _identityProvider
            .GetObservableOrganisation(true)
            .Select(x => x.ValviRelId)
            .WhereHasValue()
            .DistinctUntilChangedStruct()
            .Pipe(x =>
                {
                    // Otherwise each Open connection state is paired with the latest organisation
                    // id, so every reconnect re-emits that id.
                    if (!tickOnReconnect) return x;

                    var obsReconnects = _fnGetRunningClient()
                        .GetObservableConnectionState(true)
                        .Where(x => x == HubConnectionState.Open)
                        .ToObsUnit();

                    return obsReconnects.CombineLatest(x, (_, orgId) => orgId);
                }
            );
}
