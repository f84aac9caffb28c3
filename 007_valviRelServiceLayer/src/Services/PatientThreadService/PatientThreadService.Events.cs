/*
 * Keeps patient-thread state in step with the clinical system and the server hub by wiring
 * observables and event handlers. Selection and demographics streams drive the demographics shown
 * on the thread summary. Selected patients whose stored demographics are stale get a limited
 * number of server push attempts. Connection events load the initial summary and unread items,
 * typing and active-thread signals go to the hub only while the connection is open, and feature
 * flags and the current patient are exposed as de-duplicated streams.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Authentication;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService
        : IDisposable,
            IPatientThreadService,
            IExternalEmailService
    {
        /// <summary>
        /// Returns the subscription, so the caller decides how long demographics keep flowing to
        /// the thread summary; disposing it stops updates.
        /// </summary>
        private IDisposable _BuildPatientChangeMarkModelObservable()
        {
            // CombineLatest emits nothing until both the selection and the demographics streams
            // have produced a value, then re-emits on a change to either. Each pair is handled on
            // the thread pool.
            var patientDemographics = _clinicalSystemProvider
                .GetObservablePatientSelection(true)
                .CombineLatest(
                    _clinicalSystemProvider
                        .GetObservablePatientDemographics(true)
                        .Select(x => x?.Result),
                    (ps, patDemog) => new { ps, patDemog }
                )
                .ObserveOn(_schedulerProvider.ThreadPool);
            return patientDemographics.Subscribe(
                data =>
                {
                    _OnPatientDemographicsChange(data.ps, data.patDemog);
                }
            );
        }

        /// <summary>
        /// Finds selected, loaded patients whose thread holds stale demographics and asks the
        /// server to refresh them while the clinical system is open.
        /// </summary>
        private IDisposable _BuildMissingDemographicSyncFromSelectedPatientsObservable()
        {
            // Failure counts per patient key, shared across all emissions of this one
            // subscription.
            var attemptTracker = new ConcurrentDictionary<PatientKey, int>();
            // Selections are only acted on while the clinical system reports it is open; a close
            // makes later emissions drop out until it reopens.
            var missingDemographicsObservable =
                _clinicalSystemProvider.ObserveOpenState().CombineLatest(
                        _triggers.PatientSelectedAndLoaded.SafeObservable(),
                        (isOpen, patKey) => (isOpen, patKey)
                    )
                    .Where(x => x.isOpen)
                    .Select(x => x.patKey)
                    .Where(patKeyPair =>
                    {
                        // Item1 is the organisation used to pick the tickets model, and Item2 is
                        // the patient key.
                        var patientKey = patKeyPair.Item2;
                        var thread =
                            _dataModel.GetTicketsModel(patKeyPair.Item1)
                                .GetPatientThread(patientKey);
                        // Patients with no thread in that model, unmatched identities and threads
                        // whose demographics are not stale are all filtered out here.
                        return thread != null
                               && !patientKey.PatientIdentity.IsUnmatched()
                               && _ArePatientDemographicsStale(thread.Patient);
                    })
                    .Distinct();

            return missingDemographicsObservable
                .SubscribeAsync(_schedulerProvider.ThreadPool, async patKeyPair =>
                {
                    var patKey = patKeyPair.Item2;
                    // First sight of a key records zero attempts. After two failed pushes (0 to 1,
                    // then 1 to 2) later emissions for that key return here without calling the
                    // server.
                    var attemptCount = attemptTracker.GetOrAdd(patKey, _ => 0);
                    if (attemptCount >= 2)
                    {
                        return;
                    }

                    var ticketsModel = _dataModel.GetTicketsModel(patKeyPair.Item1);
                    var thread = ticketsModel.GetPatientThread(patKey);
                    // The lambda fetches demographics for the key and updates the patient, and the
                    // push helper reports the outcome as a state.
                    var task = _TryPushDemographicsToServer(
                        thread,
                        async () => await _GetDemographicsForIdAndUpdatePatient(ticketsModel, patKey),
                        true);
                    var result = await task;
                    // Only a result other than UpdateSucces counts as a failed attempt; a success
                    // leaves the count unchanged.
                    if (result != PushDemographicsState.UpdateSucces)
                    {
                        attemptTracker[patKey] = ++attemptCount;
                    }

                    // Waits for the throttle period after every attempt that got this far,
                    // whatever its result.
                    await _systemCalls.TaskDelay(PatientThreadServiceTimeConstants.PatientDemographicLookupsThrottle);
                });
        }

        /// <summary>
        /// Loads the summary again when the model is still InitialEmpty or the tracked connection
        /// is not Open. The connected-info call is then sent only for the current organisation and
        /// only when push-connected is enabled.
        /// </summary>
        private async Task _OnConnectedLoadSummaryAndNotify(OrgId orgId, bool processCurrentOrgOnly)
        {
            if (_dataModel.GetSummaryModel(orgId).ModelInitialiseState == SummaryModelLoadState.InitialEmpty
                || _GetLatestConnectionState() != HubConnectionState.Open)
            {
                await _LoadInitialSummaryAndInitialUnreadItems(orgId, processCurrentOrgOnly);
            }

            if (!processCurrentOrgOnly)
            {
                return;
            }

            if (_IsPushConnectedEnabled())
            {
                await _hubConnectedMethods.OnConnectedInfo(
                    new ConnectedInfo
                    {
                        OrganisationId = orgId.Id,
                        MachineIdentifier = _systemCalls.GetMachineIdentifierSafe()
                    }
                );
            }
        }

        /// <summary>
        /// The caller name is filled in by the compiler and passed on for logging when the load is
        /// blocked.
        /// </summary>
        private async Task _LoadInitialSummaryAndInitialUnreadItems(OrgId orgId, bool processCurrentOrgOnly, [CallerMemberName] string caller = null)
        {
            // The timer starts before the summary fetch and is handed to the unread-items step, so
            // the tracked time covers both stages.
            var eventTimer = _patientThreadTracker.TrackFetchedInitialSummary(_systemCalls.NewStopwatch());

            var model = _dataModel.GetPerOrgModel(orgId);
            // Unread items are fetched only after the summary step reports success.
            if (!await _FetchInitialSummaryAndLoadOnModel(model, processCurrentOrgOnly, caller))
            {
                return;
            }

            await _FetchInitialUnreadItemsAndLoadOnModel(model, eventTimer);
        }

        /// <summary>
        /// Returns false without fetching when the user's organisation status is not Approved, or
        /// when the identity now points at another organisation and only the current one is being
        /// processed. Otherwise it returns the first item of the summary model's load result.
        /// </summary>
        private async Task<bool> _FetchInitialSummaryAndLoadOnModel(PerOrgModel model, bool processCurrentOrgOnly, string caller)
        {
            var identity = _identityProvider.GetOrganisationStatus();
            if (identity.Status != OrganisationUserApprovalStatus.Approved
                && identity.Status != OrganisationUserApprovalStatus.Approved)
            {
                Log.Information("Patient Thread: blocked Load Summary - unexpected OrgUser status: {status}. {caller}", identity, caller);
                return false;
            }

            if (identity.OrgId != model.OrgId.Id && processCurrentOrgOnly)
            {
                Log.Information("Patient Thread: Skipping loading initial summary - orgId has changed");
                return false;
            }

            // The fetch runs inside PerformSummaryLoadOnModel, and its result is handled against
            // the model's OrgId.
            var summaryLoadResult = await model.SummaryModel.PerformSummaryLoadOnModel(
                async () => await _HandleInitialSummaryFetchResult(
                    await _FetchInitialSummary(model),
                    model.OrgId
                )
            );
            return summaryLoadResult.Item1;
        }

        /// <summary>
        /// The activity flag is recorded first, and the status broadcast is skipped when there is
        /// no organisation id.
        /// </summary>
        private async Task _OnIsUserActiveChanged(bool isActive)
        {
            _trackers.UserIsActive.Update(isActive);
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return;
            }

            await _BroadcastCurrentStatus(orgId);
        }

        /// <summary>
        /// Clears the summary demographics when nothing is selected or when the demographics belong
        /// to a different patient. Because the two streams are combined, an emission can pair a new
        /// selection with the previous patient's demographics.
        /// </summary>
        private void _OnPatientDemographicsChange(WrappedResult<PatientSelection> currentPatient, IPatientDemographicsBasic demographics)
        {
            var cPair = currentPatient?.Result?.PatientIdentity;
            if (cPair == null)
            {
                _UpdatePatientDemographicsOnPatientThreadSummary(null);
                return;
            }

            var identifiedSamePatient = demographics != null && demographics.PatientIdentity.IdentifiesSamePatient(cPair);
            if (identifiedSamePatient)
            {
                _UpdatePatientDemographicsOnPatientThreadSummary(demographics);
            }
            else
            {
                _UpdatePatientDemographicsOnPatientThreadSummary(null);
            }
        }

        /// <summary>
        /// Returns false without contacting the hub for local threads, for tickets with no DTO
        /// form, or when the connection is not Open. Otherwise it returns whether the hub call
        /// succeeded.
        /// </summary>
        private async Task<bool> _OnUserTypingSample(OrgId orgId, PatientTicketIdentity identity)
        {
            if (identity.IsLocal)
            {
                return false;
            }

            var threadIdDto = identity.TicketIdentity.ToTicketIdentityDto();
            if (threadIdDto == null)
            {
                return false;
            }

            var connectionState = _GetLatestConnectionState();
            if (connectionState != HubConnectionState.Open)
            {
                return false;
            }

            // Unmatched patients are sent with no patient id, so only the ticket identifies the
            // thread.
            var patientId = identity.PatientIdentity.IsUnmatched()
                ? null
                : new PatientThreadPatientId
                {
                    ValviRelId = identity.PatientKey.ServerId,
                    PatientExternalIdentity = identity.PatientIdentity.ToPatientExternalIdentityDto()
                };
            var methodCallSucceeded = await _hubConnectedMethods.SendTyping(
                new NoteTypingSend
                {
                    OrganisationId = orgId.Id,
                    Patient = patientId,
                    TicketIdentity = threadIdDto
                }
            );
            return methodCallSucceeded;
        }

        /// <summary>
        /// Unlike typing, a null identity is allowed and is sent with both patient and ticket set
        /// to null. The feature flag is checked first, before the connection.
        /// </summary>
        private async Task<bool> _OnThreadActiveSend(OrgId orgId, PatientTicketIdentity identity)
        {
            if (!_IsMultiuserCollaborationEnabled())
            {
                return false;
            }

            if (identity != null && identity.IsLocal)
            {
                return false;
            }

            var connectionState = _GetLatestConnectionState();
            if (connectionState != HubConnectionState.Open)
            {
                return false;
            }

            Valvirel.Ticket.PublicDto.TicketIdentity threadIdDto = null;
            if (identity != null)
            {
                threadIdDto = identity.TicketIdentity.ToTicketIdentityDto();
                if (threadIdDto == null)
                {
                    return false;
                }
            }

            // Patient stays null both for a null identity and for an unmatched one.
            var patientId = identity == null || identity.PatientIdentity.IsUnmatched()
                ? null
                : new PatientThreadPatientId
                {
                    ValviRelId = identity.PatientKey.ServerId,
                    PatientExternalIdentity = identity.PatientIdentity.ToPatientExternalIdentityDto()
                };
            var methodCallSucceeded = await _hubConnectedMethods.SendThreadActive(
                new ThreadActiveSend
                {
                    OrganisationId = orgId.Id,
                    Patient = patientId,
                    TicketIdentity = threadIdDto
                }
            );
            return methodCallSucceeded;
        }

        /// <summary>
        /// Example: with staleAfter of five minutes and a scheduler time of 10:00, oldestAllowed is
        /// 9:55. Active times before that are dropped, and threads left with no active times are
        /// removed from the array.
        /// </summary>
        private void _RemoveActiveThreadUsersWhoAreStaleBy(TimeSpan staleAfter)
        {
            var oldestAllowed = _schedulerProvider.ThreadPool.Now.DateTime.SubtractSafe(staleAfter);
            _triggers.ActiveThreadChanges.UpdateFromExisting(activeThreads =>
                activeThreads.Select(thread => thread.FilterToAfterDatum(oldestAllowed))
                    .FilterToImmutableArray(thread => thread.AnyActiveTimes)
            );
        }

        /// <summary>
        /// Recomputed on every settings change, and always false until features have loaded from
        /// the server. Repeated values are suppressed.
        /// </summary>
        private IObservable<bool> _GetObservableIsPatientThreadAddNoteEnabled()
        {
            return _appSettings
                .GetObservableChanges()
                .Select(_ =>
                    _appSettings.FeaturesHaveLoadedFromServer
                    && _IsPatientThreadAddNoteWithTagsEnabled())
                .DistinctUntilChangedSafe();
        }

        private IObservable<bool> _GetObservableIsExternalEmailEnabled()
        {
            return _appSettings
                .GetObservableChanges()
                .Select(_ =>
                    _appSettings.FeaturesHaveLoadedFromServer
                    && _IsExternalEmailEnabled())
                .DistinctUntilChangedSafe();
        }

        /// <summary>
        /// Emits (false, null) first so subscribers have a value before any lookup finishes. Each
        /// later emission is (true, patient), where patient is null when no patient is selected.
        /// </summary>
        private IObservable<(bool, PatientThreadPatient)> _GetObservableCurrentPatientAndCreatePatientThreadIfMissing(PerOrgModel model)
        {
            return model.SummaryModel
                .GetObservableCurrentPatient()
                .CombineLatest(
                    _identityProvider.GetObservableOrganisation(),
                    _dataModel.GetObservableSetCurrentUser(),
                    (cp, org, cu) => (cp?.PatientIdentity, org))
                .Where(x => x.org.ValviRelId.HasValue)
                .SelectAsync(async x =>
                    {
                        var patientThreadPatient = x.PatientIdentity is { } patientIdentity
                            ? await _GetOrCreatePatientThreadPatientFromPrincipalSystem(model.TicketsModel, patientIdentity)
                            : null;
                        return patientThreadPatient;
                    },
                    _schedulerProvider.ThreadPool
                )
                .Select(cp => (true, cp))
                .StartWith((false, null))
                .DistinctUntilChangedSafe();
        }

        /// <summary>
        /// Reads the tracker's latest value and does not wait for a connection change.
        /// </summary>
        private HubConnectionState _GetLatestConnectionState()
        {
            return _trackers.ConnectionState.LatestValue;
        }
    }
}
