/*
 * Handles the server-side steps of a patient thread and turns server data into thread state.
 * Ticket and note creation call the API client and then reload the patient's thread from the
 * server. Server ticket details are mapped into immutable ticket entities, and those entities are
 * used to build or update the patient thread model. Hub socket start-up creates a set of push
 * subscriptions, all released through one disposable. Write-to-record results are reported to the
 * server per item type, and matching thread items then get the outcome status straight away.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Serilog;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadSMS = valviRel.ServiceLayer.Entities.PatientThreadSMS;
using PatientThreadEmail = valviRel.ServiceLayer.Entities.PatientThreadEmail;
using PatientThreadNhsAppMessage = valviRel.ServiceLayer.Entities.PatientThreadNhsAppMessage;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using PatientThreadFolder = valviRel.ServiceLayer.Entities.PatientThreadFolder;

namespace valviRel.ServiceLayer.Services.PatientThreadService;

public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
{
    /// <summary>
    /// Sends the ticket create together with a get-tickets request for the same org and patient,
    /// then reloads the thread. The result of the create call is returned only after the refresh
    /// has finished.
    /// </summary>
    private async Task<WrappedHttpResult<TicketSummary>> _AddTicketAndRefresh(IPatientKey patientKey, PatientTicketCreate ticketCreate)
    {
        var result = await PassivelyHandlePubSubExceptions(
            client => _ApiClientAddTicketAndRefresh(
                _organisation.OrgId,
                patientKey.PatientIdentity,
                ticketCreate,
                _BuildGetTicketsForPatientRequest(_organisation.OrgId, patientKey.PatientIdentity.Id),
                "AddNote"),
            nameof(_AddTicketAndRefresh));

        // The refresh is awaited before returning, so the local state has been reloaded by the
        // time the caller sees the result.
        await _RefreshFromServer(patientKey);

        return result;
    }

    /// <summary>
    /// Works like _AddTicketAndRefresh but scoped to one ticket: the follow-up request targets only
    /// the ticket given by ticketIdentity, and then the whole patient thread is refreshed.
    /// </summary>
    private async Task<PatientThreadTicketCommandResult> _AddNoteAndRefresh(
        IPatientKey patientKey,
        PatientTicketNoteCreate noteCreate,
        TicketIdentity ticketIdentity)
    {
        var result = await PassivelyHandlePubSubExceptions(
            client => _ApiClientAddNoteAndRefresh(_organisation.OrgId, noteCreate, _BuildGetTicketRequest(_organisation.OrgId, patientKey.PatientIdentity.Id, ticketIdentity.ToTicketIdentityDto())),
            nameof(_AddNoteAndRefresh));

        await _RefreshFromServer(patientKey);

        return result;
    }

    /// <summary>Map <see cref="PatientThreadTicketDetails"/> to <see cref="PatientThreadTicket"/>, including the new items.</summary>
    /// <returns>Null if there are mapping errors</returns>
    private PatientThreadTicket? CoreMapFromServer(PatientThreadTicketDetails t, PatientThreadEntityMap entityMap, bool expectedTicketsFullyLoaded)
    {
        // IsFullyLoaded is nullable. A ticket that is not fully loaded when it was expected to be
        // only logs a warning, and mapping still goes ahead.
        var isFullyLoaded = t.IsFullyLoaded;
        if (expectedTicketsFullyLoaded && isFullyLoaded != true)
        {
            Log.Warning("Patient Thread: Expected fully loaded. Actual {actual}", isFullyLoaded);
        }

        var maybeTicketSummary = t.TicketSummary;
        // A missing summary or item list is the one case treated as a transport error. Returning
        // null tells the caller the ticket could not be mapped.
        if (maybeTicketSummary is null || t.Items is null)
        {
            Log.Error("Patient Thread: Ticket Summary on transport item not set");
            return null;
        }

        // The nameof label is passed only as context for the mapper; an identity that cannot be
        // mapped also drops the whole ticket.
        var ticketIdentity = maybeTicketSummary.Identity.MapTicketIdentity(nameof(_LoadAndMapTransportItems));
        if (ticketIdentity is null)
        {
            return null;
        }

        var assignee = PatientThreadDtoMappers.MapTicketAssignee(maybeTicketSummary.Assignee, entityMap, nameof(_LoadAndMapTransportItems));

        // Items that fail to map become null and are filtered out, so one bad item does not
        // discard its ticket.
        var items = t.Items.Value.Select(
            MapTransportItem).FilterNotNullImmutableArray();

        // A null IsFullyLoaded is stored as false, so an unknown load state counts as partially
        // loaded.
        return PatientThreadTicket.CreateDistinctAndOrdered(
            ticketIdentity,
            assignee,
            maybeTicketSummary.IsDone,
            maybeTicketSummary.IsUrgent,
            maybeTicketSummary.LastUpdated,
            maybeTicketSummary.LatestToken,
            items,
            isFullyLoaded ?? false);

        // Copies the ticket's identity, assignee, done/urgent flags, last-updated time and token
        // onto every item, so each item carries its ticket's state. It runs only after the null
        // checks above, so the captured values are set.
        PatientThreadTicketItem? MapTransportItem(PatientThreadItemTransport x)
        {
            var item = _MapTransportItemType(x, entityMap, _dataModel.CurrentUser);
            if (item is null)
            {
                return null;
            }

            return new PatientThreadTicketItem(ticketIdentity, assignee, maybeTicketSummary.IsDone, maybeTicketSummary.IsUrgent, maybeTicketSummary.LastUpdated, maybeTicketSummary.LatestToken, item);
        }
    }

    /// <returns>A PatientThreadModel built from the server state, with an empty patient if the patient could not be mapped.</returns>
    private PatientThreadModel LoadInitialContinue(PatientKey key, (PatientIdentity, string)? patientDetails, PatientThreadPatientDetails patientDTO, ImmutableArray<PatientThreadTicket> tickets, bool isAllTicketsForPatient, PerOrgModel model)
    {
        // If the patient cannot be mapped, an empty patient built from the key is used instead, so
        // a thread model is still produced for the tickets.
        return PatientThreadModel.FromServerState(_TryMapPatientThreadPatient(key, patientDetails?.Item1, patientDTO)
                                                  ?? PatientThreadPatient.CreateEmptyFromKey(key), tickets, isAllTicketsForPatient, model.TicketsModel.ChangeHandler);
    }

    /// <returns>The thread with the server's patient and tickets, keeping the current patient if it could not be mapped.</returns>
    private PatientThread ApplyServerUpdate(PatientThread pt, (PatientIdentity, string)? patientDetails, PatientThreadPatientDetails patientDTO, ImmutableArray<PatientThreadTicket> tickets, bool isAllTicketsForPatient)
    {
        // Unlike the initial load, a failed patient mapping here keeps the patient already on the
        // thread rather than blanking it.
        var patient = _TryMapPatientThreadPatient(pt.Patient.Key, patientDetails?.Item1, patientDTO) ?? pt.Patient;
        return pt.WithServerUpdate(patient, tickets, isAllTicketsForPatient);
    }

    private IDisposable _InitialiseHubSockets(bool isRetry)
    {
        // On a retry the hub restarts from its last value; otherwise a fresh connection is made.
        // Either way, the returned disposable is released on teardown.
        var disposeInitialise = isRetry ? _StartHubAtLastValue() : Connect();

        var subPatientChanged = Subscribe(
            _ObservePatientChangedForMessaging($"{nameof(_InitialiseHubSockets)}_{nameof(OptimizedPatientChangedEventHandler)}"),
            OptimizedPatientChangedEventHandler,
            nameof(OptimizedPatientChangedEventHandler));

        // Connection state changes are passed straight to the tracker, without the thread-pool hop
        // used by the other subscriptions.
        var subConnection = _hubInternal.ConnectionState.Subscribe(x => { _trackers.ConnectionState.Update(x); });
        var subTyping = Subscribe(
            _ObserveThreadTypingState($"{nameof(_InitialiseHubSockets)}_{nameof(_OnTyping)}"),
            _OnTyping,
            nameof(_OnTyping));

        var subThreadActive = SubscribeAsync(
            _ObserveThreadVisibility($"{nameof(_InitialiseHubSockets)}_{nameof(_PollOnThreadActive)}"),
            _PollOnThreadActive,
            nameof(_PollOnThreadActive));

        var subActiveUsersCheck = SubscribeAsync(
            _ObserveActiveUsersCheck($"{nameof(_InitialiseHubSockets)}_{nameof(_ApiClient_HeartbeatGetActiveUsersGivenChannelUpdatePresence)}"),
            _ApiClient_HeartbeatGetActiveUsersGivenChannelUpdatePresence,
            nameof(_ApiClient_HeartbeatGetActiveUsersGivenChannelUpdatePresence));

        var subMissingDemographics = Subscribe(
            _OnOpenedEventDefaultToWhenPatientChanges_GetMissingDemographicsAlertService,
            x => { _AlertUserPatientHasMissingDemographics(x.IsTelephonySourced, x.OpenedPatientThread); },
            nameof(_AlertUserPatientHasMissingDemographics));

        var subOnHubOpen = _OnHubOpen.Subscribe(_ => { });

        var subRestartRoutine = _SubscribeRestartRoutine();

        var subOnNexts = new CompositeDisposable();

        var subIsUserActive = Subscribe(
            _hubInternal.ApiCallbacks_HostNewMessagesFromUsersAsOpposedToAdditionsToUi.IsUserActive,
            _dispatcher.HandleThreadUpdatedMessage,
            nameof(_dispatcher.HandleThreadUpdatedMessage));

        // Everything created above is released by a single dispose, so the caller must keep and
        // dispose this one handle to stop all hub traffic.
        return Disposable.Create(() =>
        {
            subConnection.Dispose();
            disposeInitialise.Dispose();
            subRestartRoutine.Dispose();
            subOnHubOpen.Dispose();
            subTyping.Dispose();
            subThreadActive.Dispose();
            subActiveUsersCheck.Dispose();
            subPatientChanged.Dispose();
            subMissingDemographics.Dispose();
            subOnNexts.Dispose();
            subIsUserActive.Dispose();
        });

        // Moves notifications onto the thread pool, then subscribes with the "PatientThreadPush"
        // context and the handler name as labels.
        IDisposable Subscribe<T>(IObservable<T> observable, Action<T> handler, string methodName) =>
            observable
                .ObserveOn(_schedulerProvider.ThreadPool)
                .SubscribeWithContext(handler, "PatientThreadPush", methodName);

        // Async handlers get the thread-pool scheduler passed in directly instead of through
        // ObserveOn.
        IDisposable SubscribeAsync<T>(IObservable<T> observable, Func<T, Task> handler, string methodName) =>
            observable.SubscribeAsyncWithContext(_schedulerProvider.ThreadPool, handler, "PatientThreadPush", methodName);
    }

    private Task<bool> _PerformWriteToRecordTrackedOnSend(PerOrgModel model, WriteToRecordItem item, TicketIdentity ticketIdentity, ImmutableArray<PatientThreadTicketItem> threadItems)
    {
        // The local async function starts running here, and its task is returned as is, so the
        // caller awaits the whole write and report sequence.
        var writeToRecordTask = Wrapped();
        return writeToRecordTask;

        async Task<bool> Wrapped()
        {
            // The write result is used synchronously; its success flag drives tracking, the server
            // update and the status applied below.
            var result = _writeToRecordOrchestrator.WriteToRecord(item.PatientKey.PatientIdentity, item.ConsultationItems, nameof(_PerformWriteToRecordTrackedOnSend));
            _patientThreadTracker.TrackWriteToRecord(result.Success, item.Id, "PatientMessageOutbound", null, null, null, true, ticketIdentity.GetConversationIdentity(), null);
            var patientExternalIdentityDto = item.PatientKey.PatientIdentity.ToPatientExternalIdentityDto();

            // calls API for each group of items of the same type
            foreach (var group in item.ThreadItems.GroupBy(x => x.Type))
            {
                // For example, items SMS, SMS and Email give two calls: one with both SMS server
                // ids and one with the email id.
                var serverIds = group.ToImmutableArray(x => x.ServerId);
                var communicationMethod = _PatientThreadContentTypeToCommunicationMethod(group.Key);
                var update = new WriteCommunicationToRecordUpdate
                {
                    OrganisationId = model.OrgId.Id,
                    PatientExternalIdentity = patientExternalIdentityDto,
                    WriteToRecordSuccess = result.Success,
                    CommunicationItemServerIds = serverIds,
                    CommunicationType = communicationMethod,
                };
                // The calls run one at a time; if one throws, later groups and the local status
                // update below are skipped.
                await _apiClient.PatientThreadMarkCommunicationWrittenToRecordCommand(update);
            }

            var updatedStatus = result.Success
                ? PatientThreadContentMessage.MedicalRecordWriteStatus.Success
                : PatientThreadContentMessage.MedicalRecordWriteStatus.Failed;

            // Updates local state without waiting for a server push. Each given thread item is
            // pushed back with its status changed. The items come from the threadItems argument,
            // not from item.ThreadItems.
            model.TicketsModel.PerformPatientThreadUpdate(
                item.PatientKey,
                pt => threadItems.Aggregate(pt, (agg, ti) => agg.WithPushedItem(ti.WithUpdatedItem(WithStatus(ti.Item)), true)),
                "Post WriteToRecord eagerly update state");

            return result.Success;

            // Only SMS, patient email and NHS App message items carry a record-write status; other
            // item types are returned unchanged.
            PatientThreadItem WithStatus(PatientThreadItem pti) =>
                pti.Type switch
                {
                    PatientThreadContentType.SMS => ((PatientThreadSMS)pti).WithWriteToRecordStatus(updatedStatus),
                    PatientThreadContentType.PatientEmail => ((PatientThreadEmail)pti).WithWriteToRecordStatus(updatedStatus),
                    PatientThreadContentType.NhsAppMessage => ((PatientThreadNhsAppMessage)pti).WithWriteToRecordStatus(updatedStatus),
                    _ => pti,
                };
        }
    }

    #region Description extensions and extended helpers for use when debugging.
    /// <summary>Special handling for <see cref="PatientThreadFolder"/></summary>
    private IEnumerable<string> _DescribeFolderChanges(
        PatientThreadFolder f,
        IPatientThreadActionableNote pre, IPatientThreadActionableNote post)
    {
        // The existing comment lists the possible entity kinds. Both the label and the unread
        // check use this same id.
        var grpId = f.EntityId;   // Eg OrgId, UserId or GroupId
        var prefix = f.EntityName + " '" + grpId + "'";

        // Only one property is compared, the unread flag for this folder's entity, so at most one
        // description comes out per folder.
        return new[] {
                    Describe( $"IsUnreadForUserGroup: {prefix}",
                        x => x.IsUnreadForUserGroup(grpId)),
                };

        // Evaluates the comparison on the pre and post notes and hands both results to
        // _DescribeIfDiff with value equality and ToString formatting.
        string Describe(string context, Func<IPatientThreadActionableNote, bool> fnCompare) =>
            _DescribeIfDiff(context, fnCompare(pre), fnCompare(post), (a, b) => Equals(a, b), x => x.ToString());
    }
    #endregion
}
