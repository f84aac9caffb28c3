/*
 * Exposes session lifetime, feature-flag checks and query methods over the current organisation's
 * patient thread data. Most members first ask _dataModel for the tickets, summary or combined
 * model of the current org. When there is none, they return an empty result (a no-op disposable,
 * Observable.Empty, an empty array, null, false or FailEmpty) instead of throwing. Observables are
 * built with Rx from model streams, tracker streams and triggers. GetObservableTicket can also
 * reload a stale ticket from the server. A caller of BeginSession must dispose the returned value
 * to end the session.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.PatientThreadClients.Communication;
using valviRel.ServiceLayer.SignalRClient;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Conversational;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Domain;
using Serilog;
using Serilog.Events;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// Registers a session on the tickets model and starts a hub auto-restart routine for the
        /// lifetime of the returned disposable. Without a model it returns a no-op disposable, so
        /// callers can always dispose the result.
        /// </summary>
        public IDisposable BeginSession()
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(BeginSession));
            if (model == null)
                return EmptyDisposable.Instance;

            model.RegisterSession();
            var subTightRestartRoutine = _pushClient.CreateAutoRestartRoutine(HubRestartParams.PatientThreadOpen);
            // Disposal stops the restart routine first and then deregisters the session from the
            // same model instance captured at start.
            return System.Reactive.Disposables.Disposable.Create(() =>
                {
                    subTightRestartRoutine.Dispose();
                    model.DeRegisterSession();
                }
            );
        }
        
        public bool AddingNotesWithTagsIsEnabled() => _IsPatientThreadAddNoteWithTagsEnabled();

        /// <summary>
        /// Reports ticket creation from notes as enabled when either flag is on, so turning on note
        /// tags alone also enables it.
        /// </summary>
        public bool CreatingTicketsFromNotesIsEnabled() => _IsPatientThreadCreateTicketFromNoteEnabled() || _IsPatientThreadAddNoteWithTagsEnabled();

        public bool IsOutcomeRecordingEnabled() => _IsOutcomeRecordingEnabled();

        public PatientThreadUser GetCurrentUser() => _dataModel.CurrentUser;

        public Task<PatientIdentity> GetCurrentSystemPatient(bool canUseCachedValue)
        {
            // Ignores the Success flag that GetCurrentPatientSelection checks, and yields null
            // when the selection result carries no payload or no patient identity.
            return _systemCalls.TaskRun(() => _clinicalSystemProvider.GetPatientSelectionOnly(canUseCachedValue).Result?.PatientIdentity);
        }

        /// <summary>
        /// Resolution runs in order: a failed lookup gives FailEmpty; a selection without an
        /// identity is mapped as "not selected" (the selection may itself be null); a missing model
        /// gives FailEmpty; otherwise the patient is fetched or created, with FailEmpty if that
        /// yields null.
        /// </summary>
        public async Task<PatientThreadCurrentSelection> GetCurrentPatientSelection(bool canUseCachedValue)
        {
            var result = await _systemCalls.TaskRun(() => _clinicalSystemProvider.GetPatientSelectionOnly(canUseCachedValue));
            if(!result.Success)
                return PatientThreadCurrentSelection.FailEmpty;
            
            var selection = result.Result;
            var patientIdentity = selection?.PatientIdentity;
            if (patientIdentity == null)
                return _MapCurrentPatientNotSelected(selection);

            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetCurrentPatientSelection));
            if (model == null)
                return PatientThreadCurrentSelection.FailEmpty;
                
            var patient = await _GetOrCreatePatientThreadPatientFromPrincipalSystem(model, patientIdentity);
   
            return patient != null
                ? PatientThreadCurrentSelection.Create(patient)
                : PatientThreadCurrentSelection.FailEmpty;
        }

        public OrganisationUserApprovalStatus? GetCurrentOrganisationUserApprovalStatus() => _dataModel.CurrentUserOrganisationApprovalStatus;
        public ImmutableArray<Label> GetCurrentOrganisationLabels()
        {
            // A missing summary model or a null label result both collapse to an empty array.
            return _dataModel.GetSummaryModelForCurrentOrg(nameof(GetCurrentOrganisationLabels))
                ?.GetConversationLabels() ?? ImmutableArray<Label>.Empty;
        }

        public IObservable<PatientThreadContext> GetObservableContext()
        {
            var model = _dataModel.GetSummaryModelForCurrentOrg(nameof(GetObservableContext));
            // CombineLatest emits only after both the user-status and organisation streams have
            // produced a value, then again on every later value from either. If no user is flagged
            // as current, user and machine context are null. Without a model the observable
            // completes at once without emitting.
            return model?.GetObservableUserStatus()
                .CombineLatest(_identityProvider.GetObservableOrganisation(true), (users, org) =>
                {
                    var currentUser = users.FirstOrDefault(x => x.IsCurrentUser);
                    var user = currentUser?.User;

                    //careful when we deal with organisation as the IIdentityProvider is not thread safe.
                    var patientOrganisation = _MapOrganisation(org);
                    return new PatientThreadContext(patientOrganisation, user, currentUser?.MachineContext);
                }) ?? Observable.Empty<PatientThreadContext>();
        }

        public IObservable<PatientThreadHubConnectionStatus> GetObservablePatientThreadHubConnectionStatus()
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetObservablePatientThreadHubConnectionStatus));
            // Each time the folder map or the hub connection state changes, a new status is
            // produced from the latest value of both streams.
            return model?.GetObservableLoadedFolders()
                .CombineLatest(_trackers.ConnectionState.GetObservable(), (foldersLoading, hubConnection) =>
                {
                    // The loading flag is computed by applying None to each folder entry's
                    // HasEverLoaded.
                    var isAnyFolderLoading = foldersLoading.None(x => x.Value.HasEverLoaded);
                    return new PatientThreadHubConnectionStatus(hubConnection, isAnyFolderLoading);
                }) ?? Observable.Empty<PatientThreadHubConnectionStatus>();

            
        }
        
        /// <summary>
        /// Waits for the first LoadComplete or for the timeout, scheduled on the thread pool. The
        /// returned value is then read from ModelInitialiseState rather than from the awaited item,
        /// so it reflects the model's state after the wait.
        /// </summary>
        public async Task<bool> TryWaitForSummaryLoadAsync(TimeSpan timeout)
        {
            var summaryModel = _dataModel.GetSummaryModelForCurrentOrg(nameof(TryWaitForSummaryLoadAsync));
            if(summaryModel == null)
                return false;
            
            await summaryModel.GetObservableSummaryLoadState()
                .Where(x => x == SummaryModelLoadState.LoadComplete)
                .TakeFirstWithTimeout(timeout, _schedulerProvider.ThreadPool);
            return summaryModel.ModelInitialiseState == SummaryModelLoadState.LoadComplete;
        }
        
        public IObservable<PatientThreadUnreadSummary> GetObservablePatientThreadSummary()
        {
            //to avoid WSA alerting the Subject should be only created when thread observable is first observed, but in case it is not first event is fired.
            _lazySubjectPatientThreadSummary.Evaluate();
            // Callers receive the tracker's stream, not the lazily created subject.
            return _trackers.UnreadSummary.GetObservable();
        }

        public IObservable<PatientThreadNotification> GetObservableNotifications()
        {
            return _trackers.Notifications.SafeObservable();
        }

        public IObservable<ImmutableArray<PatientThreadUserStatus>> GetObservableAllUsers()
        {
            var model = _dataModel.GetSummaryModelForCurrentOrg(nameof(GetObservableAllUsers));
            return model?.GetObservableUserStatus()
                   ?? Observable.Empty<ImmutableArray<PatientThreadUserStatus>>();
        }
        
        public IObservable<ImmutableArray<PatientThreadUserGroup>> GetObservableAllUserGroups()
        {
            var model = _dataModel.GetSummaryModelForCurrentOrg(nameof(GetObservableAllUserGroups));
            return model?.GetObservableAllUserGroups()
                   ?? Observable.Empty<ImmutableArray<PatientThreadUserGroup>>();
        }


        /// <summary>
        /// Starts with the ticket currently held in the model, then follows throttled updates of
        /// the patient's thread, picking out this ticket and skipping nulls and repeated (Patient,
        /// Ticket) pairs. A missing model or ticket gives an empty observable; a missing ticket is
        /// also logged as an error.
        /// </summary>
        public IObservable<PatientThreadPatientTicket> GetObservableTicket(PatientTicketIdentity identity)
        {
            var model = _dataModel.GetModelForCurrentOrg(false, nameof(GetObservableTicket));
            if(model == null)
                return Observable.Empty<PatientThreadPatientTicket>();
              
            var firstTicket = model.TicketsModel.GetPatientTicket(identity);
            if (firstTicket == null)
            {
                //Some clients in the early days needed the event before the ticket
                //console should be safe if this is an error, as we would not expect the event.
                Log.Error("Patient Thread - could not find Ticket for {id}", identity.GetLogId());
                return Observable.Empty<PatientThreadPatientTicket>();
            }

            var patientKey = identity.PatientKey;
            var ticketKey = identity.TicketIdentity;

            //although it is expected that the ticket will be visible to the user, it may not be.
            //invite participants is a good example of when quoted response/note is temporarily visible
            //but may require loading if a quoted ticket is shared later (e.g. new user tagged)
            var lazyPatientSelectAndLoad = LazyHelper.CreateUnit(() =>
            {
                _triggers.PatientSelectedAndLoaded.SafeOnNext((model.OrgId, patientKey));
            });
            return model.TicketsModel.GetThrottledObservablePatientThread(patientKey)
                .Select(t => t.GetPatientTicket(ticketKey))
                .WhereNotNull()
                .DistinctUntilChangedSafe(x => (x.Patient, x.Ticket))

                //when we encounter an unloaded ticket how many nx values are we prepared to wait for other times it becomes available
                .Select((t, nx) => (t, nx))
                .Scan((t: (PatientThreadPatientTicket)null, loadFromServer: true),
                    (agg, data) =>
                    {
                        //If we have already tried loaded once, don't try again.
                        var loadFromServer = agg.loadFromServer && !data.t.Ticket.IsTicketFullyLoaded && data.nx < 2;
                        // The flag can only go from true to false, because it is ANDed with the
                        // previous one. Example: unloaded tickets at index 0 and 1 keep it true,
                        // so a load is attempted; at index 2, nx < 2 fails and it stays false. A
                        // fully loaded ticket also ends loading for good. The null seed ticket is
                        // replaced by each item.
                        return (data.t, loadFromServer);
                    })
                .SelectAsync(
                    async data =>
                    {
                        if (!data.loadFromServer)
                            return data.t;

                        //don't load every time, wait for a folder listing/member add 
                        var ticket = await _GetOrLoadTicketFromServerIfMissingOrStale(model, patientKey.PatientIdentity, ticketKey, nameof(GetObservableTicket));
                        // If the server load yields nothing, the model's copy of the ticket is
                        // emitted instead, so the stream does not stall.
                        return ticket ?? data.t;
                    }, _schedulerProvider.ThreadPool)
                .PassThroughWith(_ => { lazyPatientSelectAndLoad.Evaluate(); })
                .StartWith(firstTicket)
                .DistinctUntilChangedSafe(x => (x.Patient, x.Ticket));
        }

        /// <summary>
        /// Discards the reloaded ticket, so callers only learn that the refresh finished.
        /// </summary>
        public Task ForceRefreshThread(PatientTicketIdentity identity, string callingContext) => _ForceRefreshThread(identity, callingContext);
        /// <summary>
        /// Reloads a ticket that must already be in the model, compares the server copy against the
        /// pre-existing one, and logs the outcome. It returns the loaded ticket, or null after a
        /// warning if the org, the existing ticket or the server copy is missing.
        /// </summary>
        async Task<PatientThreadTicket> _ForceRefreshThread(PatientTicketIdentity identity, string callingContext)
        {
            var model = _dataModel.GetModelForCurrentOrg(false, nameof(_ForceRefreshThread));
            if (model == null)
            {
                Log(LogEventLevel.Warning, "Unset Org Id");
                return null;
            }

            var existing = model.TicketsModel.GetTicket(identity);
            if (existing == null)
            {
                Log(LogEventLevel.Warning, "Could not find Ticket (pre)");
                return null;
            }

            // A null patient identity is passed through as null to the request.
            var patientIdentity = identity.PatientIdentity?.ToPatientExternalIdentityDto();
            var loadedTicket = await _RequestThenLoadTicket(model.OrgId, patientIdentity, identity.TicketIdentity, nameof(_ForceRefreshThread));

            if (loadedTicket == null)
            {
                Log(LogEventLevel.Warning, "Could not re-load ticket from server");
                return null;
            }

            var difference = _GetTicketDifferencesForLog(model.SummaryModel, existing, loadedTicket.Ticket);

            // An empty difference string is logged at Information level, and any non-empty one at
            // Warning level with the difference attached.
            if(difference.IsNullOrEmpty())
                Log(LogEventLevel.Information, "No Differences");
            else
                Log(LogEventLevel.Warning, "Ticket Differences", difference);

            return loadedTicket.Ticket;

            // This local function shadows Serilog's Log class inside this method, which is why the
            // body calls Serilog.Log.Write by full name. Each message gets identity and
            // callingContext placeholders, and the extra property is passed only when it is
            // non-empty.
            void Log(LogEventLevel level, string message, string additionalProperty = null)
            {
                var m = $"{message} {{identity}} {{callingContext}}";
                if(additionalProperty.IsNullOrEmpty())
                    Serilog.Log.Write(level, m, identity.GetLogId(), callingContext);
                else
                    Serilog.Log.Write(level, m, identity.GetLogId(), callingContext, additionalProperty);
            }
        }

        public IObservable<PatientKey> GetObservablePatientMatched(PatientTicketIdentity identity)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetObservablePatientMatched));
            // Streams patient keys matched to the ticket part of the identity. Without a tickets
            // model the observable is empty.
            return model?.GetObservablePatientKeyForTicket(identity.TicketIdentity)
                   ?? Observable.Empty<PatientKey>();
        }

        public IObservable<PatientThreadUser> GetObservableTyping(PatientTicketIdentity identity)
        {
            var model = _dataModel.GetModelForCurrentOrg(false, nameof(GetObservableTyping));
            if (model == null)
                return Observable.Empty<PatientThreadUser>();

            // The org id is captured when the observable is built, so typing events are filtered
            // against that org. Events for another org or another identity are dropped, and the
            // rest are projected to the typing user.
            return _triggers.InboundTyping.SafeObservable()
                .Where(x => x.Item1 == model.OrgId && x.Item2.EqualsSafe(identity))
                .Select(x => x.Item3);
        }

        
        public IObservable<ActiveThread> GetObservableActiveThreads(TicketIdentity identity)
        {
            // Not scoped to an organisation. Each change set maps to the matching active thread or
            // null. Null maps to the default key, so consecutive sets without a match emit a
            // single null.
            return _triggers.ActiveThreadChanges.GetObservable()
                .Select(y =>
                {
                    var activeThread = y.FirstOrDefault(x => x.Identity.EqualsSafe(identity));
                    return activeThread;
                })
                .DistinctUntilChangedSafe(x => x?.GetEqualityKey() ?? default);
        }

        public async Task<PatientThreadPatient> GetCreatePatientThreadPatient(PatientIdentity patientIdentity)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetCreatePatientThreadPatient));
            // Returns null for a null identity or a missing model; otherwise it gets or creates
            // the patient through the principal system.
            return patientIdentity != null && model != null
                ? await _GetOrCreatePatientThreadPatientFromPrincipalSystem(model, patientIdentity)
                : null;
        }
        
        public async Task<PatientThreadPatient> GetCreatePatientThreadPatientFromSearch(PatientIdentity patientIdentity)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(GetCreatePatientThreadPatientFromSearch));
            // The body matches GetCreatePatientThreadPatient, with only the caller name passed for
            // model lookup differing.
            return patientIdentity != null && model != null
                ? await _GetOrCreatePatientThreadPatientFromPrincipalSystem(model, patientIdentity)
                : null;
        }
        
        public ImmutableArray<NoteSegment> LoadDraft(PatientTicketIdentity identity)
        {
            var model = _dataModel.GetTicketsModelForCurrentOrg(nameof(LoadDraft));
            // Both a missing model and a null draft result give an empty segment array.
            return model?.LoadDraft(identity) ?? ImmutableArray<NoteSegment>.Empty;
        }
   }
}
