/*
 * Feeds sync requests to a derived class's _ProcessSyncWork, but only while conditions line up.
 * Work comes from the derived stream and, optionally, from organisation status on each status
 * emission and on a 30-minute heartbeat when the hub has not stayed open. Each item is combined
 * with the current organisation status, clinical system readiness and app settings. An item passes
 * only if the user is approved, the organisation matches, the system is ready and the request is
 * younger than TimeoutForRequest.
 */
namespace valviRel.ServiceLayer.Services {
    using global::System.Collections.Immutable;
    using global::System.Reactive.Linq;
    using Domain;
    using Valvirel.Library.Extensions;
    using PrincipalSystemType = Domain.PrincipalSystemType;
    using HubClients;
    using Interfaces;
    using Shared.DTO;
    using Shared.Patient;

    public abstract class SyncServiceBase<TSyncWork> : ISyncServiceBase, IDisposable where TSyncWork : SyncWorkDto {
        private readonly IOrganisationClient _organisationClient;
        private readonly ISchedulerProvider _schedulerProvider;
        protected readonly IClinicalSystemProvider _clinicalSystemProvider;
        protected readonly IPatientSyncAuditor _auditor;
        protected readonly IApiClient _apiClient;
        protected readonly ISystemCalls _systemCalls;

        private readonly IIdentityProvider _identityProvider;
        private readonly IReadAppSettings _appSettings;
        /// <summary>
        /// Holds the pipeline subscription; StartListeningForWorkToDo creates it, so constructing
        /// the service starts no work.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyInitialise;

        protected SyncServiceBase(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor
        ) {
            _organisationClient = organisationClient;
            _schedulerProvider = schedulerProvider;
            _apiClient = apiClient;
            _clinicalSystemProvider = clinicalSystemProvider;
            _identityProvider = identityProvider;
            _appSettings = appSettings;
            _auditor = auditor;
            _systemCalls = systemCalls;
            _lazyInitialise = LazyHelper.Create(_PerformInitialise);
        }

        /// <summary>
        /// When true, each approved organisation status from the identity provider, including the
        /// first, is turned into work via CreateSyncWork.
        /// </summary>
        protected virtual bool AttemptInitialWorkFetch { get; } = true;
        /// <summary>
        /// When true, each 30-minute tick that passes the heartbeat filter re-reads the
        /// organisation status to build work.
        /// </summary>
        protected virtual bool AttemptRoutineWorkFetchIfHubDown { get; } = true;

        protected abstract TSyncWork CreateSyncWork(OrganisationStatus status);
        protected abstract TimeSpan TimeoutForRequest { get; }

        protected abstract IObservable<TSyncWork> GetObservableWork(IOrganisationClient organisationClient);
        protected abstract bool SyncDtoValid(TSyncWork dto);

        protected abstract Task _ProcessSyncWork(OrganisationData orgData, TSyncWork work);

        private IDisposable _PerformInitialise() {
            var observableOrganisationId = _identityProvider.GetObservableOrganisationStatus();

            // The null org id filter ensures ValviRelOrgId has a value when it is read in the
            // final Select, and the request time stamped there feeds the timeout check below.
            var observableTriggerSyncAndSource = GetObservableWork(_organisationClient)
                .Where(x => x.ValviRelOrgId != null && SyncDtoValid(x))
                .Merge((AttemptInitialWorkFetch ? observableOrganisationId : Observable.Empty<OrganisationStatus>()).Merge(
                    AttemptRoutineWorkFetchIfHubDown ? _organisationClient.TickOnHeartbeatIfHubNotRemainedOpen(Observable.Interval(TimeSpan.FromMinutes(30), _schedulerProvider.ThreadPool).Select(_ => Unit.Instance)).Select(_ => _identityProvider.GetOrganisationStatus()) : Observable.Empty<OrganisationStatus>()
                    //Subsequent requests if the hub has been down for longer than 30 mins
                ).Where(x => x.OrgId != null && x.Status == OrganisationUserApprovalStatus.Approved).Select(CreateSyncWork).WhereNotNull())
                .Select(x => new { orgId = x.ValviRelOrgId!.Value, workDto = x, workRequestedAt = _systemCalls.DateTimeNow });;

            // Ready means the stage is CompletedSuccess or BeginPatientPoll and the organisation
            // has a local system connection; a null organisation counts as not ready.
            var clinSystemReady = _clinicalSystemProvider.ObserveExistingInitialise(true)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(stage => stage is InitialisationStage.CompletedSuccess or InitialisationStage.BeginPatientPoll && (_clinicalSystemProvider.GetOrganisation().Result?.HasLocalSystemConnection ?? false))
                .DistinctUntilChanged();

            // CombineLatest waits until all four sources have emitted, then re-emits the latest
            // work whenever any source changes, so one item can be sent again. The age check
            // bounds this: with a 5-minute timeout, work requested 3 minutes before the system
            // becomes ready is processed, but at 6 minutes it is dropped. The mock filter passes
            // only when mocking is off or a team member mocks Altatec.
            return
                observableOrganisationId.CombineLatest(observableTriggerSyncAndSource, clinSystemReady, _appSettings.GetObservableChanges(), (orgData, work, ready, _) => new {
                        _appSettings.UseMockPrincipalSystem,
                        _appSettings.MockPrincipalSystem,
                        _appSettings.IsValviRelTeamMember,
                        workOrgId = work.orgId,
                        work.workDto,
                        work.workRequestedAt,
                        clinSystemReady = ready,
                        currentOrgId = orgData.OrgId,
                        orgData.Status,
                        nationalCode = orgData.NationalCode,
                        altatecCdb = orgData.AltatecCdb
                })
                .Where(x => !x.UseMockPrincipalSystem || (x.IsValviRelTeamMember && x.MockPrincipalSystem == PrincipalSystemType.Altatec)) //Support mocking ALTATEC only
                .Where(x => x.clinSystemReady && x.Status == OrganisationUserApprovalStatus.Approved && x.workOrgId == x.currentOrgId && _systemCalls.DateTimeNow - x.workRequestedAt < TimeoutForRequest)
                .SubscribeAsync(_schedulerProvider.ThreadPool, //Safe to run multiple instances at the same time - the request needs a RepositoryId per request and can only be accepted (so owned) by a single instance
                    x => _ProcessSyncWork(OrganisationData.Create(
                        x.workOrgId, x.nationalCode, x.altatecCdb, x.Status), x.workDto)
                );
        }

        public void StartListeningForWorkToDo() {
            _lazyInitialise.Evaluate();
        }

        /// <summary>
        /// Disposes the subscription only if it was created.
        /// </summary>
        public void Dispose() {
            _lazyInitialise.IfCreatedDo(x => x?.Dispose());
        }

        /// <summary>
        /// Blocks on the user and organisation lookups; a null user or organisation sends its
        /// fields as null.
        /// </summary>
        protected void SendAuditEvent(string auditEventType, bool success, string errorMessage) {
            var user = _clinicalSystemProvider.GetUser().Result;
            var org = _clinicalSystemProvider.GetOrganisation().Result;
            var systemType = _clinicalSystemProvider.DetectPrincipalSystemType();
            _auditor.SendPatientSyncAuditEvent(systemType.ToString(), org?.NationalCode, user?.DisplayName, user?.UniqueId, auditEventType, success, errorMessage);
        }

        /// <summary>
        /// Lists a patient's external id types one per line for logging; a null patient gives null.
        /// </summary>
        protected static string? _LogDescribeTypes(PatientIdentity? patientId) {
            return _LogDescribeTypes(patientId?.ToPatientExternalIdentityDto());
        }

        private static string? _LogDescribeTypes(PatientExternalIdentityDto? patient) {
            if (patient == null)
                return null;
            return patient!.PatientExternalIds?.Select(x => x?.Type.ToString()).ToJoinedWithNewline();
        }
    }
}
