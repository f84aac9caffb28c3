/*
 * Queues demographics requests per patient and workspace, runs each through
 * IPatientDemographicsService, and publishes every outcome on a fetch stream. Requests enter
 * through RegisterPatientDemographicsRequest and are combined with the clinical system's open
 * state and the current organisation. They are then filtered by workspace match and a per-patient
 * failure count before the fetch-and-push runs on the thread-pool scheduler. _attemptTracker holds
 * consecutive failures per patient; after two, that patient is skipped until the subscription is
 * disposed, which clears the tracker. After each attempt the handler waits 30 seconds through
 * ISystemCalls.TaskDelay.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class PatientDemographicsSyncService : IPatientDemographicsSyncService
    {
        public PatientDemographicsSyncService(
            ISchedulerProvider schedulerProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IPatientDemographicsService patientDemographicsService)
        {
            _clinicalSystemProvider = clinicalSystemProvider;
            _identityProvider = identityProvider;
            _schedulerProvider = schedulerProvider;
            _systemCalls = systemCalls;
            _patientDemographicsService = patientDemographicsService;

            _Initialise();
        }

        /// <summary>
        /// The old subjects and subscription are captured first, replaced with fresh ones, and only
        /// then disposed, so the fields never point at disposed objects. Disposing the old
        /// subscription also clears _attemptTracker through BindOnDispose.
        /// </summary>
        public void Reset()
        {
            var disposable = _subjectPatientDemographicsRequest
                .Combine(_subjectPatientDemographicsFetch, _disposable);

            _Initialise();

            disposable.Dispose();
        }

        /// <summary>
        /// Disposes the subscription before the subjects it reads from and publishes to.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
            _subjectPatientDemographicsFetch.Dispose();
            _subjectPatientDemographicsRequest.Dispose();
        }

        /// <summary>
        /// The tuple order is (workspaceId, patientId); _BuildMissingDemographicSyncObservable
        /// reads the workspace back through Item1.
        /// </summary>
        public void RegisterPatientDemographicsRequest(int workspaceId, PatientIdentity patientId) =>
            _subjectPatientDemographicsRequest.SafeOnNext((workspaceId, patientId));

        public IObservable<WrappedResult<MaterialisedPatientDemographics>> ObservePatientDemographicsFetch() =>
            _subjectPatientDemographicsFetch.SafeObservable();

        /// <summary>
        /// Called from the constructor and from Reset; the subscription is built last because it
        /// reads from the request subject and publishes to the fetch subject.
        /// </summary>
        private void _Initialise()
        {
            _subjectPatientDemographicsRequest = DisposeSafe.CreateSubject<(int, PatientIdentity)>();
            _subjectPatientDemographicsFetch = DisposeSafe.CreateSubject<WrappedResult<MaterialisedPatientDemographics>>();
            _disposable = _CreateDemographicsSyncSubscription();
        }

        /// <summary>
        /// Disposal clears _attemptTracker through BindOnDispose, so after a Reset every patient
        /// starts with zero failures. Each emitted request is checked, then pushed, then followed
        /// by the 30-second delay.
        /// </summary>
        private IDisposable _CreateDemographicsSyncSubscription() =>
            _BuildMissingDemographicSyncObservable()
                .BindOnDispose(() => _attemptTracker.Clear())
                .SubscribeAsync(_schedulerProvider.ThreadPool, async x =>
                {
                    if (!_CanSyncDemographics(x.patientId, x.workspaceId, x.currentWorkspaceId))
                    {
                        return;
                    }

                    await _HandleDemographicsPush(x.patientId, x.workspaceId);
                    await _systemCalls.TaskDelay(_patientDemographicLookupsThrottle);
                });

        /// <summary>
        /// Closed states are filtered out rather than combined, so nothing is emitted until the
        /// clinical system has reported open at least once. CombineLatest also re-emits the last
        /// request whenever the organisation changes, and the workspace check then judges it
        /// against the new organisation.
        /// </summary>
        private IObservable<(PatientIdentity patientId, int workspaceId, int? currentWorkspaceId)> _BuildMissingDemographicSyncObservable()
        {
            return _clinicalSystemProvider.ObserveOpenState()
                    .Where(isOpen => isOpen)
                    .CombineLatest(_subjectPatientDemographicsRequest.SafeObservable(),
                        _identityProvider.GetObservableOrganisation(true),
                        (isOpen, request, orgId) => (patientId: request.patientId, workspaceId: request.Item1,
                            currentWorkspaceId: orgId.ValviRelId));
        }

        private bool _CanSyncDemographics(
            PatientIdentity patientId,
            int workspaceId,
            int? currentWorkspaceId)
        {
            // The && short-circuits, so the fail limit is checked, and a tracker entry created,
            // only for requests in the current workspace.
            return _IsValidWorkspace(workspaceId, currentWorkspaceId) && _IsLessThanFetchLimit(patientId);
        }

        private bool _IsValidWorkspace(int workspaceId, int? currentWorkspaceId)
        {
            // A null current workspace never equals an int, so requests are rejected while no
            // organisation id is set.
            if (workspaceId != currentWorkspaceId)
            {
                Log.Warning(
                    "Queuing demographics request for wrong workspace RequestWorkspace: {requestWorkspaceId} CurrentWorkspace: {currentWorkspaceId}",
                    workspaceId, currentWorkspaceId);
                return false;
            }

            return true;
        }

        private bool _IsLessThanFetchLimit(PatientIdentity patientId)
        {
            // GetOrAdd gives a first-seen patient a zero count. Example: with _failLimit at 2,
            // counts 0 and 1 pass; at 2 a failure result is published and the request is skipped.
            var attempted = _attemptTracker.GetOrAdd(patientId, _ => 0);

            if (attempted >= _failLimit)
            {
                _subjectPatientDemographicsFetch.SafeOnNext(
                    WrappedResult.Fail<MaterialisedPatientDemographics>(
                        $"Not fetching patient demographics for patientId due to {_failLimit} failed attempts", null));
                return false;
            }

            return true;
        }

        private async Task _HandleDemographicsPush(PatientIdentity patientId, int workspaceId)
        {
            var demographics = await _patientDemographicsService.FetchDemographicsAndPushToServer(workspaceId, patientId);
            var isFail = demographics == null;

            if (isFail)
            {
                // AddOrUpdate starts a missing patient at 1 and otherwise increments, so repeated
                // failures build up toward _failLimit.
                _attemptTracker.AddOrUpdate(patientId, 1, (id, count) => count + 1);

                _subjectPatientDemographicsFetch.SafeOnNext(
                    WrappedResult.Fail<MaterialisedPatientDemographics>("Failed to fetch patient demographics"));

                return;
            }

            // A success resets the count to zero, so only consecutive failures count toward the
            // limit.
            _attemptTracker[patientId] = 0;
            _subjectPatientDemographicsFetch.SafeOnNext(
                WrappedResult.Create(demographics));
        }

        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        private readonly IIdentityProvider _identityProvider;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPatientDemographicsService _patientDemographicsService;
        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// Keyed with PatientIdentity.EqualityComparer, so equal identities from separate requests
        /// share one counter.
        /// </summary>
        private readonly ConcurrentDictionary<PatientIdentity, int> _attemptTracker =
            new ConcurrentDictionary<PatientIdentity, int>(PatientIdentity.EqualityComparer);

        private DisposeSafeSubject<(int workspaceId, PatientIdentity patientId)> _subjectPatientDemographicsRequest;

        private DisposeSafeSubject<WrappedResult<MaterialisedPatientDemographics>>
            _subjectPatientDemographicsFetch;

        private IDisposable _disposable;
        private const int _failLimit = 2;

        /// <summary>
        /// Awaited after every request that passes the checks, whether the push succeeded or not.
        /// </summary>
        private static readonly TimeSpan _patientDemographicLookupsThrottle = TimeSpan.FromSeconds(30);
    }
}
