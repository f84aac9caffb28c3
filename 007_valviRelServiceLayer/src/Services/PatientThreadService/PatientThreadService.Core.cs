using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.Services.ClinicianMessaging;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// The service's construction, its event streams and its disposal.
    /// </summary>
    public partial class PatientThreadService
    {
        private static readonly AnalyticsPatientThreadTracker _patientThreadTracker = DesktopAnalytics.Tracker.PatientThread();

        private readonly Triggers _triggers = new Triggers();
        private readonly Trackers _trackers = new Trackers();

        /// <summary>
        /// Events raised by the service's own calls and by the hub, which its subscriptions act on.
        /// </summary>
        private sealed class Triggers : IDisposable
        {
            public readonly DisposeSafeSubject<(OrgId, PatientTicketIdentity)> Typing = DisposeSafe.CreateSubject<(OrgId, PatientTicketIdentity)>();
            public readonly DisposeSafeSubject<(OrgId, PatientTicketIdentity)> ThreadActive = DisposeSafe.CreateSubject<(OrgId, PatientTicketIdentity)>();
            public readonly DisposeSafeSubject<(OrgId, PatientTicketIdentity, PatientThreadUser)> InboundTyping = DisposeSafe.CreateSubject<(OrgId, PatientTicketIdentity, PatientThreadUser)>();
            public readonly DisposeSafeSubject<(OrgId, PatientKey)> PatientSelectedAndLoaded = DisposeSafe.CreateSubject<(OrgId, PatientKey)>();
            public readonly DisposeSafeSubject<OrgId> UserGroupMembershipStale = DisposeSafe.CreateSubject<OrgId>();
            public readonly DisposeSafeSubject<Unit> EmailContactFetch = DisposeSafe.CreateSubject<Unit>();
            public readonly DisposeSafeSubject<Unit> EmailDirectoriesFetch = DisposeSafe.CreateSubject<Unit>();
            public readonly LatestValueObservable<ImmutableArray<ActiveThread>> ActiveThreadChanges =
                LatestValueObservable.CreateStructEquality(ImmutableArray<ActiveThread>.Empty);

            public void Dispose()
            {
                Typing.Dispose();
                ThreadActive.Dispose();
                InboundTyping.Dispose();
                PatientSelectedAndLoaded.Dispose();
                UserGroupMembershipStale.Dispose();
                EmailContactFetch.Dispose();
                EmailDirectoriesFetch.Dispose();
                ActiveThreadChanges.Dispose();
            }
        }

        /// <summary>
        /// The service's state that callers observe: hub connection, user activity, unread summary
        /// and notifications.
        /// </summary>
        private sealed class Trackers : IDisposable
        {
            public readonly LatestValueObservable<HubConnectionState> ConnectionState = LatestValueObservable.CreateStructEquality(HubConnectionState.Uninitialised);
            public readonly LatestValueObservable<bool> UserIsActive = LatestValueObservable.CreateStructEquality(true);
            public readonly LatestValueObservable<PatientThreadUnreadSummary> UnreadSummary = LatestValueObservable.CreateObjectEquality<PatientThreadUnreadSummary>(null);
            public readonly DisposeSafeSubject<PatientThreadNotification> Notifications = DisposeSafe.CreateSubject<PatientThreadNotification>();

            public void Dispose()
            {
                ConnectionState.Dispose();
                UserIsActive.Dispose();
                UnreadSummary.Dispose();
                Notifications.Dispose();
            }
        }

        public PatientThreadService(
            ISchedulerProvider schedulerProvider,
            IOrganisationClient organisationClient,
            IIdentityProvider identityProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            IPatientProvider patientProvider,
            ISystemCalls systemCalls,
            IApiClient apiClient,
            IReadAppSettings appSettings,
            IWorkflowStateHelper workflowStateHelper,
            IMedicalCodeProvider medicalCodeProvider,
            ILocalPersistence localPersistence,
            IUriOpenerService uriOpenerService,
            IMessageTemplateService messageTemplateService,
            IWriteToRecordTracker writeToRecordTracker,
            IOrganisationMembershipProvider organisationMembershipProvider,
            IWriteToRecordOrchestrator writeToRecordOrchestrator,
            IPatientThreadWriteToRecordOrchestrator patientThreadWriteToRecordOrchestrator,
            IPushUpdatesLogger pushUpdatesLogger,
            IUserActivityService userActivityService)
        {
            _schedulerProvider = schedulerProvider;
            _pushClient = organisationClient;
            _hubConnectedMethods = organisationClient;
            _identityProvider = identityProvider;
            _clinicalSystemProvider = clinicalSystemProvider;
            _patientProvider = patientProvider;
            _systemCalls = systemCalls;
            _apiClient = apiClient;
            _appSettings = appSettings;
            _workflowStateHelper = workflowStateHelper;
            _medicalCodeProvider = medicalCodeProvider;
            _localPersistence = localPersistence;
            _uriOpenerService = uriOpenerService;
            _messageTemplateService = messageTemplateService;
            _writeToRecordTracker = writeToRecordTracker;
            _organisationMembershipProvider = organisationMembershipProvider;
            _writeToRecordOrchestrator = writeToRecordOrchestrator;
            _patientThreadWriteToRecordOrchestrator = patientThreadWriteToRecordOrchestrator;
            _pushUpdatesLogger = pushUpdatesLogger;

            _dataModel = new PatientThreadDataModel(identityProvider, organisationMembershipProvider,
                orgId => new PerOrgModel(
                    orgId,
                    new SummaryModel(systemCalls),
                    new TicketsModel(schedulerProvider),
                    new ClinicianMessagingService(orgId, apiClient, identityProvider, organisationClient, localPersistence)));

            _lazyRunOnce = new Lazy<IDisposable>(() => _LazyHubInitialise(userActivityService));
            _lazySubjectPatientThreadSummary = new Lazy<IDisposable>(_BuildUnreadSummarySubscription);
        }

        /// <summary>
        /// Counts, for every org model, the unread notes in the folders that notify, each time the
        /// current org's threads or folders change.
        /// </summary>
        private IDisposable _BuildUnreadSummarySubscription()
            => _identityProvider.GetObservableOrganisation()
                .Where(x => x.ValviRelId.HasValue)
                .Select(x => _dataModel.GetPerOrgModel(OrgId.Create(x.ValviRelId.Value)))
                .Select(model => model.TicketsModel.GetObservablePatientThreads(_ => Unit.Instance)
                    .CombineLatest(model.SummaryModel.GetObservableFolders(), (_, __) => Unit.Instance))
                .Switch()
                .Subscribe(_ => _trackers.UnreadSummary.Update(new PatientThreadUnreadSummary(
                    _dataModel.AllModels.ToImmutableArray(m => new PatientThreadUnreadSummary.OrgUnread(
                        m.OrgId, m.TicketsModel.GetUnreadNoteServerIds(m.SummaryModel.GetFolders()).Count)))));

        public void Dispose()
        {
            _lazyRunOnce.IfCreatedDo(x => x.Dispose());
            _lazySubjectPatientThreadSummary.IfCreatedDo(x => x.Dispose());
            _dataModel.Dispose();
            _triggers.Dispose();
            _trackers.Dispose();
        }
    }
}
