/*
 * Connects to a push hub at the "/push/hub" route and turns the server's callbacks into 21
 * observable streams, one subject field per stream. It also offers a few calls that send
 * connection status, typing and thread-activity messages back to the hub. When given a new
 * connection, _NewHubCreateSubscriptions binds each server callback to its subject. The public
 * getters hand that subject out through _ToSafeObservable, which reads an optional delay from app
 * settings for each pushed item and can hold the item back before subscribers see it.
 * _GetDisposables returns the same subjects to the base class as its disposables.
 */
using valviRel.Appointment.PublicDto;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Enums;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Messages;
using valviRel.ServiceLayer.Messages.AlertMessages;
using System.Linq;
using System.Web;
using valviRel.Desktop.Shared;
using valviRel.Shared.DTO.Network;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>
    /// One instance serves both interfaces, so the code that listens for pushes and the code that
    /// sends typing or status messages share the same connection handling inherited from HubClient.
    /// </summary>
    public class OrganisationClient : HubClient, IOrganisationClient, IOrganisationClientPush
    {
        /// <summary>
        /// Read once for every pushed item inside _ToSafeObservable, not once at construction, so
        /// whatever delay the settings object returns at that moment is the one applied.
        /// </summary>
        private readonly IReadAppSettings _appSettings;
        /// <summary>
        /// Each subject from here to _featureUsageChanges must appear in three places: its getter,
        /// the binding list in _NewHubCreateSubscriptions and the list in _GetDisposables. A
        /// subject left out of the binding list never receives a push, and one left out of the
        /// disposal list is not returned to the base class. Unit carries no payload, so a
        /// disconnect request is a bare signal.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _requestDisconnectChanges = DisposeSafe.CreateSubject<Unit>();
        private readonly DisposeSafeSubject<OrganisationChange> _organisationEntityChanges = DisposeSafe.CreateSubject<OrganisationChange>();
        private readonly DisposeSafeSubject<MachineConnectedStatus> _machineStatusChanges = DisposeSafe.CreateSubject<MachineConnectedStatus>();
        private readonly DisposeSafeSubject<PatientThreadItemUpdate> _patientThreadItems = DisposeSafe.CreateSubject<PatientThreadItemUpdate>();
        private readonly DisposeSafeSubject<NoteTypingReceive> _patientThreadTyping = DisposeSafe.CreateSubject<NoteTypingReceive>();
        private readonly DisposeSafeSubject<ThreadActiveReceive> _threadActiveReceive = DisposeSafe.CreateSubject<ThreadActiveReceive>();
        private readonly DisposeSafeSubject<PatientThreadUserGroupChanged> _userGroupChanged = DisposeSafe.CreateSubject<PatientThreadUserGroupChanged>();
        private readonly DisposeSafeSubject<PatientDemographicsSyncWork> _patientDemographicWorkToDo = DisposeSafe.CreateSubject<PatientDemographicsSyncWork>();
        /// <summary>
        /// Fed by the NotifyRecordAccessWorkAvailable callback, not a callback named after record
        /// views.
        /// </summary>
        private readonly DisposeSafeSubject<PatientRecordViewWorkAvailable> _recordViewWorkToDo = DisposeSafe.CreateSubject<PatientRecordViewWorkAvailable>();
        private readonly DisposeSafeSubject<WriteToRecordWorkAvailable> _writeToRecordWorkToDo = DisposeSafe.CreateSubject<WriteToRecordWorkAvailable>();
        private readonly DisposeSafeSubject<FetchDemographicsWorkAvailable> _fetchDemographicsWorkToDo = DisposeSafe.CreateSubject<FetchDemographicsWorkAvailable>();
        private readonly DisposeSafeSubject<AppointmentBookWorkAvailable> _appointmentBookWorkToDo = DisposeSafe.CreateSubject<AppointmentBookWorkAvailable>();
        private readonly DisposeSafeSubject<AppointmentCancelWorkAvailable> _appointmentCancelWorkToDo = DisposeSafe.CreateSubject<AppointmentCancelWorkAvailable>();
        /// <summary>
        /// Bound to NotifyBookableAppointmentBookWorkAvailable and exposed by
        /// GetObservableBookableAppointmentBookWorkAvailable, so a search for the payload name
        /// SelfBookScrapeWorkAvailable finds neither the callback nor the getter.
        /// </summary>
        private readonly DisposeSafeSubject<SelfBookScrapeWorkAvailable> _bookableScrapeBookWorkToDo = DisposeSafe.CreateSubject<SelfBookScrapeWorkAvailable>();
        /// <summary>
        /// Bound to NotifyAppointmentPatientBookingWorkAvailable and exposed by
        /// GetObservableSelfBookPatientBookingWorkAvailable.
        /// </summary>
        private readonly DisposeSafeSubject<SelfBookPatientBookingWorkAvailable> _appointmentPatientBookingWorkToDo = DisposeSafe.CreateSubject<SelfBookPatientBookingWorkAvailable>();
        /// <summary>
        /// These four subjects are fed by the OnLatestHubConnect callbacks for settings, content
        /// version, users and inbox.
        /// </summary>
        private readonly DisposeSafeSubject<HubReconnectDataSettings> _reconnectDataSettings = DisposeSafe.CreateSubject<HubReconnectDataSettings>();
        private readonly DisposeSafeSubject<HubReconnectDataContentVersion> _reconnectDataContentVersion = DisposeSafe.CreateSubject<HubReconnectDataContentVersion>();
        private readonly DisposeSafeSubject<HubReconnectDataUsers> _reconnectDataUsers = DisposeSafe.CreateSubject<HubReconnectDataUsers>();
        private readonly DisposeSafeSubject<HubReconnectDataInbox> _reconnectDataInbox = DisposeSafe.CreateSubject<HubReconnectDataInbox>();
        /// <summary>
        /// Fed by the OnEmailItemChanged callback and exposed by GetObservableConversationChanges.
        /// </summary>
        private readonly DisposeSafeSubject<ConversationUpdate> _conversationUpdates = DisposeSafe.CreateSubject<ConversationUpdate>();
        private readonly DisposeSafeSubject<FeatureUsageRemaining> _featureUsageChanges = DisposeSafe.CreateSubject<FeatureUsageRemaining>();
        /// <summary>
        /// Every dependency except the settings reader is passed straight to HubClient. This class
        /// keeps only appSettings, for the push delay.
        /// </summary>
        public OrganisationClient(
            ISchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            ICookieStore cookieStore,
            IApiConstants apiConstants,
            IHubConnectionFactory hubConnectionFactory,
            IIdentityProvider identityProvider,
            ILocalPersistence localPersistence,
            IReadAppSettings appSettings
            ) : base(
                schedulerProvider,
                systemCalls,
                cookieStore,
                apiConstants,
                hubConnectionFactory,
                identityProvider,
                localPersistence
            )
        {
            _appSettings = appSettings;
        }


        /// <summary>
        /// Each getter builds a new wrapped observable on every call instead of returning the
        /// subject itself. Callers therefore get only the read side, and every subscription goes
        /// through the delay logic.
        /// </summary>
        public IObservable<Unit> GetObservableRequestedDisconnect()
        {
            return _ToSafeObservable(_requestDisconnectChanges);
        }

        public IObservable<OrganisationChange> GetObservableOrganisationChanges()
        {
            return _ToSafeObservable(_organisationEntityChanges);
        }


        public IObservable<MachineConnectedStatus> GetObservableMachineStatusChanges()
        {
            return _ToSafeObservable(_machineStatusChanges);
        }

        public IObservable<PatientThreadItemUpdate> GetObservablePatientThreadItems()
        {
            return _ToSafeObservable(_patientThreadItems);
        }

        public IObservable<NoteTypingReceive> GetObservablePatientThreadTyping()
        {
            return _ToSafeObservable(_patientThreadTyping);
        }

        public IObservable<ThreadActiveReceive> GetObservableThreadActive()
        {
            return _ToSafeObservable(_threadActiveReceive);
        }

        public IObservable<PatientThreadUserGroupChanged> GetObservableUserGroupChanged()
        {
            return _ToSafeObservable(_userGroupChanged);
        }

        public IObservable<PatientDemographicsSyncWork> GetObservablePatientDemographicWorkToDo()
        {
            return _ToSafeObservable(_patientDemographicWorkToDo);
        }

        public IObservable<PatientRecordViewWorkAvailable> GetObservableRecordViewWorkAvailable()
        {
            return _ToSafeObservable(_recordViewWorkToDo);
        }
        public IObservable<WriteToRecordWorkAvailable> GetObservableWriteToRecordWorkAvailable()
        {
            return _ToSafeObservable(_writeToRecordWorkToDo);
        }
        public IObservable<FetchDemographicsWorkAvailable> GetObservableFetchDemographicsWorkAvailable()
        {
            return _ToSafeObservable(_fetchDemographicsWorkToDo);
        }
        public IObservable<AppointmentBookWorkAvailable> GetObservableAppointmentBookWorkAvailable()
        {
            return _ToSafeObservable(_appointmentBookWorkToDo);
        }
        public IObservable<AppointmentCancelWorkAvailable> GetObservableAppointmentCancelWorkAvailable()
        {
            return _ToSafeObservable(_appointmentCancelWorkToDo);
        }
        public IObservable<SelfBookScrapeWorkAvailable> GetObservableBookableAppointmentBookWorkAvailable()
        {
            return _ToSafeObservable(_bookableScrapeBookWorkToDo);
        }
        public IObservable<SelfBookPatientBookingWorkAvailable> GetObservableSelfBookPatientBookingWorkAvailable()
        {
            return _ToSafeObservable(_appointmentPatientBookingWorkToDo);
        }
        public IObservable<HubReconnectDataSettings> GetObservableHubReconnectDataSettings()
        {
            return _ToSafeObservable(_reconnectDataSettings);
        }
        public IObservable<HubReconnectDataContentVersion> GetObservableHubReconnectDataContentVersion()
        {
            return _ToSafeObservable(_reconnectDataContentVersion);
        }
        public IObservable<HubReconnectDataUsers> GetObservableHubReconnectDataUsers()
        {
            return _ToSafeObservable(_reconnectDataUsers);
        }
        public IObservable<HubReconnectDataInbox> GetObservableHubReconnectDataInbox()
        {
            return _ToSafeObservable(_reconnectDataInbox);
        }
        public IObservable<ConversationUpdate> GetObservableConversationChanges()
        {
            return _ToSafeObservable(_conversationUpdates);
        }
        public IObservable<FeatureUsageRemaining> GetObservableFeatureUsageRemaining()
        {
            return _ToSafeObservable(_featureUsageChanges);
        }
        /// <summary>
        /// Each send method invokes the hub method whose name is the string literal, so that string
        /// must match the server's method name exactly. Renaming the C# method changes only the
        /// nameof argument, not the hub method called. The task carries the bool produced by
        /// _PerformInvokeSafe.
        /// </summary>
        public Task<bool> OnConnectedInfo(ConnectedInfo info)
        {
            return _PerformInvokeSafe(hc => hc.InvokeAsync<bool>("OnConnectedInfo", info), nameof(OnConnectedInfo));
        }
        
        public Task<bool> ConnectedStatus(ConnectedStatus status)
        {
            return _PerformInvokeSafe(hc => hc.InvokeAsync<bool>("ConnectedStatus", status), nameof(ConnectedStatus));
        }

        public Task<bool> SendTyping(NoteTypingSend typing)
        {
            return _PerformInvokeSafe(hc => hc.InvokeAsync<bool>("SendTyping", typing), nameof(SendTyping));
        }

        public Task<bool> SendThreadActive(ThreadActiveSend threadActive)
        {
            return _PerformInvokeSafe(hc => hc.InvokeAsync<bool>("SendThreadActive", threadActive), nameof(SendThreadActive));
        }

        /// <summary>
        /// Unlike the other send methods, this one returns void and drops the task from
        /// _PerformInvokeSafe. The caller cannot await the registration or read its bool result.
        /// </summary>
        public void RegisterForReconnectPush(ReconnectPushRequest reconnectPushRequest)
        {
            _PerformInvokeSafe(hc => hc.InvokeAsync<bool>("RegisterForReconnectPush", reconnectPushRequest), nameof(RegisterForReconnectPush));
        }

        /// <summary>
        /// The route for this hub is returned unchanged to the base class.
        /// </summary>
        protected override string _GetHubRoute()
        {
            return "/push/hub";
        }

        /// <summary>
        /// Nothing is done on disconnect. The subjects live as long as the client, so existing
        /// subscribers keep their subscriptions across reconnects and receive pushes again once
        /// _NewHubCreateSubscriptions binds the subjects to the next connection.
        /// </summary>
        protected override Task _MarkDisconnected(IHubConnection snap)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each entry links one member of the client callback interface to the subject that
        /// receives the values the server sends through it. RequestClientDisconnect needs no type
        /// argument because its subject carries Unit. These handles belong to the connection passed
        /// in, while the subjects stay with the client.
        /// </summary>
        protected override System.Collections.Immutable.ImmutableArray<IDisposable> _NewHubCreateSubscriptions(IHubConnection connection)
        {
            return new IDisposable[] {
                connection.BindOnInterface(c=>c.RequestClientDisconnect,_requestDisconnectChanges),
                connection.BindOnInterface<OrganisationChange>(c=>c.OrganisationEntityChanged,_organisationEntityChanges),
                connection.BindOnInterface<MachineConnectedStatus>(c=>c.OnMachineChangeStatus,_machineStatusChanges),
                connection.BindOnInterface<PatientThreadItemUpdate>(c=>c.OnPatientThreadItemChanged,_patientThreadItems),
                connection.BindOnInterface<NoteTypingReceive>(c=>c.OnPatientThreadNoteTyping,_patientThreadTyping),
                connection.BindOnInterface<ThreadActiveReceive>(c=>c.OnThreadActive,_threadActiveReceive),
                connection.BindOnInterface<PatientThreadUserGroupChanged>(c=>c.OnUserGroupChanged,_userGroupChanged),
                connection.BindOnInterface<PatientDemographicsSyncWork>(c=>c.PatientDemographicWorkRequested,_patientDemographicWorkToDo),
                connection.BindOnInterface<PatientRecordViewWorkAvailable>(c=>c.NotifyRecordAccessWorkAvailable,_recordViewWorkToDo),
                connection.BindOnInterface<WriteToRecordWorkAvailable>(c=>c.NotifyWriteToRecordWorkAvailable,_writeToRecordWorkToDo),
                connection.BindOnInterface<FetchDemographicsWorkAvailable>(c=>c.NotifyFetchDemographicsWorkAvailable,_fetchDemographicsWorkToDo),
                connection.BindOnInterface<AppointmentBookWorkAvailable>(c=>c.NotifyAppointmentBookWorkAvailable,_appointmentBookWorkToDo),
                connection.BindOnInterface<AppointmentCancelWorkAvailable>(c=>c.NotifyAppointmentCancelWorkAvailable,_appointmentCancelWorkToDo),
                connection.BindOnInterface<SelfBookScrapeWorkAvailable>(c=>c.NotifyBookableAppointmentBookWorkAvailable,_bookableScrapeBookWorkToDo),
                connection.BindOnInterface<SelfBookPatientBookingWorkAvailable>(c=>c.NotifyAppointmentPatientBookingWorkAvailable,_appointmentPatientBookingWorkToDo),
                connection.BindOnInterface<HubReconnectDataSettings>(c => c.OnLatestHubConnectSettings, _reconnectDataSettings),
                connection.BindOnInterface<HubReconnectDataContentVersion>(c => c.OnLatestHubConnectContentVersion, _reconnectDataContentVersion),
                connection.BindOnInterface<HubReconnectDataUsers>(c => c.OnLatestHubConnectUsers, _reconnectDataUsers),
                connection.BindOnInterface<HubReconnectDataInbox>(c => c.OnLatestHubConnectInbox, _reconnectDataInbox),
                connection.BindOnInterface<ConversationUpdate>(c => c.OnEmailItemChanged, _conversationUpdates),
                connection.BindOnInterface<FeatureUsageRemaining>(c => c.NotifyFeatureUsageRemainingCount, _featureUsageChanges)
            }.ToImmutableArray();
        }

        /// <summary>
        /// Only the subjects are returned here, because the per-connection bindings come back
        /// separately from _NewHubCreateSubscriptions. These disposables follow the client's
        /// lifetime rather than that of any one connection.
        /// </summary>
        protected override System.Collections.Immutable.ImmutableArray<IDisposable> _GetDisposables()
        {
            return new IDisposable[]
            {
                _requestDisconnectChanges,
                _organisationEntityChanges,
                _machineStatusChanges,
                _patientThreadItems,
                _patientThreadTyping,
                _threadActiveReceive,
                _userGroupChanged,
                _patientDemographicWorkToDo,
                _recordViewWorkToDo,
                _writeToRecordWorkToDo,
                _fetchDemographicsWorkToDo,
                _appointmentBookWorkToDo,
                _appointmentCancelWorkToDo,
                _bookableScrapeBookWorkToDo,
                _appointmentPatientBookingWorkToDo,
                _reconnectDataSettings,
                _reconnectDataContentVersion,
                _reconnectDataUsers,
                _reconnectDataInbox,
                _conversationUpdates,
                _featureUsageChanges
            }.ToImmutableArray();
        }

        /// <summary>
        /// Wraps a subject so that each item either passes through at once or is re-emitted after
        /// the configured delay. SelectMany merges the per-item streams without keeping arrival
        /// order. For example, say the delay drops from 2 s to 100 ms between item A at t=0 and
        /// item B at t=0.5 s. B is then emitted at 0.6 s and A at 2 s.
        /// </summary>
        private IObservable<T> _ToSafeObservable<T>(DisposeSafeSubject<T> subject)
        {
            return subject.SafeObservable().SelectMany(x =>
            {
                // The setting is read inside the lambda, so it is read again for every item rather
                // than once per subscription.
                var delay = _appSettings.ArtificialSignalRPushDelay;

                // An unset value, zero or a negative span all mean no delay. The item is then
                // emitted straight away on the thread that pushed it into the subject.
                if (delay == null || delay <= TimeSpan.Zero)
                    return Observable.Return(x);

                // With a delay of 500 ms, an item pushed at t=0 reaches subscribers at t=0.5 s on
                // the thread-pool scheduler rather than on the pushing thread. Subscribers that
                // need a particular thread must switch to it themselves.
                return Observable.Timer(delay.Value, _schedulerProvider.ThreadPool).Select(_ => x);
            });
        }
    }
}
