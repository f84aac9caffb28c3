/*
 * Decides whether a vaccination behaviour-change prompt should show for a patient, and keeps
 * patient demographics in step between the principal clinical system, each organisation's
 * TicketsModel and the server. Demographics go from the patient provider into the model through
 * _GetDemographicsForIdAndUpdatePatient. They then reach the server through
 * _TryPushDemographicsToServer, which records a successful push on the model. _LazyHubInitialise
 * wires up push-hub subscriptions, the typing and thread-active triggers and a periodic sweep of
 * stale users, and returns one disposable that tears all of them down. Shared state lives in the
 * data model and in the trigger and tracker objects these subscriptions use.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.Shared;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared.MedicalRecord;
using Serilog;
using UserApprovalStatus = valviRel.Shared.DTO.OrganisationUserApprovalStatus;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// Compared by exact, case-sensitive string equality, both when checking that the template
        /// exists and when fetching it.
        /// </summary>
        private const string _vaccineTemplateTitle = "Shingles vaccination invitation";
        /// <summary>
        /// Searched for in consultation free text after that text is lower-cased, so the note's
        /// casing does not affect the match.
        /// </summary>
        private const string _vaccineInviteContentMatch = "shingles vaccin";
        /// <summary>
        /// These six codes are compared by exact string equality in _ContainsVaccineInvite. A
        /// consultation counts only if one of its codes equals one of them and its free text also
        /// contains the match phrase.
        /// </summary>
        private const string _shconCod = "999013931000230102";
        private const string _shdecCod = "999013891000230109";
        private const string _shvacgpCod = "999014051000230109";
        private const string _shvacgp1Cod = "999025811000230107";
        private const string _shvacgp2Cod = "999025851000230106";
        private const string _shvacohpCod = "999014091000230104";

        /// <summary>
        /// Holds a TicketsModel per organisation; demographic updates and push markers are written
        /// back through it.
        /// </summary>
        private readonly PatientThreadDataModel _dataModel;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IOrganisationClientPush _pushClient;
        private readonly IPatientThreadMethodsConnected _hubConnectedMethods;
        private readonly IIdentityProvider _identityProvider;
        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly IApiClient _apiClient;
        private readonly IReadAppSettings _appSettings;
        private readonly IWorkflowStateHelper _workflowStateHelper;
        private readonly IMedicalCodeProvider _medicalCodeProvider;
        private readonly ILocalPersistence _localPersistence;
        private readonly IUriOpenerService _uriOpenerService;
        /// <summary>
        /// A Lazy creates its disposable only when its Value is first accessed.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyRunOnce;
        private readonly Lazy<IDisposable> _lazySubjectPatientThreadSummary;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IWriteToRecordTracker _writeToRecordTracker;
        private readonly IOrganisationMembershipProvider _organisationMembershipProvider;
        private readonly IWriteToRecordOrchestrator _writeToRecordOrchestrator;
        private readonly IPatientThreadWriteToRecordOrchestrator _patientThreadWriteToRecordOrchestrator;
        private readonly IPushUpdatesLogger _pushUpdatesLogger;

        /// <summary>
        /// Returns a single NoShow unless the spring-board or control feature is on and the
        /// principal system is SystmOne. Control-group users get Control once the organisation
        /// template is found, with no invite check. Other users get NoShow whenever the thread
        /// holds a recent invite. The stream emits nothing until the template check yields a value.
        /// </summary>
        public IObservable<BehaviourChangeState> GetObservableBehaviourChangeState(PatientKey patientKey)
        {
            var noShow = Observable.Return(BehaviourChangeState.NoShow);

            var isBehaviourChangeSpringBoardTestOn = _appSettings.IsFeatureEnabled(FeatureName.BehaviourChangeSpringBoard);
            var isControlGroup = _appSettings.IsFeatureEnabled(FeatureName.ControlUserGroup);
            if ((!isBehaviourChangeSpringBoardTestOn && !isControlGroup) ||
                _clinicalSystemProvider.DetectPrincipalSystemType() != PrincipalSystemType.SystmOne)
            {
                return noShow;
            }

            // An invite is recent only if created strictly after this instant. For example, if now
            // is 15 March, only items created after 15 February count.
            var datum = _systemCalls.DateTimeNow.AddMonths(-1);

            // With no tickets model for the current organisation there is no thread to inspect, so
            // the prompt stays hidden.
            var ticketsModel = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetObservableBehaviourChangeState));
            if (ticketsModel == null)
            {
                return noShow;
            }

            // The local function closes over datum, so the one-month window is fixed when this
            // method runs and is not recomputed for later thread updates.
            bool _HasRecentVaccineInvite(PatientThread patientThread)
            {
                if (patientThread == null)
                {
                    return false;
                }

                var consultations = patientThread.AllTicketItems.Where(x => x.CreatedAt > datum);
                return _ContainsVaccineInvite(consultations.OfType<ConsultationItem>().ToImmutableArray());
            }

            // Checks the current thread snapshot synchronously, so a known invite returns NoShow
            // without subscribing to any stream.
            var thread = ticketsModel.GetPatientThread(patientKey);
            if (_HasRecentVaccineInvite(thread))
            {
                return noShow;
            }

            // StartWith(false) gives CombineLatest a first value, so the result does not wait for
            // a throttled thread update. DistinctUntilChangedSafe suppresses repeats of the same
            // answer.
            var hadInviteObservable = ticketsModel.GetThrottledObservablePatientThread(patientKey)
                .Select(x => _HasRecentVaccineInvite(x))
                .DistinctUntilChangedSafe()
                .StartWith(false);

            // Any emits true at the first template list that contains a matching organisation
            // template. It emits false only if the source completes without one. Take(1) then ends
            // the stream after that single value.
            var templatesExist = _messageTemplateService
                .GetObservableCustomMessageTemplates()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Any(temps => temps.Any(x => x.Source == MessageTemplateSource.Organisation
                                                          && x.Title == _vaccineTemplateTitle))
                .Take(1);

            var mainObservable = templatesExist
                .Select(mr => mr ? BehaviourChangeState.Control : BehaviourChangeState.NoShow);

            // The control group sees the template-based state whether or not an invite has been
            // sent.
            if (isControlGroup)
            {
                return mainObservable;
            }

            // A true invite flag overrides the result to NoShow. For example, if the template
            // exists and there is no invite, the result is Control; when an invite then appears in
            // the thread, it becomes NoShow.
            return hadInviteObservable.CombineLatest(mainObservable,
                (hadInvite, mr) => hadInvite ? BehaviourChangeState.NoShow : mr);
        }

        /// <summary>
        /// Synchronous form of the template lookup. Returns null when no organisation template has
        /// the exact title; otherwise it converts the first match.
        /// </summary>
        public MessageTemplate GetBehaviourChangeMessageTemplate()
        {
            var template = _messageTemplateService.GetCustomMessageTemplates()
                .FirstOrDefault(x => x.Source == MessageTemplateSource.Organisation
                                     && x.Title == _vaccineTemplateTitle);
            return template == null ? null : template.ToEntities();
        }

        /// <summary>
        /// True only when one consultation both carries a listed code and has free text containing
        /// the phrase. A coded item without the phrase, or the phrase without a listed code, does
        /// not count.
        /// </summary>
        private static bool _ContainsVaccineInvite(ImmutableArray<ConsultationItem> items) =>
            items
                .Where(x => x.CodedTerm != null &&
                            x.CodedTerm.Codes.Any(c =>
                                c.Code == _shconCod ||
                                c.Code == _shdecCod ||
                                c.Code == _shvacgpCod ||
                                c.Code == _shvacgp1Cod ||
                                c.Code == _shvacgp2Cod ||
                                c.Code == _shvacohpCod))
                .Any(x => x.FreeText.ToLowerSafe().ContainsSafe(_vaccineInviteContentMatch));

        /// <summary>
        /// Attempts to get demographics from the patient details returned by the server
        /// </summary>
        public static IPatientDemographicsBasic TryGetDemographicsFromServerData(PatientIdentity patientIdentity,
            PatientThreadPatientDetails threadPatient)
        {
            // Server data is rejected when it was never refreshed, has no date of birth, or has
            // names that serialise the same as NameData.Empty. Any one of these returns null, so
            // no partial demographics are built.
            if (threadPatient.DemographicsLastRefreshed == null
                || threadPatient.DateOfBirth == null
                || JSONHelpers.SerializeAreSame(
                    NameData.CreateFromServer(threadPatient.Names),
                    NameData.Empty)
            )
            {
                return null;
            }

            // If the server's gender string does not parse, Gender.Unknown is used.
            return PatientDemographicsBasic.FromServerDemographics(
                patientIdentity,
                NameData.CreateFromServer(threadPatient.Names),
                threadPatient.DateOfBirth?.DateTime,
                threadPatient.Gender.TryParseWithDefault(Gender.Unknown));
        }

        /// <summary>
        /// Fetches from the principal system only when neither a server refresh nor source
        /// demographics exist; otherwise the patient is returned unchanged. After a fetch it pushes
        /// the new demographics. It then re-reads the thread so the caller gets the model's updated
        /// patient, falling back to the original if the thread is gone.
        /// </summary>
        private async Task<PatientThreadPatient> _TryUpdateDemographicsFromPrincipalSystemIfMissing(
            TicketsModel ticketsModel, PatientThreadPatient patient)
        {
            if (patient == null ||
                patient.ServerDemographicsLastRefreshed.HasValue ||
                patient.SourceDemographics != null)
            {
                return patient;
            }

            var patientKey = patient.Key;
            var demographics = await _GetDemographicsForIdAndUpdatePatient(ticketsModel, patientKey);
            if (demographics != null)
            {
                // The thread is looked up again after the model update instead of reusing an
                // earlier snapshot.
                await _TryPushDemographicsToServer(ticketsModel.GetPatientThread(patientKey),
                    () => Task.FromResult((IPatientDemographicsBasic) demographics));
            }

            return ticketsModel.GetPatientThread(patientKey)?.Patient ?? patient;
        }

        /// <summary>
        /// Stale when no server refresh time is recorded, or when that time plus
        /// LookupStaleDemographicsAfter is at or before now. A result that lands exactly on now
        /// counts as stale.
        /// </summary>
        private bool _ArePatientDemographicsStale(PatientThreadPatient ptp)
        {
            if (ptp.ServerDemographicsLastRefreshed.HasValue)
            {
                return ptp.ServerDemographicsLastRefreshed.Value
                           .Add(PatientThreadServiceTimeConstants.LookupStaleDemographicsAfter) <=
                       _systemCalls.DateTimeOffsetNow;
            }

            return true;
        }

        /// <summary>
        /// Attempts to push demographics to the server
        /// </summary>
        private async Task<PushDemographicsState> _TryPushDemographicsToServer(PatientThread thread,
            Func<Task<IPatientDemographicsBasic>> fnGetDemographicsAsync,
            bool checkIfThreadHasActiveContentBeforePush = true)
        {
            var patient = thread?.Patient;
            // Returns NoAction for a missing or unmatched patient, a patient whose demographics
            // were already pushed, demographics that are not yet stale, or a user whose
            // organisation approval status is not Approved.
            if (patient == null ||
                patient.PatientIdentity.IsUnmatched() ||
                patient.HavePushedDemographics ||
                !_ArePatientDemographicsStale(patient) ||
                GetCurrentOrganisationUserApprovalStatus() != UserApprovalStatus.Approved)
            {
                return PushDemographicsState.NoAction;
            }
            
            // By default the push goes ahead only if at least one thread item reports
            // ShouldPushDemographics. The typing path passes false to skip this check.
            if (checkIfThreadHasActiveContentBeforePush)
            {
                var userFinishedTyping = thread.AllTicketItems
                    .None(x => x.ShouldPushDemographics());
                if (userFinishedTyping)
                {
                    return PushDemographicsState.NoAction;
                }
            }

            // A missing org id is logged and reported as a failure before the delegate runs, so no
            // demographic lookup is done.
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                Log.Error("Patient Thread: Unset OrgId when updating patient");
                return PushDemographicsState.UpdateFailed;
            }

            // Get demographics
            var demographics = await fnGetDemographicsAsync();
            // A null from the delegate, such as source demographics that were never loaded on the
            // typing path, is reported as UpdateFailed rather than NoAction.
            if (demographics == null)
            {
                return PushDemographicsState.UpdateFailed;
            }

            // Make server call
            var patientExternalIdentity = patient.PatientIdentity.ToPatientExternalIdentityDto();
            var request = _BuildUpdatePatientsRequest(orgId, patientExternalIdentity, demographics);
            var wasSuccess = await _InvokeOnApiClient(x =>
                    ApiClientResponseHandler.PatientThreadUpdatePatientWithResponse(x, request));

            // Only a successful call records the push time on the organisation's tickets model. A
            // failure leaves the model unchanged.
            if (wasSuccess)
            {
                _dataModel.GetTicketsModel(orgId)
                    .WithPushedDemographics(patient.Key, _systemCalls.DateTimeOffsetNow);
            }

            return wasSuccess
                ? PushDemographicsState.UpdateSucces
                : PushDemographicsState.UpdateFailed;
        }

        private async Task<IPatientDemographics> _GetDemographicsForIdAndUpdatePatient(
            TicketsModel ticketsModel, PatientKey patientKey)
        {
            var patientIdentity = patientKey.PatientIdentity;
            // Unmatched identities are turned away before any provider call is made.
            if (patientIdentity.IsUnmatched())
            {
                Log.Error("Patient Thread: Cannot get demographics for unmatched patient");
                return null;
            }

            // The provider task is awaited with .Result inside PerformSafe, on a task started
            // through TaskRun. PerformSafe is given the message and the Error level to use.
            var demographics = await _systemCalls.TaskRun(() => 
                PerformSafe.Perform(() =>
                    _patientProvider.GetPatientDemographics(patientIdentity)?.Result,
                    "Could not load Demographics", Serilog.Events.LogEventLevel.Error));

            if (demographics == null)
            {
                Log.Information("Patient Thread: Could not load demographics for: {identifiers}",
                    patientIdentity.AllIdentitiesDisplay());
                return null;
            }

            // The combined identity is what the model stores under patientKey and what the method
            // returns.
            var demographicsWithCombinedIdentity =
                demographics.TryUpcastWithCombinedIdentity(patientIdentity);
            
            ticketsModel.UpdatePatientDemographics(
                patientKey,
                demographicsWithCombinedIdentity.PatientIdentity,
                demographicsWithCombinedIdentity);
            return demographicsWithCombinedIdentity;
        }

        /// <summary>
        /// Uses the same TaskRun and PerformSafe pattern as the demographics lookup. A null record
        /// is logged at Information level and still returned.
        /// </summary>
        private Task<IConsentRecord> _GetConsentRecordAsync(PatientIdentity identity) =>
            _systemCalls.TaskRun(() =>
            {
                var record = PerformSafe.Perform(() =>
                        _patientProvider.GetConsentRecord(identity)?.Result,
                    "Could not load Medical Record", Serilog.Events.LogEventLevel.Error);

                if (record == null)
                {
                    Log.Information("Patient Thread: Could not get SmsConsent record for patient: {identifiers}",
                        identity.AllIdentitiesDisplay());
                }

                return record;
            });

        private IDisposable _LazyHubInitialise(IUserActivityService userActivityService)
        {
            // Each connection state also sets the membership provider's online flag; only Open
            // counts as online.
            var subConnection = _pushClient.GetObservableConnectionState(true)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Subscribe(x =>
                {
                    _organisationMembershipProvider.SetIsOnline(x == HubConnectionState.Open);

                    _trackers.ConnectionState.Update(x);
                });

            // HubRestartParams.PatientThreadSummary selects the parameters for this routine.
            var subRestartRoutine = _pushClient.CreateAutoRestartRoutine(HubRestartParams.PatientThreadSummary);

            var subTyping = _BuildTypingObservable();
            var subThreadActive = _BuildThreadActiveObservable();
            var subActiveUsersCheck = _BuildActiveUsersCheck();
            var subPatientChanged = _BuildPatientChangeMarkModelObservable();
            var subMissingDemographics = _BuildMissingDemographicSyncFromSelectedPatientsObservable();
            var subIsUserActive = userActivityService
                .GetObservableUserIsActiveStatus(false)
                .SubscribeAsync(_schedulerProvider.ThreadPool, _OnIsUserActiveChanged);
            var subOnHubOpen = _BuildOnConnectionOpenSubscription();

            // Each push stream is subscribed with its handler and a label naming the stream.
            // Handlers that need awaited work use the async variant.
            var subOnNexts = new CompositeDisposable
            {
                _SubscribeToPushAsync(_pushClient.GetObservableMachineStatusChanges(),
                    _OnPushUserStatusChange, "UserStatusChange"),
                _SubscribeToPushAsync(_pushClient.GetObservablePatientThreadItems(),
                    _OnPushedSignalRUpdates, "ThreadItem"),
                _SubscribeToPush(_pushClient.GetObservablePatientThreadTyping(),
                    _OnPushPatientThreadTyping, "PatientThreadTyping"),
                _SubscribeToPush(_pushClient.GetObservableThreadActive(),
                    _OnPushThreadActive, "ThreadActive"),
                _SubscribeToPush(_pushClient.GetObservableUserGroupChanged(),
                    _OnPushUserGroupChanged, "UserGroupChanged"),
                _SubscribeToPushAsync(_pushClient.GetObservableHubReconnectDataInbox(),
                    _OnHubReconnectDataPushInbox, "ReconnectedDataInbox"),
            };

            // The hub is initialised only after every subscription above exists, so they are all
            // in place before it starts.
            var disposeInitialise = _pushClient.InitialiseHub();

            // Disposes the hub initialisation first, then each subscription created above.
            return Disposable.Create(() =>
            {
                disposeInitialise.Dispose();
                subConnection.Dispose();
                subRestartRoutine.Dispose();
                subTyping.Dispose();
                subThreadActive.Dispose();
                subActiveUsersCheck.Dispose();
                subPatientChanged.Dispose();
                subMissingDemographics.Dispose();
                subIsUserActive.Dispose();
                subOnHubOpen.Dispose();
                subOnNexts.Dispose();
            });

        }

        /// <summary>
        /// Makes two subscriptions on the same typing trigger. One samples bursts at
        /// SendTypingSample intervals to send typing notices. The other pushes source demographics
        /// for each distinct org and thread pair, skipping the active-content check.
        /// </summary>
        private IDisposable _BuildTypingObservable()
        {
            var sub1_typing = _triggers.Typing.SafeObservable()
                .Select(x => new { orgId = x.Item1, pti = x.Item2 })
                .TypingSample(PatientThreadServiceTimeConstants.SendTypingSample, _schedulerProvider.ThreadPool)
                .SubscribeAsync(_schedulerProvider.ThreadPool, x => _OnUserTypingSample(x.orgId, x.pti));

            var sub2_typingDemographics = _triggers.Typing.SafeObservable()
                .DistinctUntilChangedSafe()    
                .SubscribeAsync(_schedulerProvider.ThreadPool, async pair =>
                {
                    // The thread is found by the pair's org and patient key. If the thread has
                    // gone since the trigger fired, the handler returns without doing anything.
                    var thread = _dataModel.GetTicketsModel(pair.Item1).GetPatientThread(pair.Item2.PatientKey);
                    if (thread == null)
                    {
                        return;
                    }

                    await _TryPushDemographicsToServer(thread,
                        () => Task.FromResult(thread.Patient.SourceDemographics), false);
                });
            
            // Both typing subscriptions are disposed together through the combined handle.
            return sub1_typing.Combine(sub2_typingDemographics);
        }

        private IDisposable _BuildThreadActiveObservable()
        {
            // Each thread-active trigger passes its org and item to _OnThreadActiveSend on the
            // thread pool.
            var sub1_threadActive = _triggers.ThreadActive.SafeObservable()
                .SubscribeAsync(_schedulerProvider.ThreadPool, x => _OnThreadActiveSend(x.Item1, x.Item2));
            return sub1_threadActive;
        }

        private IDisposable _BuildActiveUsersCheck()
        {
            // Because the sweep runs once a minute, removal of a stale user can lag the 20-minute
            // threshold by up to one further minute.
            return Observable.Interval(TimeSpan.FromMinutes(1), _schedulerProvider.ThreadPool)
                .Subscribe(_ =>
                {
                    var considerInactiveAfterTimeSpan = TimeSpan.FromMinutes(20);
                    _RemoveActiveThreadUsersWhoAreStaleBy(considerInactiveAfterTimeSpan);
                });
        }
    }
}
