/*
 * Builds the reactive pipelines that keep the patient-thread data model in step with the signed-in
 * user, organisation status, feature flags and hub connection, and returns one disposable that
 * tears them all down. A tick stream from the connection state and timers is joined with
 * organisation and feature data into a published stream. That stream drives summary loads for the
 * current organisation and for the other organisations in its practice groups. Separate
 * subscriptions prune removed organisations, reload stale per-organisation models and load
 * external email contacts and directories. Each subscription is attached before Connect is called.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;

// ReSharper disable ExplicitCallerInfoArgument

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// Nothing flows to the summary subscribers until Connect runs, so their order of
        /// attachment does not lose early values.
        /// </summary>
        private IDisposable _BuildOnConnectionOpenSubscription()
        {
            // An update passes only when user, organisation id and status are all present, and
            // only when one of those three differs from the last update that passed.
            var userSubscription = _identityProvider.GetObservableUserState()
                .Select(x => new {x.UserIdentity, orgId = x.OrganisationIdentity?.ValviRelId, x.OrganisationUserState?.Status})
                .Where(x => x.UserIdentity != null && x.orgId.HasValue && x.Status.HasValue)
                .DistinctUntilChangedSafe(x => (x.UserIdentity.Id, x.orgId, x.Status))
                .Subscribe(u => { _dataModel.SetLoggedInIdentity(_ToPatientThreadUser(u.UserIdentity), u.Status.Value); });

            // The first summary (index 0) skips the refresh. Each later organisation status change
            // calls _RefreshPatientThreadState before the feature options are recomputed.
            var featuresSubscribeSummary = _identityProvider.GetObservableOrganisationStatus(withInitialValue: true)
                .Where(x => x.OrgId.HasValue && x.Status.HasValue)
                .Select((x, nx) => (orgId: OrgId.Create(x.OrgId.Value), orgStatus: x.Status.Value, isFirstSummary: nx == 0))
                .PassThroughWith(d => { if(!d.isFirstSummary) _RefreshPatientThreadState(); })
                .CombineLatest(_appSettings.GetObservableChanges(true), (os, _) => os)
                .Select(orgData =>
                {
                    var featuresLoaded = _appSettings.FeaturesHaveLoadedFromServer;
                    var options = (addNoteWithTagsEnabled: featuresLoaded && _IsPatientThreadAddNoteWithTagsEnabled(),
                        featuresLoaded);
                    // addNoteWithTagsEnabled already requires featuresLoaded, so this is true
                    // exactly when features have loaded from the server.
                    var eitherFeatureEnabled = options.addNoteWithTagsEnabled || options.featuresLoaded;
                    return (orgData.orgId, orgData.orgStatus, eitherFeatureEnabled, features: options);
                })
                .DistinctUntilChangedSafe();

            // Each tick gets a fresh Guid, so repeated true ticks with unchanged organisation data
            // still pass the DistinctUntilChangedSafe below.
            var getSummaryScheduler = _GetObservableTickForGetSummary()
                .Select(x => (shouldGetSummary: x, guid: Guid.NewGuid()))
                .PassThroughWith(state => { _OnGetSummaryTick(); });

            // Publish shares one upstream subscription between the two summary subscribers, so the
            // tick side effects run once per tick rather than once per subscriber.
            var connectable = featuresSubscribeSummary
                .CombineLatest(getSummaryScheduler, (of, conn) => new
                {
                    of.orgId,
                    of.eitherFeatureEnabled,
                    of.features,
                    of.orgStatus,
                    conn
                })
                .Where(x => x.eitherFeatureEnabled && x.conn.shouldGetSummary)
                .Select(x => (x.features, psGuid: x.conn.guid, x.orgId, x.orgStatus))
                .DistinctUntilChangedSafe()
                .Select(x => (x.orgId, x.psGuid))
                .Publish();

            // The current organisation's summary is loaded with the flag true. Tracked
            // organisations below use false.
            IDisposable onConnectedSubscription = connectable
                .SubscribeAsyncWithContext(
                    _schedulerProvider.ThreadPool,
                    x => _OnConnectedLoadSummaryAndNotify(x.orgId, true),
                    "PatientThreadSubscribe", "OnConnected"
                );

            // Distinct on the tick Guid means a change in only organisation id or status does not
            // start another round of tracked loads. CombineLatest still reruns the loads whenever
            // the practice-group organisation list changes.
            IDisposable onConnectedFetchTrackedOrgsSubscription = connectable
                .DistinctUntilChangedSafe(x => x.psGuid)
                .CombineLatest(
                    _organisationMembershipProvider.GetObservableOrganisationsInAnyPracticeGroup(),
                    (conn, orgs) => (conn.orgId, orgs)
                )
                .Where(x => x.orgs.Any())
                .Select(x => x.orgs.Where(o => !o.Equals(x.orgId)))
                .SubscribeAsyncWithContext(_schedulerProvider.ThreadPool, async x =>
                {
                    await x.ForEachAsync(o => _OnConnectedLoadSummaryAndNotify(o, false));
                }, "PatientThreadSubscribe", "OnConnectedFetchTrackedOrgs");

            // Per-organisation models are removed as soon as the provider reports them, with no
            // check of connection or feature state.
            IDisposable orgsRemovedFromAnyPracticeGroupSubscription = _organisationMembershipProvider
                .GetObservableOrganisationsRemovedFromAnyPracticeGroup()
                .Subscribe(x =>
                {
                    x.ForEach(orgId => _dataModel.RemovePerOrgModel(orgId));
                });


            // The model is marked stale before the reload is queued on the thread pool, so readers
            // see it as stale while the fetch is in progress.
            IDisposable userGroupMembershipStaleSubscription = _triggers.UserGroupMembershipStale
                .SafeObservable()

                .PassThroughWith(orgId => _dataModel.MarkPerOrgModelStale(orgId))
                .SubscribeAsyncWithContext(
                    _schedulerProvider.ThreadPool,
                    orgId => _FetchInitialSummaryAndLoadOnModel(_dataModel.GetPerOrgModel(orgId), false,
                        nameof(_triggers.UserGroupMembershipStale)),
                    "PatientThreadSubscribe", "UserGroupMembershipStale:LoadInitialSummary"
                );

            IDisposable externalEmailTriggersDisposable = _BuildExternalEmailSubscriptions();
            
            IDisposable connectableConnectDisposable = connectable.Connect();
            return userSubscription.Combine(connectableConnectDisposable,
                onConnectedSubscription, userGroupMembershipStaleSubscription, externalEmailTriggersDisposable,
                onConnectedFetchTrackedOrgsSubscription, orgsRemovedFromAnyPracticeGroupSubscription);
        }

        /// <summary>
        /// CombineLatest remembers a trigger that fired while email was disabled. Enabling email
        /// later then loads at once.
        /// </summary>
        private IDisposable _BuildExternalEmailSubscriptions()
        {
            var isExternalEmailEnabled = _GetObservableIsExternalEmailEnabled();

            var contactListSubscription = isExternalEmailEnabled
                .CombineLatest(_triggers.EmailContactFetch.SafeObservable(), (emailEnabled, _) => emailEnabled)
                .Where(enabled => enabled)
                .SubscribeAsyncWithContext(_schedulerProvider.ThreadPool,
                    _ => _LoadAndMapEmailContactList(),
                    "PatientThreadSubscribe", "LoadEmailContactList");

            var subscribedDirectoriesSubscription = isExternalEmailEnabled
               .CombineLatest(_triggers.EmailDirectoriesFetch.SafeObservable(), (emailEnabled, _) => emailEnabled)
               .Where(enabled => enabled)
               .SubscribeAsyncWithContext(_schedulerProvider.ThreadPool,
                   _ => _LoadSubscribedDirectories(),
                   "PatientThreadSubscribe", "LoadSubscribedDirectories");

            return contactListSubscription.Combine(subscribedDirectoriesSubscription);
        }

        /// <summary>
        /// Emits true when a summary should be fetched. That happens on every transition into Open,
        /// and on a timer tick while not connected once 30 minutes have passed since the connection
        /// was last entered or left.
        /// </summary>
        private IObservable<bool> _GetObservableTickForGetSummary()
        {
            var tsMinimumGetSummary = TimeSpan.FromMinutes(30);
            // The time is stamped on entering Open and on leaving it, and otherwise kept. It stays
            // DateTime.MinValue if the connection has never been open.
            var connectionDisconnectChange = _trackers.ConnectionState.GetObservable()
                .Scan((shouldGetSummary: false, lastGetSummaryTime: DateTime.MinValue,
                        state: HubConnectionState.Uninitialised),
                    (agg, state) =>
                    {
                        var newShouldGetSummary = state == HubConnectionState.Open;
                        var dateTime = state == HubConnectionState.Open ||
                                       agg.state == HubConnectionState.Open
                            ? _systemCalls.DateTimeNow
                            : agg.lastGetSummaryTime;

                        return (newShouldGetSummary, dateTime, state);
                    })
                .Select(x => (x.Item1, x.Item2))
                .DistinctUntilChangedSafe()
                .Select(x => (x.Item1, x.Item2, Guid.NewGuid()));
            // Timers start only after the first organisation with a ValviRelId appears: one tick
            // after 15 seconds, then one every 30 minutes. StartWith(false) lets CombineLatest
            // emit before the first tick.
            var firstGetInitialSummaryAfter15s = _identityProvider.GetObservableOrganisation(true)
                .Select(x => x.ValviRelId)
                .WhereHasValue()
                .Take(1)
                .SelectMany(_ => Observable.Merge(
                    Observable.Timer(TimeSpan.FromSeconds(15), _schedulerProvider.ThreadPool),
                    Observable.Interval(tsMinimumGetSummary, _schedulerProvider.ThreadPool)
                ))
                .Select(_ => true)
                .StartWith(false);

            // Example: the connection dropped at 10:00. A tick at 10:20 gives 20 minutes, which is
            // under 30, so the result is false. A tick at 10:50 gives 50 minutes and a fresh Guid,
            // so the result is true. If the connection was never open, the 15-second tick yields
            // true because the time is DateTime.MinValue. While connected, the connection Guid is
            // reused, so delayed ticks are suppressed as duplicates.
            var observableTickForGetSummary = connectionDisconnectChange
                .CombineLatest(firstGetInitialSummaryAfter15s, (data, isDelayedTick) => (data, isDelayedTick))
                .Select(x =>
                    x.data.Item1
                        ? (x.data.Item1, x.data.Item3)
                        : (x.isDelayedTick &&
                           _systemCalls.DateTimeNow - x.data.Item2 >= tsMinimumGetSummary)
                            ? (true, Guid.NewGuid())
                            : (false, Guid.Empty)
                )
                .DistinctUntilChangedStruct()
                .Select(x => x.Item1);
            return observableTickForGetSummary;
        }


        /// <summary>
        /// Copies only Id, FullName and Email from the identity into the service-layer user entity.
        /// </summary>
        private PatientThreadUser _ToPatientThreadUser(UserIdentity user) =>
            new PatientThreadUser(user.Id, user.FullName, user.Email);
    }
}
