using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Classes;
using Serilog;
using PatientThreadContentType = valviRel.ServiceLayer.Entities.PatientThreadContentType;
using PatientThreadSMS = valviRel.ServiceLayer.Entities.PatientThreadSMS;
using PatientThreadEmail = valviRel.ServiceLayer.Entities.PatientThreadEmail;
using PatientThreadNhsAppMessage = valviRel.ServiceLayer.Entities.PatientThreadNhsAppMessage;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using PatientThreadContentMessage = valviRel.ServiceLayer.Entities.PatientThreadContentMessage;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using DesktopPatientThreadTicketChangeRequest = Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// The service's server calls: each ticket command is sent, the updates it returns are applied
    /// like pushed items, and the ticket is fetched again; plus the summary and unread loads, the
    /// mapping of server tickets into the model, and the hub push subscriptions.
    /// </summary>
    public partial class PatientThreadService
    {
        private readonly ConcurrentDictionary<Task, bool> _runningTasks = new ConcurrentDictionary<Task, bool>();

        #region Features and identity

        private bool _IsPatientThreadAddNoteWithTagsEnabled() => _appSettings.IsFeatureEnabled(FeatureName.PatientThreadTeamMessaging);
        private bool _IsPatientThreadCreateTicketFromNoteEnabled() => _appSettings.IsFeatureEnabled(FeatureName.PatientThreadCreateTicketFromNote);
        private bool _IsOutcomeRecordingEnabled() => _appSettings.IsFeatureEnabled(FeatureName.OutcomeRecording);
        private bool _IsPushConnectedEnabled() => _appSettings.IsFeatureEnabled(FeatureName.PatientThreadPushConnected);
        private bool _IsMultiuserCollaborationEnabled() => _appSettings.IsFeatureEnabled(FeatureName.MultiuserCollaboration);
        private bool _IsExternalEmailEnabled() => _appSettings.IsFeatureEnabled(FeatureName.ExternalEmail);

        /// <summary>
        /// Null while no organisation is selected.
        /// </summary>
        private OrgId _GetValvirelOrgId()
            => _identityProvider.GetOrganisation()?.ValviRelId is { } id ? OrgId.Create(id) : null;

        /// <summary>
        /// The user's role in the clinical system, as last read.
        /// </summary>
        private string _GetEmrRole() => _clinicalSystemProvider.GetCachedUser()?.Result?.Role?.Role;

        /// <summary>
        /// A new conversation is assigned to the user who starts it.
        /// </summary>
        private PatientThreadAssignee GetDefaultAssignee()
            => _dataModel.CurrentUser is { } user ? PatientThreadAssignee.ForUser(user.Id) : null;

        /// <summary>
        /// Keeps a started task referenced until it ends, and logs it if it fails.
        /// </summary>
        private void _RegisterRunningTask(Task task)
        {
            _runningTasks.TryAdd(task, true);
            task.ContinueWith(t =>
            {
                _runningTasks.TryRemove(t, out _);
                if (t.IsFaulted) Log.Error(t.Exception, "Patient Thread: background task failed");
            });
        }

        #endregion

        #region Server calls

        /// <summary>
        /// The result of a successful call, or default when the call failed.
        /// </summary>
        private async Task<T> _InvokeOnApiClient<T>(Func<IApiClient, Task<WrappedHttpResult<T>>> fnCall)
        {
            var result = await fnCall(_apiClient);
            return result.Success ? result.Result : default;
        }

        /// <summary>
        /// Runs a ticket command; the item updates it returns are applied as pushed items. True
        /// when the server accepted the command.
        /// </summary>
        private async Task<bool> _InvokeOnApiClientAndCommandProcess(Func<Task<PatientThreadTicketCommandResult>> fnCommand)
        {
            var result = await fnCommand();
            foreach (var update in result?.Updates ?? ImmutableArray<PatientThreadItemUpdate>.Empty)
            {
                await _OnPushedThreadItem(update);
            }
            return result?.IsSuccess == true;
        }

        private Task<PatientThreadTicketCommandResult> _ApiClientAddNoteAndRefresh(OrgId orgId, PatientTicketNoteCreate dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadAddTicketNote(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkNoteReadAndRefresh(OrgId orgId, PatientNoteTags dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkNoteRead(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientChangeAssigneeAndRefresh(OrgId orgId, PatientThreadAssignTicket dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadChangeAssignee(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkTicketDoneAndRefresh(OrgId orgId, PatientTicketMarkDone dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkTicketDone(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientReOpenTicketAndRefresh(OrgId orgId, PatientTicketReOpenTicket dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadReOpenTicket(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkTicketUrgentAndRefresh(OrgId orgId, PatientTicketMarkUrgent dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkTicketUrgent(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkTicketNonUrgentAndRefresh(OrgId orgId, PatientTicketMarkNonUrgent dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkTicketNonUrgent(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientAddTicketLabelAndRefresh(OrgId orgId, AddLabelRequest dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadAddTicketLabel(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkNoteWrittenToRecordCommand(OrgId orgId, WriteToRecordUpdate dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkNoteWrittenToRecordCommand(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkCommunicationWrittenToRecordCommand(OrgId orgId, WriteCommunicationToRecordUpdate dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkCommunicationWrittenToRecordCommand(dto), refresh);

        private Task<PatientThreadTicketCommandResult> _ApiClientMarkTicketLabelWrittenToRecord(OrgId orgId, WriteToRecordUpdate dto, GetTicketRequest refresh)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMarkTicketLabelWrittenToRecord(dto), refresh);

        /// <summary>
        /// Matching moves the ticket between two threads, so both are fetched again.
        /// </summary>
        private Task<PatientThreadTicketCommandResult> _ApiClientMatchPatientTicketAndRefresh(OrgId orgId, PatientThreadMatchTicketWithExternalIdentity dto, GetTicketRequest refresh, GetTicketRequest refreshOther)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadMatchPatientTicket(dto), refresh, refreshOther);

        private Task<PatientThreadTicketCommandResult> _ApiClientUnmatchPatientFromTicketAndRefresh(OrgId orgId, PatientThreadUnmatchTicket dto, GetTicketRequest refresh, GetTicketRequest refreshOther)
            => _CommandAndRefresh(orgId, _apiClient.PatientThreadUnmatchPatientTicket(dto), refresh, refreshOther);

        /// <summary>
        /// A failed command refreshes nothing; after a success each ticket request is fetched and
        /// mapped into the model.
        /// </summary>
        private async Task<PatientThreadTicketCommandResult> _CommandAndRefresh(OrgId orgId, Task<WrappedResult<HttpResponseMessage>> command, params GetTicketRequest[] refreshRequests)
        {
            var result = await ApiClientResponseHandlerShared.Map<PatientThreadTicketCommandResult>(command, nameof(_CommandAndRefresh));
            if (!result.Success || result.Result?.IsSuccess != true)
            {
                Log.Warning("Patient Thread: ticket command failed");
                return PatientThreadTicketCommandResult.Failed();
            }

            foreach (var request in refreshRequests)
            {
                var fetched = await _GetTicketWithResponseLogged(_apiClient, request, nameof(_CommandAndRefresh));
                if (fetched.Success) await _LoadAndMapTicket(orgId, fetched.Result);
            }
            return result.Result;
        }

        private static async Task<WrappedHttpResult<Valvirel.Ticket.PublicDto.PatientThreadTicket>> _GetTicketWithResponseLogged(IApiClient apiClient, GetTicketRequest request, string context)
        {
            var result = await apiClient.GetPatientThreadTicketWithResponse(request);
            if (!result.Success) Log.Warning("Patient Thread: could not fetch ticket: {context}", context);
            return result;
        }

        private static async Task<WrappedHttpResult<PatientThreadPatientTickets>> _GetTicketsForPatientWithResponseLogged(IApiClient apiClient, GetTicketsForPatientRequest request, string context)
        {
            var result = await apiClient.GetPatientThreadTicketsForPatientWithResponse(request);
            if (!result.Success) Log.Warning("Patient Thread: could not fetch the patient's tickets: {context}", context);
            return result;
        }

        #endregion

        #region Summary

        private Task<WrappedHttpResult<PatientThreadSummaryDetails>> _FetchInitialSummary(PerOrgModel model)
            => _apiClient.GetPatientThreadInitialSummaryDetailsWithResponse(model.OrgId.Id);

        /// <summary>
        /// Puts the org's users, groups, folders and labels on its summary model.
        /// </summary>
        private Task<(bool success, PatientThreadSummaryDetails data)> _HandleInitialSummaryFetchResult(WrappedHttpResult<PatientThreadSummaryDetails> result, OrgId orgId)
        {
            if (!result.Success || result.Result == null)
            {
                Log.Warning("Patient Thread: could not load the summary for org {orgId}", orgId.Id);
                return Task.FromResult((false, (PatientThreadSummaryDetails)null));
            }

            var summary = result.Result;
            var currentUser = summary.CurrentUser?.Map() ?? _dataModel.CurrentUser;
            var users = (summary.ActiveUsers ?? ImmutableArray<valviRel.Shared.DTO.PatientThreadUser>.Empty).ToImmutableArray(x => x.Map());
            var userGroups = (summary.ActiveUserGroups ?? ImmutableArray<PatientThreadUserGroupUserMembership>.Empty)
                .ToImmutableArray(x => new PatientThreadUserGroupMembership(x.Map(), x.CurrentUserIsMember == true, x.CurrentUserIsMember == true));
            var usersById = users.ConcatItems(currentUser).WhereNotNull().DistinctSafe().ToImmutableDictionary(x => x.Id);
            var groupsById = userGroups.DistinctByField(x => x.UserGroup.Id).ToImmutableDictionary(x => x.UserGroup.Id);
            var folders = (summary.Folders ?? ImmutableArray<PatientThreadTicketFolder>.Empty)
                .Select(x => _MapFolder(x, currentUser, groupsById, usersById))
                .FilterNotNullImmutableArray();

            _dataModel.GetSummaryModel(orgId).SetInitialSummaryState(currentUser, users, userGroups, folders,
                summary.ConversationOutcomeLabels ?? ImmutableArray<Label>.Empty);
            return Task.FromResult((true, summary));
        }

        /// <summary>
        /// The unread items come without their patient, so their tickets are held on the
        /// unmatched thread until the patient's tickets are loaded.
        /// </summary>
        private async Task _FetchInitialUnreadItemsAndLoadOnModel(PerOrgModel model, IAnalyticsEventTimer eventTimer)
        {
            var result = await _apiClient.GetPatientThreadInitialUnreadItemsWithResponse(model.OrgId.Id);
            if (!result.Success || result.Result == null)
            {
                Log.Warning("Patient Thread: could not load unread items for org {orgId}", model.OrgId.Id);
                return;
            }

            var unread = result.Result;
            var entityMap = PatientThreadEntityMap.CreateMap(model.SummaryModel, unread.ReferencedNoteUsers, unread.ReferencedNoteUserGroups, unread.ReferencedNotePatients);
            var tickets = (unread.UnreadItems ?? ImmutableArray<PatientThreadItemTransportPush>.Empty)
                .Select(x => _MapTransportItem(x.TicketSummary, x, entityMap))
                .WhereNotNull()
                .GroupBy(x => x.Identity)
                .Select(g => PatientThreadTicket.CreateDistinctAndOrdered(g.Key, g.First().Assignee, g.First().IsTicketDone, g.First().IsTicketUrgent,
                    g.First().LastUpdated, g.First().LatestToken, g.ToImmutableArray(), false))
                .ToImmutableArray();

            if (tickets.Any())
            {
                model.TicketsModel.RegisterUnreadFromInitialSummary(ImmutableArray.Create<((PatientIdentity, string)?, ImmutableArray<PatientThreadTicket>)>((null, tickets)));
            }
            eventTimer.Completed();
        }

        /// <summary>
        /// The current org's summary shows the patient open in the clinical system (or none).
        /// </summary>
        private void _UpdatePatientDemographicsOnPatientThreadSummary(IPatientDemographicsBasic demographics)
            => _dataModel.GetSummaryModelForCurrentOrg(nameof(_UpdatePatientDemographicsOnPatientThreadSummary))?.MarkCurrentPatient(demographics);

        /// <summary>
        /// After the organisation's status changes, every org's data is reloaded.
        /// </summary>
        private void _RefreshPatientThreadState() => _dataModel.MarkModelStale(true);

        /// <summary>
        /// A summary tick lets loaded summaries be fetched again.
        /// </summary>
        private void _OnGetSummaryTick() => _dataModel.MarkModelStale(false);

        #endregion

        #region Ticket mapping

        /// <summary>
        /// Maps server tickets into the patient's thread, creating the thread when the model has
        /// none, and returns the thread's patient.
        /// </summary>
        private async Task<PatientThreadPatient> _LoadAndMapTransportItems(OrgId orgId, PatientThreadPatientDetails patientDto,
            ImmutableArray<PatientThreadTicketDetails>? ticketDtos, PatientThreadEntityMap entityMap,
            bool expectedThreadFullyLoadedState, bool isAllTicketsForPatient, bool shouldLoadDemographicsIfMissing)
        {
            var ticketsModel = _dataModel.GetTicketsModel(orgId);
            var tickets = ticketDtos is not { IsDefault: false } dtos
                ? ImmutableArray<PatientThreadTicket>.Empty
                : dtos.Select(x => _MapTicketFromServer(x, entityMap, expectedThreadFullyLoadedState)).FilterNotNullImmutableArray();

            var patientIdentity = PatientIdentityMapper.MapToPatientId(patientDto?.PatientExternalIdentity);
            (PatientIdentity, string)? patientDetails = patientIdentity == null ? null : (patientIdentity, patientDto.ValviRelId);

            PatientKey key = null;
            ticketsModel.CreateUpdatePatientThread(patientDetails,
                (existFromKey, inbound) => existFromKey.Combine(inbound),
                pkey =>
                {
                    key = pkey;
                    var patient = _TryMapPatientThreadPatient(pkey, patientIdentity, patientDto) ?? PatientThreadPatient.CreateEmptyFromKey(pkey);
                    return PatientThreadModel.FromServerState(patient, tickets, isAllTicketsForPatient, ticketsModel.ChangeHandler);
                },
                pt =>
                {
                    key = pt.Patient.Key;
                    var patient = _TryMapPatientThreadPatient(pt.Patient.Key, patientIdentity, patientDto) ?? pt.Patient;
                    return pt.WithServerUpdate(patient, tickets, isAllTicketsForPatient);
                },
                tickets.ToImmutableArray(x => x.Identity));

            var thread = key == null ? null : ticketsModel.GetPatientThread(key);
            if (thread == null) return null;

            return shouldLoadDemographicsIfMissing
                ? await _TryUpdateDemographicsFromPrincipalSystemIfMissing(ticketsModel, thread.Patient)
                : thread.Patient;
        }

        /// <summary>
        /// Null when the ticket has no summary or items, or its identity cannot be mapped; items
        /// that cannot be mapped are dropped.
        /// </summary>
        private PatientThreadTicket _MapTicketFromServer(PatientThreadTicketDetails dto, PatientThreadEntityMap entityMap, bool expectedFullyLoaded)
        {
            if (expectedFullyLoaded && dto.IsFullyLoaded != true)
            {
                Log.Warning("Patient Thread: Expected fully loaded. Actual {actual}", dto.IsFullyLoaded);
            }

            var summary = dto.TicketSummary;
            if (summary is null || dto.Items is null)
            {
                Log.Error("Patient Thread: Ticket Summary on transport item not set");
                return null;
            }

            var ticketIdentity = summary.Identity.MapTicketIdentity(nameof(_LoadAndMapTransportItems));
            if (ticketIdentity is null) return null;

            var items = dto.Items.Value.Select(x => _MapTransportItem(summary, x, entityMap)).FilterNotNullImmutableArray();
            return PatientThreadTicket.CreateDistinctAndOrdered(ticketIdentity, summary.Assignee.MapTicketAssignee(entityMap),
                summary.IsDone, summary.IsUrgent, summary.LastUpdated, summary.LatestToken, items, dto.IsFullyLoaded ?? false);
        }

        #endregion

        #region Hub pushes

        /// <summary>
        /// A pushed item for a tracked org is put on its thread, and may raise a notification.
        /// </summary>
        private async Task _OnPushedThreadItem(PatientThreadItemUpdate update)
        {
            if (update == null) return;

            var orgId = OrgId.Create(update.OrganisationId);
            var model = _dataModel.GetTrackedModel(orgId);
            if (model == null) return;

            var entityMap = PatientThreadEntityMap.CreateMap(model.SummaryModel, update.ReferencedUsers, update.ReferencedUserGroups,
                update.ReferencedPatients.IsDefault ? ImmutableArray<PatientThreadPatientDetails>.Empty : update.ReferencedPatients);
            var item = _MapTransportItem(update.TicketSummary, update, entityMap);
            if (item == null) return;

            await _OnPushedThreadHandleThreadModel(orgId, update.Patient, item);
            _HandleRaiseNotification(orgId, PatientIdentityMapper.MapToPatientId(update.Patient?.PatientExternalIdentity), item);
        }

        /// <summary>
        /// A change to a user group the current user may belong to reloads that org's summary.
        /// </summary>
        private void _OnPushUserGroupChanged(PatientThreadUserGroupChanged dto)
        {
            if (dto?.OrganisationId is not { } id || dto.UserGroup is null)
            {
                Log.Error("Patient Thread: Invalid user group change");
                return;
            }

            var orgId = OrgId.Create(id);
            if (_dataModel.GetSummaryModel(orgId).OnUserGroupMembershipPush(_dataModel.CurrentUser, dto.UserGroup.Map(), dto.UserMembership))
            {
                _triggers.UserGroupMembershipStale.SafeOnNext(orgId);
            }
        }

        private IDisposable _SubscribeToPush<T>(IObservable<T> pushes, Action<T> onPush, string context)
            => pushes.ObserveOn(_schedulerProvider.ThreadPool).Subscribe(x => { PerformSafe.Action(() => onPush(x), context); });

        private IDisposable _SubscribeToPushAsync<T>(IObservable<T> pushes, Func<T, Task> onPush, string context)
            => pushes.SubscribeAsyncWithContext(_schedulerProvider.ThreadPool, onPush, LogContext.HubPush, context);

        #endregion

        #region Sent messages

        /// <summary>
        /// Log context names of the ticket commands.
        /// </summary>
        private static class PatientThreadDTO
        {
            public const string TicketMarkDone = nameof(TicketMarkDone);
            public const string TicketReOpen = nameof(TicketReOpen);
            public const string TicketMarkUrgent = nameof(TicketMarkUrgent);
            public const string TicketMarkNonUrgent = nameof(TicketMarkNonUrgent);
            public const string MatchPatientToTicket = nameof(MatchPatientToTicket);
            public const string UnmatchPatientFromTicket = nameof(UnmatchPatientFromTicket);
        }

        /// <summary>
        /// What a sent message writes to the record: the consultation items of the send and the
        /// thread items it created.
        /// </summary>
        private sealed class WriteToRecordItem
        {
            private WriteToRecordItem(PatientKey patientKey, ImmutableArray<ConsultationItem> consultationItems, ImmutableArray<PatientThreadItem> threadItems)
            {
                PatientKey = patientKey;
                ConsultationItems = consultationItems;
                ThreadItems = threadItems;
            }

            public static WriteToRecordItem Create(PatientKey patientKey, ImmutableArray<ConsultationItem> consultationItems, ImmutableArray<PatientThreadItem> threadItems)
                => new WriteToRecordItem(patientKey, consultationItems, threadItems);

            public string Id { get; } = Guid.NewGuid().ToString();
            public PatientKey PatientKey { get; }
            public ImmutableArray<ConsultationItem> ConsultationItems { get; }
            public ImmutableArray<PatientThreadItem> ThreadItems { get; }
        }

        /// <summary>
        /// The messages and emails the last send put on the server, as items of the ticket.
        /// </summary>
        private ImmutableArray<PatientThreadTicketItem> _OnCompleteSendMessageGenerateTickets(SummaryModel summaryModel, valviRel.Domain.IReadConsultationState state, TicketIdentity ticketIdentity)
        {
            var sent = (state.GetLatestActionSuccess() as valviRel.Domain.ActionTypeSuccessWithResult)?.Result;
            var identity = ticketIdentity ?? sent?.TicketIdentity.MapTicketIdentity(nameof(_OnCompleteSendMessageGenerateTickets));
            if (sent == null || identity == null) return ImmutableArray<PatientThreadTicketItem>.Empty;

            var entityMap = PatientThreadEntityMap.CreateMap(summaryModel, null, null, (ImmutableArray<PatientThreadPatientId>?)null);
            var messages = (sent.Messages ?? ImmutableArray<Valvirel.Ticket.PublicDto.PatientThreadSMS>.Empty)
                .Select(x => PatientThreadTicketItem.CreateSms(identity, x.MapSms(entityMap)));
            var emails = (sent.EmailMessages ?? ImmutableArray<Valvirel.Ticket.PublicDto.PatientThreadEmail>.Empty)
                .Select(x => PatientThreadTicketItem.CreatePatientEmail(identity, x.MapPatientEmail(entityMap)));
            return messages.Concat(emails).ToImmutableArray();
        }

        /// <summary>
        /// Writes the send to the record, tells the server for each kind of message, and shows the
        /// outcome on the thread at once. True when the record write succeeded.
        /// </summary>
        private async Task<bool> _PerformWriteToRecordTrackedOnSend(PerOrgModel model, WriteToRecordItem item, TicketIdentity ticketIdentity, ImmutableArray<PatientThreadTicketItem> threadItems)
        {
            var result = _writeToRecordOrchestrator.WriteToRecord(item.PatientKey.PatientIdentity, item.ConsultationItems, nameof(_PerformWriteToRecordTrackedOnSend));
            _patientThreadTracker.TrackWriteToRecord(result.Success, item.Id, "PatientMessageOutbound", null, null, null, true,
                ticketIdentity?.GetConversationIdentity() ?? ConversationIdentity.Empty());
            var patientExternalIdentity = item.PatientKey.PatientIdentity.ToPatientExternalIdentityDto();

            foreach (var group in item.ThreadItems.GroupBy(x => x.Type))
            {
                await _apiClient.PatientThreadMarkCommunicationWrittenToRecordCommand(new WriteCommunicationToRecordUpdate
                {
                    OrganisationId = model.OrgId.Id,
                    PatientExternalIdentity = patientExternalIdentity,
                    WriteToRecordSuccess = result.Success,
                    CommunicationItemServerIds = group.ToImmutableArray(x => x.ServerId),
                    CommunicationType = group.Key switch
                    {
                        PatientThreadContentType.PatientEmail => WriteCommunicationToRecordUpdate.CommunicationMethod.Email,
                        PatientThreadContentType.NhsAppMessage => WriteCommunicationToRecordUpdate.CommunicationMethod.NhsAppMessage,
                        _ => WriteCommunicationToRecordUpdate.CommunicationMethod.SMS
                    }
                });
            }

            var status = result.Success
                ? PatientThreadContentMessage.MedicalRecordWriteStatus.Success
                : PatientThreadContentMessage.MedicalRecordWriteStatus.Failed;
            model.TicketsModel.PerformPatientThreadUpdate(item.PatientKey,
                pt => threadItems.Aggregate(pt, (agg, ti) => agg.WithPushedItem(ti.WithUpdatedItem(ti.Item switch
                {
                    PatientThreadSMS sms => sms.WithWriteToRecordStatus(status),
                    PatientThreadEmail email => email.WithWriteToRecordStatus(status),
                    PatientThreadNhsAppMessage nhsApp => nhsApp.WithWriteToRecordStatus(status),
                    var other => other
                }), true)),
                nameof(_PerformWriteToRecordTrackedOnSend));
            return result.Success;
        }

        #endregion

        /// <summary>
        /// A session the workflow no longer knows is dropped from the thread.
        /// </summary>
        private static PatientThread _HandleMissingSmsSessionWithWarning(PatientSessionKey sessionKey, PatientThread thread, string context)
        {
            Log.Warning("Patient Thread: no consultation state for SMS session {session}: {context}", sessionKey, context);
            return thread.ClearCurrentSmsSession();
        }
    }
}
