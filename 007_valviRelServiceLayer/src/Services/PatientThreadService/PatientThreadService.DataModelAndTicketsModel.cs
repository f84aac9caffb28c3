using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Serilog;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        private partial class PatientThreadDataModel : IDisposable
        {
            public void SetLoggedInIdentity(
                PatientThreadUser currentUser,
                OrganisationUserApprovalStatus approvalStatus
                )
            {
                _subjectCurrentUser.Update((currentUser, approvalStatus));
            }

            public PerOrgModel GetModelForCurrentOrg(bool currentOrgCouldBeUnset = false, [CallerMemberName] string caller = null)
            {
                return _TryGetForCurrentOrg(caller, currentOrgCouldBeUnset);
            }

            /// <summary>
            /// The caller can only track the model of an org that they are part of in the same practice group
            /// As we currently have no way of tracking different practice groups across the org user meaning this
            /// could lead to accidental threads being loaded into the incorrect org.
            /// </summary>
            public PerOrgModel GetTrackedModel(OrgId orgId)
            {
                // The org passes if it is in any practice group or is the current identity's org;
                // anything else gets no model, so threads cannot be loaded into an org the user
                // does not belong to.
                if (!_organisationMembershipProvider.IsOrganisationInAnyPracticeGroup(orgId) && orgId.Id != _identityProvider.GetOrganisation().ValviRelId)
                {
                    return null;
                }

                return _GetOrAdd(orgId);
            }

            

            public SummaryModel GetSummaryModelForCurrentOrg([CallerMemberName] string caller = null)
            {
                return _TryGetForCurrentOrg(caller)?.SummaryModel;
            }
            
            public TicketsModel GetTicketsModelForCurrentOrg([CallerMemberName] string caller = null)
            {
                return _TryGetForCurrentOrg(caller)?.TicketsModel;
            }

            public Services.ClinicianMessaging.ClinicianMessagingService GetEmailModelForCurrentOrg([CallerMemberName] string caller = null)
            {
                return _TryGetForCurrentOrg(caller)?.EmailModel;
            }

            public PerOrgModel GetPerOrgModel(OrgId orgId)
            {
                return _GetOrAdd(orgId);
            }

            public SummaryModel GetSummaryModel(OrgId orgId)
            {
                return _GetOrAdd(orgId).SummaryModel;
            }

            public TicketsModel GetTicketsModel(OrgId orgId) => _GetOrAdd(orgId).TicketsModel;
            public Services.ClinicianMessaging.ClinicianMessagingService GetEmailModel(OrgId orgId) => _GetOrAdd(orgId).EmailModel;

            public void MarkModelStale(bool hasCurrentOrgChanged)
            {
                // Marks every tracked org stale, not just the current one; only the summary model
                // receives hasCurrentOrgChanged.
                _mapModelsByOrg.Values.Select(x => x.Value).ForEach(model =>
                {
                    model.SummaryModel.MarkModelStale(hasCurrentOrgChanged);
                    model.TicketsModel.MarkModelStale();
                });
            }

            public void MarkPerOrgModelStale(OrgId orgId, [CallerMemberName] string caller = null)
            {
                var perOrgModel = _mapModelsByOrg.TryGet(orgId, null)?.Value;
                if (perOrgModel == null)
                {
                    Log.Warning($"Model for org {orgId} does not exist, cannot mark stale {caller}", orgId, caller);
                    return;
                }
                
                // A single org is refreshed with false because the current org has not changed
                // here.
                perOrgModel.SummaryModel.MarkModelStale(false);
                perOrgModel.TicketsModel.MarkModelStale();
            }

            public void RemovePerOrgModel(OrgId orgId, [CallerMemberName] string caller = null)
            {
                // A missing org only logs; perOrgModel is then null and the null-conditional below
                // skips disposal.
                if (!_mapModelsByOrg.TryRemove(orgId, out var perOrgModel))
                {
                    Log.Warning($"Model for org {orgId} does not exist, cannot remove {caller}", orgId, caller);
                }

                perOrgModel?.Value.Dispose();
            }

            public void Dispose()
            {
                _subjectCurrentUser.Dispose();
                // Disposing reads Value on every entry, which will build any model that was added
                // but never read before disposing it.
                _mapModelsByOrg.Values.ForEach(l => l.Value.Dispose());
            }

            /// <summary>
            /// Returns null while the current org is unset; otherwise gets or creates the model for
            /// that org, so calling this never fails for a known org.
            /// </summary>
            private PerOrgModel _TryGetForCurrentOrg(string caller, bool expectCurrentOrgCouldBeUnset = false)
            {
                var orgId = _identityProvider.GetOrganisation().ValviRelId;
                if (orgId == null)
                {
                    // Callers that pass true expect the unset window after an org change and skip
                    // the warning, so it only fires for unexpected lookups.
                    if (!expectCurrentOrgCouldBeUnset)
                    {
                        // When org changes there is a period after (e.g. 10 Secs) where sending a message will call get user ticket status, which will fire before
                        // The patient is finished settting up at which point it becomes valid again so the message wont be uploaded straight away
                        Log.Warning("PatientThreadService: Attempt to fetch Model state with unknown org. {caller}", caller);
                    }

                    return null;
                }

                return _GetOrAdd(OrgId.Create(orgId.Value));
            }

            private PerOrgModel _GetOrAdd(OrgId orgId)
            {
                // The map holds lazy wrappers, so the factory result is only built when Value is
                // read; concurrent adds for the same org share one wrapper and so one model.
                return _mapModelsByOrg.GetOrAdd(orgId, _factory).Value;
            }
        }

        private class FolderLoadState : IEquatable<FolderLoadState>
        {
            public bool Equals(FolderLoadState other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // Two states are equal only when all three fields match; the observable of loaded
                // folders uses object equality, so an unchanged state does not emit again.
                return HasEverLoaded == other.HasEverLoaded && IsLatest == other.IsLatest &&
                       ContinuationToken == other.ContinuationToken;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != this.GetType())
                {
                    return false;
                }

                return Equals((FolderLoadState) obj);
            }

            public override int GetHashCode()
            {
                // Uses the 397 multiply-and-xor pattern over the same three fields as Equals; a
                // null token contributes 0, so equal states always hash equally.
                return (HasEverLoaded.GetHashCode() * 397 ^ IsLatest.GetHashCode()) * 397 ^ (ContinuationToken?.GetHashCode() ?? 0);
            }

            public static bool operator ==(FolderLoadState left, FolderLoadState right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(FolderLoadState left, FolderLoadState right)
            {
                return !Equals(left, right);
            }

            /// <summary>
            /// A completed load is always latest and has loaded at least once; a null token means
            /// no further page exists.
            /// </summary>
            public static FolderLoadState AsLoaded(string continuationToken)
            {
                return new FolderLoadState(hasEverLoaded: true, isLatest: true, continuationToken);
            }

            /// <summary>
            /// Staling keeps HasEverLoaded but drops the token, so the next request starts again
            /// from the first page rather than continuing an old one.
            /// </summary>
            public FolderLoadState AsStale()
            {
                return new FolderLoadState(HasEverLoaded, isLatest: false, continuationToken: null);
            }

            private FolderLoadState(bool hasEverLoaded, bool isLatest, string continuationToken)
            {
                HasEverLoaded = hasEverLoaded;
                IsLatest = isLatest;
                ContinuationToken = continuationToken;
            }

            public bool HasEverLoaded { get; }
            public bool IsLatest { get; }
            public string ContinuationToken { get; }

            public bool CanRequestMore()
            {
                // More can be fetched when the data is stale or a further page token exists; for
                // example a latest state with a null token returns false.
                return !IsLatest || ContinuationToken != null;
            }
        }

        private partial class TicketsModel : IDisposable
        {
            private readonly ISchedulerProvider _schedulerProvider;

            // Typically there is just one at a time, but we can have a case (e.g. My Patients, compose) where we need
            // them to co-exist in the app momentarily and we dont track if a session moved from one view to another 
            private int _uiSessionCount;

            public TicketsModel(ISchedulerProvider schedulerProvider)
            {
                _schedulerProvider = schedulerProvider;
                // Both maps notify through ChangeHandler on each change, so thread state and
                // ticket lookups share one change stream.
                _subjectThreadState = LatestValueObservable.CreateObjectEquality(_GetInitialThreadState(ChangeHandler),
                    _ => ChangeHandler.Invoke());
                _subjectTicketToPatientMap = LatestValueObservable.CreateObjectEquality(
                    ImmutableDictionary.Create<TicketIdentity, PatientKey>(), _ => ChangeHandler.Invoke());
            }

            public void Dispose()
            {
                // The thread models are disposed before the subject holding them, while
                // LatestValue can still be read.
                _subjectThreadState.LatestValue.ForEach(x => x.Value.Dispose());
                _subjectThreadState.Dispose();
                _subjectTicketToPatientMap.Dispose();
                _subjectLoadedFolders.Dispose();
                _threadModelChanges.Dispose();
            }

            public bool AnyUiSessionActive => _uiSessionCount > 0;
            /// <summary>
            /// Interlocked keeps the count correct when sessions register and deregister from
            /// different threads; unmatched calls would leave AnyUiSessionActive wrong.
            /// </summary>
            public void RegisterSession() => System.Threading.Interlocked.Increment(ref _uiSessionCount);
            public void DeRegisterSession() => System.Threading.Interlocked.Decrement(ref _uiSessionCount);

            public IEnumerable<PatientThread> AllThreads => _subjectThreadState.LatestValue.Values.Select(x => x.PatientThread);

            public PatientThread TryGetPatientThread(PatientIdentity patientIdentity) => _TryGetModelForIdentity(patientIdentity)?.PatientThread;
            public PatientThreadPatient TryGetPatientThreadPatient(PatientIdentity id) => _TryGetModelForIdentity(id)?.Patient;

            /// <remarks>
            /// This can return null for two reasons:
            /// - The ticket doesn't exist
            /// - The ticket is opened in the UI, but hasn't been loaded include all its items yet.
            /// The code calling this was relying on all items being loaded, so its important we return null in this case so it can
            /// load the remaining items.
            /// </remarks>
            public PatientThreadPatientTicket TryGetFullyLoadedTicket(PatientIdentity id, TicketIdentity ticketIdentity)
            {
                var patientTicket = _TryGetModelForIdentity(id)?.PatientThread?.GetPatientTicket(ticketIdentity);
                if (patientTicket is null) return null;
                // A ticket that exists but is only partly loaded also returns null, so callers go
                // on to load the remaining items.
                if (!patientTicket.Ticket.IsTicketFullyLoaded) return null;

                return patientTicket;
            }

            /// <summary>
            /// Gets the patient by their Server ID
            /// </summary>
            public PatientThreadPatient GetPatientByServerId(string serverId)
            {
                var perOrg = _TryGetPatientModelByServerId(serverId);
                return perOrg?.PatientThread?.Patient;
            }

            public PatientThreadPatient GetUnmatchedPatient()
            {
                return _GetPatientThreadModel(PatientKey.UnmatchedPatientKey)?.PatientThread?.Patient;
            }

            public PatientThread GetPatientThread(PatientKey patient) => _GetPatientThreadModel(patient)?.PatientThread;
            
            public PatientThreadPatientTicket GetPatientTicket(PatientTicketIdentity identity) => _GetPatientTicket(identity.PatientKey, identity.TicketIdentity);
            public PatientThreadPatientTicket GetPatientTicket(PatientKey patient, TicketIdentity ticketIdentity) => _GetPatientTicket(patient, ticketIdentity);

            public PatientThreadTicket GetTicket(PatientTicketIdentity identity) => _GetPatientTicket(identity.PatientKey, identity.TicketIdentity)?.Ticket;
            private PatientThreadPatientTicket _GetPatientTicket(PatientKey patient, TicketIdentity ticketIdentity)
            {
                var patientThread = _GetPatientThreadModel(patient)?.PatientThread;
                var ticket = patientThread?.GetTicket(ticketIdentity);

                // A null ticket also covers a missing patient thread, so patientThread is non-null
                // whenever the constructor below runs.
                if (ticket == null) return null;
                return new PatientThreadPatientTicket(patientThread.Patient, ticket);
            }

            public IObservable<PatientKey> GetObservablePatientKeyForTicket(TicketIdentity identity)
            {
                // Emits only once the ticket has a patient mapping, and again only when that
                // patient changes.
                return _subjectTicketToPatientMap.GetObservable().Select(x => x.TryGet(identity, null))
                    .WhereNotNull()
                    .DistinctUntilChangedSafe();
            }

            #region Folder Tracking

            public IObservable<ImmutableDictionary<PatientThreadFolderIdentity, FolderLoadState>> GetObservableLoadedFolders()
            {
                return _subjectLoadedFolders.GetObservable();
            }

            // We don't track patient changes so we can change this to track continuation token on thread
            private readonly LatestValueObservable<ImmutableDictionary<PatientThreadFolderIdentity, FolderLoadState>> _subjectLoadedFolders = 
                LatestValueObservable.CreateObjectEquality(ImmutableDictionary.Create<PatientThreadFolderIdentity, FolderLoadState>());

            public FolderLoadState GetFolderState(PatientThreadFolderIdentity folderIdentity)
            {
                return _subjectLoadedFolders.LatestValue.TryGet(folderIdentity, null);
            }

            public bool ItemAppearsIsInAnyLoadedFolder(PatientThreadTicketItem item)
            {
                // Stale folders are ignored, so an item only counts as visible when it sits in a
                // folder whose contents are current.
                return _subjectLoadedFolders.LatestValue
                    .Where(x => x.Value.IsLatest)
                    .Any(x => TicketUnreadHelpers.AppearsInFolder(item, item.Item, x.Key));
            }

            public bool ItemAppearsInUnmatchedPatientThread(PatientThreadTicketItem item)
            {
                var patientModel = _subjectThreadState.LatestValue.TryGet(PatientKey.UnmatchedPatientKey, null);
                if (patientModel is null)
                {
                    return false;
                }

                return patientModel.PatientThread.Tickets.Any(x => item.Identity.EqualsSafe(x.Identity));
            }

            public ImmutableHashSet<string> GetUnreadNoteServerIds(ImmutableArray<PatientThreadFolder> folders)
            {
                // Only folders that show notifications are considered; an item is counted once
                // even when it is unread in several folders, since the result is a set of server
                // ids.
                var folds = folders.FilterToImmutableList(x => x.ShouldShowNotification());
                return _subjectThreadState.LatestValue.Values
                    .SelectMany(x => x.PatientThread.Tickets)
                    .SelectMany(tick => tick.Items.Where(item => folds.Any(f => TicketUnreadHelpers.ItemShowsUnreadInFolder(tick, item, f))))
                    .ToImmutableHashSet(x => x.ServerId);
            }

            #endregion

            #region Thread Observables

            /// <summary>
            /// Provides a fire and forget observable that tracks the patient threads
            /// Used to replace the _ObserveThreadTicketChanges within PatientThreadReceiversAndInterfaceBridge
            /// that was used to fire PatientThreadsChanged event on the return of threads
            /// </summary>
            public IObservable<T> GetObservablePatientThreads<T>(Func<ImmutableDictionary<PatientKey, PatientThreadModel>, T> fnMap)
            {
                // StartWith makes every subscriber get the current state at once; after that,
                // bursts of changes are sampled so subscribers are re-evaluated at most once per
                // sample period.
                return
                    _threadModelChanges
                        .SafeObservable()
                        .Sample(PatientThreadServiceTimeConstants.ItemChangeSample, _schedulerProvider.ThreadPool)
                        .StartWith(Unit.Instance)
                        .Select(_ => fnMap(_subjectThreadState.LatestValue));
            }

            /// <summary>
            /// Now provide a stream that emits exactly once on the cadence of our throttling for this specific patientKey
            /// This is used for the Thread Ticket Processor when calling `LoadPatientThreads` we need a way of determining
            /// that the thread has updated once less based on the items arriving changes
            /// </summary>
            /// <remarks>
            /// This way we avoid polluting the '_threadModelChanges' with individual thread ucpates causing all subscribers
            /// to be invoked each throttling. This way we can uimit the scope of the inner updates to just this consumer
            /// </remarks>
            public IObservable<PatientThread> GetThrottledObservablePatientThread(PatientKey patientKey)
            {
                var model = _GetPatientThreadModel(patientKey);

                // An unknown patient key gives an empty observable that completes at once, so
                // subscribers get no thread values.
                if (model is null)
                {
                    Log.Error("Could not get observable thread for: {patientId}", patientKey.GetLogId());
                    return Observable.Empty<PatientThread>();
                }

                // The throttle is applied per thread here so that single-thread updates do not go
                // through the shared change stream.
                return model.GetThrottledThreadItemObservable(true, PatientThreadServiceTimeConstants.ThreadItemThrottle,
                    _schedulerProvider.ThreadPool);
            }

            #endregion

            /// <summary>
            /// Change Handler - used to wrap state update operations and notify consumers in thread using observables
            /// where consumers simply want to know that any of the models have changed and aren't interested in specific
            /// details. This notifies subscribers that the list could have changed and for any active subsctiptions to re-evaluate
            /// based on latest values
            /// </summary>
            public PatientThreadModelChangeHandler ChangeHandler =>
                new PatientThreadModelChangeHandler(() => _threadModelChanges.TickUnit());

            public void MarkModelStale()
            {
                // Threads are marked stale in place, while folders are rebuilt into a new map so
                // the folder observable emits once with all changes.
                _subjectThreadState.LatestValue.Values.ForEach(x => x.UpdateFromExisting(p => p.MarkStale()));
                _subjectLoadedFolders.UpdateFromExisting(map => map.Aggregate(map,
                    (agg, x) => x.Value.IsLatest
                        ? agg.SetItem(x.Key, x.Value.AsStale())
                        : agg));
            }

            #region Thread Model Tracking

            // We want to keep the thread endpoint simple at the moment, we will just keep track of
            // what has begun loading
            private readonly LatestValueObservable<ImmutableDictionary<PatientKey, PatientThreadModel>> _subjectThreadState;

            // Keep track of the most recent updates to a model across for any given ticket
            private readonly LatestValueObservable<ImmutableDictionary<TicketIdentity, PatientKey>> _subjectTicketToPatientMap;

            // We need a way of tracking that the thread contents has changed as they stream it it - so on any given model we
            // just need to know that its updated to emit (debounced and single emit)
            private readonly DisposeSafeSubject<Unit> _threadModelChanges = DisposeSafe.CreateSubject<Unit>();

            #endregion
        }
    }
}
