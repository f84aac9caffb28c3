/*
 * Handles server pushes about patient threads (item updates, typing, thread presence, hub
 * reconnect inbox data) and sends ticket commands (mark done, reopen, match, unmatch, urgent,
 * non-urgent). Push handlers first check the DTO and that it belongs to the current or a tracked
 * organisation. Events sent by the current user are skipped. The rest update the tickets model in
 * place, publish to the reactive subjects in _triggers and _trackers, or fall back to loading the
 * ticket from the server. Thread presence is held as an immutable array that is rebuilt from its
 * previous value on each change. Every ticket command turns the ticket identity into a DTO,
 * returns NoneChanged when that fails, and passes a builder lambda to
 * _PerformTicketActionWithRefreshAndOptionalRetry; the lambda stamps the command with the
 * LatestToken of the ticket it receives.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using Serilog;
using valviRel.Shared.Patient;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using valviRel.Shared;
using valviRel.Shared.Extensions;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        /// <summary>
        /// Removes the user from every active thread, then drops threads left with no active times.
        /// A thread whose only active user was this one therefore disappears from the published
        /// array instead of staying with nobody in it.
        /// </summary>
        private void _RemoveUserFromActiveThreads(valviRel.ServiceLayer.Entities.PatientThreadUser user)
        {
            _triggers.ActiveThreadChanges.UpdateFromExisting(activeThreads =>
                activeThreads
                    .Select(thread => thread.WithRemovedUser(user))
                    .FilterToImmutableArray(thread => thread.AnyActiveTimes));
        }
        
        private async Task _OnPushedSignalRUpdates(PatientThreadItemUpdate update)
        {
            // The null check only guards the notification logging. A null update is still
            // forwarded to _OnPushedThreadItem.
            if (update is not null && PatientThreadHelpers.GetPatientThreadItemFromType(update) is { } patientThreadItem)
                _pushUpdatesLogger.AddUpdateToLogIfNotifiable(patientThreadItem, update.UpdateCreatedTime);

            await _OnPushedThreadItem(update);
        }

        private async Task _OnPushedThreadHandleThreadModel(OrgId orgId, PatientThreadPatientId? patient, PatientThreadTicketItem mappedItem)
        {
            // A null patient, or a patient without a ValviRelId, is looked up as the shared
            // unmatched patient rather than by server id.
            var patientCaltetoId = patient?.ValviRelId;
            var ticketsModel = _dataModel.GetTicketsModel(orgId);
            var match = patientCaltetoId is not null
                ? ticketsModel.GetPatientByServerId(patientCaltetoId)
                : ticketsModel.GetUnmatchedPatient();

            // When the patient is already loaded, the pushed item is merged into the existing
            // model under the label "Push Thread Item" and no server load happens.
            if (match is not null)
            {
                ticketsModel.PerformPatientThreadTicketUpdate(match.Key, mappedItem, "Push Thread Item");
                return;
            }

            // For an unknown patient the item is fetched only if the note itself asks for a full
            // ticket load, or if the item already shows in a loaded folder or the unmatched
            // thread. Any other push for an unloaded patient is dropped.
            var shouldLoadFromSignalRNotification = mappedItem.Item is IPatientThreadActionableNote actionableNote &&
                                                    actionableNote.NotePushShouldTriggerFullTicketLoad();

            if (shouldLoadFromSignalRNotification 
                || ticketsModel.ItemAppearsIsInAnyLoadedFolder(mappedItem) 
                || ticketsModel.ItemAppearsInUnmatchedPatientThread(mappedItem))
            {
                await _RequestThenLoadTicket(orgId, patient?.PatientExternalIdentity, mappedItem.Identity, nameof(_OnPushedThreadHandleThreadModel));
            }
        }
        
        private void _HandleRaiseNotification(OrgId orgId, PatientIdentity? patientId, PatientThreadTicketItem item)
        {
            // Each guard returns quietly. No notification is raised for unapproved users, for
            // organisations other than the identity provider's current one, or for items that are
            // not unread in any folder.
            if (_dataModel.CurrentUserOrganisationApprovalStatus != OrganisationUserApprovalStatus.Approved) return;
            if (orgId.Id != _identityProvider.GetOrganisation().ValviRelId) return;
            var folders = _dataModel.GetSummaryModel(orgId).GetFoldersItemIsUnreadFor(item);
            if (folders.IsEmpty) return;

            // Only Florey items that are single patient responses produce a notification. The `as`
            // cast passes null when the item is not an actionable note, and a null result from
            // _MapNotification is never published.
            if (item.Item is PatientThreadFlorey {IsPatientSingleResponse: true})
            {
                var notification = _MapNotification(item.Identity, item.Item as IPatientThreadActionableNote, patientId, folders);
                if (notification is not null) _trackers.Notifications.SafeOnNext(notification);
            }
        }
        
        private void _OnPushPatientThreadTyping(NoteTypingReceive dto)
        {
            // The pattern is true when dto is null or when its OrganisationId is null, so it
            // covers both of those cases as well as a missing sender or ticket.
            if (dto is not { OrganisationId: not null } || dto.Sender is null || dto.TicketIdentity is null)
            {
                Log.Error("Patient Thread Typing: Invalid properties");
                return;
            }

            var orgModel = _dataModel.GetModelForCurrentOrg(true, nameof(_OnPushPatientThreadTyping));
            // A missing current org model, or a push for a different organisation, is ignored
            // without logging.
            if (orgModel is null || dto.OrganisationId != orgModel.OrgId.Id) return;
            
            var sender = dto.Sender.Map();
            // Ignores the current user's own typing echoed back by the server.
            if (sender.EqualsSafe(_dataModel.CurrentUser)) return;

            // Same patient lookup as for pushed items: by server id when PatientId is present,
            // otherwise the unmatched patient. Typing for a patient that is not loaded is dropped.
            var match = dto.PatientId is not null
                ? orgModel.TicketsModel.GetPatientByServerId(dto.PatientId)
                : orgModel.TicketsModel.GetUnmatchedPatient();

            if (match is null) return;

            // Publishes the organisation, the patient-scoped ticket identity and the mapped sender
            // to InboundTyping subscribers.
            _triggers.InboundTyping.SafeOnNext((orgModel.OrgId, new PatientTicketIdentity(match.Key, dto.TicketIdentity.MapTicketIdentity(nameof(_OnPushPatientThreadTyping))), sender));
        }

        private void _OnPushThreadActive(ThreadActiveReceive dto)
        {
            if (dto is null) {
                Log.Error("ThreadActive: Empty event");
                return;
            }
            if (dto.OrganisationId is null) {
                Log.Error("ThreadActive: Invalid OrganisationId");
                return;
            }
            if (dto.Sender is null) {
                Log.Error("ThreadActive: Invalid Sender");
                return;
            }

            var orgModel = _dataModel.GetModelForCurrentOrg(true, nameof(_OnPushThreadActive));
            if (orgModel is null || dto.OrganisationId != orgModel.OrgId.Id) return;

            var user = dto.Sender.Map();
            if (user.EqualsSafe(_dataModel.CurrentUser)) return;

            // TicketIdentity is not null-checked above. If the mapped identity is null,
            // _UpdateActiveThreads treats the push as the sender leaving every thread.
            _triggers.ActiveThreadChanges.UpdateFromExisting(activeThreads =>
                _UpdateActiveThreads(
                    activeThreads,
                    dto.TicketIdentity.MapTicketIdentity(nameof(_OnPushThreadActive)),
                    user
                ));
        }

        /// <summary>
        /// Returns a new array and leaves the input untouched. Example: threads A (user X) and B
        /// (user Y), with a push saying Y is active in C. Both A and B pass through
        /// WithUserActiveInTicket, C is appended as a new thread holding Y, and any thread left
        /// with no active times is filtered out. If C were already present, nothing would be
        /// appended.
        /// </summary>
        private ImmutableArray<ActiveThread> _UpdateActiveThreads(ImmutableArray<ActiveThread> activeThreads, valviRel.ServiceLayer.Entities.TicketIdentity ticket, valviRel.ServiceLayer.Entities.PatientThreadUser activeUser)
        {
            if (ticket == null!)
            {
                return activeThreads
                    .Select(x => x.WithRemovedUser(activeUser))
                    .FilterToImmutableArray(x => x.AnyActiveTimes);
            }
            
            // The timestamp comes from the thread pool scheduler's clock, so every thread updated
            // in this pass shares one time.
            var now = _schedulerProvider.ThreadPool.Now.DateTime;
            // Used only to decide whether a new thread is appended. The update of existing threads
            // runs over all of them either way.
            var threadStillActive = activeThreads.FirstOrDefault(x => x.Identity.EqualsSafe(ticket));
            return activeThreads
                .Select(x => x.WithUserActiveInTicket(ticket, activeUser, now))
                .Concat((threadStillActive is null) ? new[] { ActiveThread.CreateNewThread(ticket, activeUser, now) } : Array.Empty<ActiveThread>())
                .FilterToImmutableArray(x => x.AnyActiveTimes);
        }

        private async Task _OnHubReconnectDataPushInbox(HubReconnectDataInbox dto)
        {
            if (dto.OrganisationId is not {} orgIdValue)
            {
                Log.Error("Org Id unknown on Hub Reconnect push: Inbox");
                return;
            }
            // Reconnect data for an organisation that has no tracked model is ignored.
            if (_dataModel.GetTrackedModel(OrgId.Create(orgIdValue)) is not {} model) return;
            
            // Memberships are refetched only when the push is for the identity provider's current
            // organisation.
            if (_identityProvider.GetOrganisation().ValviRelId == dto.OrganisationId.GetValueOrDefault()) _organisationMembershipProvider.RefetchUserOrganisationMemberships();
            // Lets any initial or in-progress summary load settle before comparing, so the refetch
            // decision is made against loaded data rather than an empty model.
            await _WaitForSummaryModelIfEmptyOrLoadingInProgress(model.SummaryModel, nameof(_OnHubReconnectDataPushInbox));
            
            // Unread note ids are passed as a callback, so they are gathered only if
            // ShouldReFetchSummaryFromReconnect asks for them.
            var threadFetch = model.SummaryModel.ShouldReFetchSummaryFromReconnect(dto,
                () => model.TicketsModel.GetUnreadNoteServerIds(model.SummaryModel.GetFolders())
            );

            // A refetch reloads the summary and its unread items for that organisation. Otherwise
            // the model is only marked as matching the latest reconnect data.
            if (threadFetch.shouldRefetch)
            {
                await _LoadInitialSummaryAndInitialUnreadItems(model.OrgId, false, nameof(_OnHubReconnectDataPushInbox));
            }
            else
            {
                model.SummaryModel.MarkModelLatestDataFromReconnectPush();
            }
            
            Log.Information("Patient Thread Service: HubReconnectInbox push. Any changes: {anyChanges}. Reason: {threadReason}", threadFetch.shouldRefetch, threadFetch.rationale);
        }
        
        private async Task _BroadcastCurrentStatus(OrgId orgId, valviRel.Shared.DTO.PatientThreadUser? notifySingleUser = null)
        {
            // Nothing is sent when push-connected is disabled. NotifySingleUserId stays null when
            // no single user is given.
            if (_IsPushConnectedEnabled())
            {
                await _hubConnectedMethods.ConnectedStatus(new ConnectedStatus
                {
                    Status = _MapCurrentActiveStatus(),
                    OrganisationId = orgId.Id,
                    NotifySingleUserId = notifySingleUser?.ValviRelId,
                    MachineIdentifier = _systemCalls.GetMachineIdentifierSafe()
                });
            }
        }
        
        private async Task _WaitForSummaryModelIfEmptyOrLoadingInProgress(SummaryModel summaryModel, [CallerMemberName] string? callingContext = null)
        {
            // The lambda returns true to stop waiting. InitialEmpty with an uninitialised or
            // closed hub returns true at once, since no load can arrive over the hub. InitialEmpty
            // with a live hub, or LoadInProgress, keeps waiting. Stale and LoadComplete stop the
            // wait.
            await _systemCalls.TryPerformOnLoopFor(
                () =>
                {
                    switch (summaryModel.ModelInitialiseState)
                    {
                        case (SummaryModelLoadState.InitialEmpty):
                            var hubState = _GetLatestConnectionState();
                            if (hubState == HubConnectionState.Uninitialised || hubState == HubConnectionState.Closed)
                            {
                                return true;
                            }

                            return false;
                        case (SummaryModelLoadState.LoadInProgress):
                            return false;
                        case (SummaryModelLoadState.Stale):
                        case (SummaryModelLoadState.LoadComplete):
                            return true;
                        default:
                            // Any load state added later without a case here throws inside the
                            // polling loop.
                            throw new ArgumentOutOfRangeException();
                    }
                },
                TimeSpan.FromSeconds(5), 50);

            // The expected load state is logged only when the add-note-with-tags feature is
            // enabled.
            if (_IsPatientThreadAddNoteWithTagsEnabled())
                summaryModel.LogExpectedLoadStatePreThreadMapping(_dataModel.CurrentUser, callingContext);
        }
        
        private async Task<PatientThreadServiceResult> _MarkTicketDone(PatientThreadPatientTicket patientTicket, OrgId orgId)
        {
            // Returns NoneChanged without calling the API when the ticket identity cannot be
            // expressed as a DTO.
            var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
            if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
            // A ticket with no patient identity gives a null externalId, so the follow-up
            // get-ticket request is built without a patient.
            var externalId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();
            return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                {
                    var dto = new PatientTicketMarkDone
                    {
                        OrganisationId = orgId.Id,
                        TicketIdentity = dtoIdentity,
                        LatestToken = tick.LatestToken
                    };

                    return _InvokeOnApiClientAndCommandProcess(() =>
                            _ApiClientMarkTicketDoneAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
                },
                false,
                nameof(PatientThreadDTO.TicketMarkDone));
        }

        private async Task<PatientThreadServiceResult> _ReOpenTicket(PatientThreadPatientTicket patientTicket, OrgId orgId)
        {
            var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
            if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
            var externalId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();
            // Same shape as _MarkTicketDone, but passes true as the flag to
            // _PerformTicketActionWithRefreshAndOptionalRetry. Reopen is the only command here
            // that does so.
            return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                {
                    var dto = new PatientTicketReOpenTicket
                    {
                        OrganisationId = orgId.Id,
                        TicketIdentity = dtoIdentity,
                        LatestToken = tick.LatestToken
                    };

                    return _InvokeOnApiClientAndCommandProcess(() =>
                        _ApiClientReOpenTicketAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
                },
                true,
                nameof(PatientThreadDTO.TicketReOpen));
        }
        
         private async Task<PatientThreadServiceResult> _MatchPatientTicket(PatientThreadPatientTicket patientTicket,PatientIdentity patientIdentity, OrgId orgId)
         {
             var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
             if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
             // The new patient's external identity is sent both in the command and in the first
             // refresh request.
             var externalId = patientIdentity.ToPatientExternalIdentityDto();

             return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                 {
                     var dto = new PatientThreadMatchTicketWithExternalIdentity()
                     {
                         OrganisationId = orgId.Id,
                         PatientExternalIdentity = externalId,
                         TicketIdentity = dtoIdentity,
                         LatestToken = tick.LatestToken
                     };

                    // Two get-ticket requests are built: one under the new external identity and
                    // one with no identity. Together they cover the ticket's place before and
                    // after matching.
                    return _InvokeOnApiClientAndCommandProcess(() =>
                        _ApiClientMatchPatientTicketAndRefresh(orgId, dto,
                            _BuildGetTicketRequest(orgId, externalId, dtoIdentity),
                            _BuildGetTicketRequest(orgId, null, dtoIdentity)));
                 },
                 false,
                 nameof(PatientThreadDTO.MatchPatientToTicket)
             );
         }

         private async Task<PatientThreadServiceResult> _UnmatchPatientTicket(PatientThreadPatientTicket patientTicket, PatientIdentity existingPatientIdentity, OrgId orgId)
         {
             // Mirrors _MatchPatientTicket with the two refresh requests in the opposite order.
             // The command itself carries no patient identity.
             var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
             if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
             var externalId = existingPatientIdentity.ToPatientExternalIdentityDto();

             return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                 {
                     var dto = new PatientThreadUnmatchTicket()
                     {
                         OrganisationId = orgId.Id,
                         TicketIdentity = dtoIdentity,
                         LatestToken = tick.LatestToken
                     };
                    return _InvokeOnApiClientAndCommandProcess(() =>
                        _ApiClientUnmatchPatientFromTicketAndRefresh(orgId, dto,
                            _BuildGetTicketRequest(orgId, null, dtoIdentity),
                            _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));  // Pass through extId for call back on NP as its the previous extId that would have been unmatched off
                 },
                 false,
                 nameof(PatientThreadDTO.UnmatchPatientFromTicket)
             );
         }

         /// <summary>
         /// Follows the same identity-check, token and refresh pattern as _MarkTicketDone, sending
         /// PatientTicketMarkUrgent.
         /// </summary>
         private async Task<PatientThreadServiceResult> _MarkTicketUrgent(PatientThreadPatientTicket patientTicket, OrgId orgId)
         {
             var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
             if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
             var externalId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();
             return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                 {
                     var dto = new PatientTicketMarkUrgent()
                     {
                        OrganisationId = orgId.Id,
                        TicketIdentity = dtoIdentity,
                        LatestToken = tick.LatestToken
                     };

                    return _InvokeOnApiClientAndCommandProcess(() =>
                        _ApiClientMarkTicketUrgentAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
                 },
                 false,
                 nameof(PatientThreadDTO.TicketMarkUrgent)
                 );
         }
         
         /// <summary>
         /// Counterpart of _MarkTicketUrgent, sending PatientTicketMarkNonUrgent with the same
         /// identity check and refresh request.
         /// </summary>
         private async Task<PatientThreadServiceResult> _MarkTicketNonUrgent(PatientThreadPatientTicket patientTicket, OrgId orgId)
         {
             var dtoIdentity = patientTicket.Ticket.Identity.ToTicketIdentityDto();
             if (dtoIdentity is null) return PatientThreadServiceResult.NoneChanged;
             var externalId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();
             return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
                 {
                     var dto = new PatientTicketMarkNonUrgent
                     {
                         OrganisationId = orgId.Id,
                         TicketIdentity = dtoIdentity,
                         LatestToken = tick.LatestToken
                     };

                     return _InvokeOnApiClientAndCommandProcess(() =>
                         _ApiClientMarkTicketNonUrgentAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
                 },
                 false,
                 nameof(PatientThreadDTO.TicketMarkNonUrgent)
             );
         }
    }
}
