using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using DesktopPatientThreadPatientTickets = Valvirel.Ticket.PublicDto.PatientThreadPatientTickets;
using DesktopPatientThreadTicket = Valvirel.Ticket.PublicDto.PatientThreadTicket;
using DesktopPatientThreadTicketDetails = Valvirel.Ticket.PublicDto.PatientThreadTicketDetails;
using DesktopTicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using DesktopPatientThreadTicketChangeRequest = Valvirel.Ticket.PublicDto;
using Serilog;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService: IDisposable, IPatientThreadService, IExternalEmailService
    {
        private async Task<PatientThreadServiceResult> _AddTicketLabel(PatientThreadPatientTicket patientTicket, OrgId orgId, string labelCode, string otherDescription)
        {
            var dtoIdentity = PatientThreadHelpers.ToTicketIdentityDto(patientTicket.Ticket.Identity, true);

            // A ticket identity that cannot be turned into a DTO gives NoneChanged and no server
            // call.
            if (dtoIdentity == null) return PatientThreadServiceResult.NoneChanged;

            var externalId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();
            // canRetry is false, so a failed add is followed by a refresh of the conversation but
            // is not repeated.
            return await _PerformTicketActionWithRefreshAndOptionalRetry(patientTicket, tick =>
            {
                var dto = new DesktopPatientThreadTicketChangeRequest.AddLabelRequest
                {
                    LabelCode = labelCode,
                    OrganisationId = orgId.Id,
                    TicketIdentity = dtoIdentity,
                    OtherDescription = otherDescription == string.Empty ? null : otherDescription,
                    LatestToken = tick.LatestToken
                };
                return _InvokeOnApiClientAndCommandProcess(() => _ApiClientAddTicketLabelAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity)));
            }, false, "AddTicketLabel");
        }

        #region Ticket Request helpers

        private async Task<PatientThreadServiceResult> _PerformTicketActionWithRefreshAndOptionalRetry(PatientThreadPatientTicket ticket, Func<PatientThreadTicket, Task<bool>> fnCommand, bool canRetry, string context)
        {
            // The first attempt always uses the ticket as it was passed in, so a stale LatestToken
            // can make it fail; only then is the conversation refreshed.
            if (await fnCommand(ticket.Ticket)) return PatientThreadServiceResult.FromServerResult(true);

            var refreshed = await _ForceRefreshThread(ticket.PatientTicketIdentity, context);
            // A failed refresh or canRetry being false ends here with a failed result, so a
            // command is never run more than twice.
            if (refreshed == null || !canRetry)
            {
                Log.Information("Patient Thread: {context} failed, refreshed conversation, no retry", context);
                return PatientThreadServiceResult.FromServerResult(false);
            }
            // The retry gets the refreshed ticket so the command can read its newer LatestToken.
            var retrySuccess = await fnCommand(refreshed);
            Log.Information("Patient Thread: {context} failed, refreshed conversation, retried: {retrySuccess}", context, retrySuccess);
            return PatientThreadServiceResult.FromServerResult(retrySuccess);
        }

        private async Task<PatientThreadServiceResult> _InvokeMarkNotesAsReadWithBackup(PatientIdentity patientIdentity, OrgId orgId, DesktopTicketIdentity dtoIdentity, IEnumerable<IPatientThreadActionableNote> items)
        {
            // Only notes the current user has not read are sent; when none are left the server is
            // never called.
            var dtoItemIds = items.Where(x => x.IsUnreadByCurrentUser()).Select(x => x.ServerId).ToImmutableArray();
            if (dtoItemIds.IsEmpty) return PatientThreadServiceResult.NoneChanged;

            var externalId = patientIdentity?.ToPatientExternalIdentityDto();
            var dto = new DesktopPatientThreadTicketChangeRequest.PatientNoteTags
            {
                OrganisationId = orgId.Id,
                PatientExternalIdentity = externalId,
                PatientThreadItemIds = dtoItemIds
            };
            return PatientThreadServiceResult.FromServerResult(await _InvokeOnApiClientAndCommandProcess(() => _ApiClientMarkNoteReadAndRefresh(orgId, dto, _BuildGetTicketRequest(orgId, externalId, dtoIdentity))));
        }

        private async Task<(bool Success, T Result)> _PerformWithOrgIdAndThread<T>(PatientTicketIdentity identity, string context, Func<OrgId, PatientThreadPatientTicket, Task<T>> fnPerform)
        {
            // Without a current org model there is no OrgId to send, so the action is not
            // performed.
            var model = _dataModel.GetModelForCurrentOrg(false, nameof(_PerformWithOrgIdAndThread));
            if (model == null)
            {
                Log.Error("Patient Thread: Unset OrgId: {context}", context);
                return (false, default);
            }

            // Server doesn't have local Identifiers, exit early
            if (identity.IsLocal) return (false, default);

            // Get thread from user + identity, warn if can't find
            var conversation = model.TicketsModel.GetPatientTicket(identity);
            if (conversation == null)
            {
                Log.Error("Could not find patient conversation for {identity}: {context}", identity.GetLogId(), context);
                return (false, default);
            }

            var res = await fnPerform(model.OrgId, conversation);
            return (true, res);
        }

        private async Task<PatientThreadPatient> _GetOrCreatePatientThreadPatientFromPrincipalSystem(TicketsModel ticketsModel, PatientIdentity patientIdentity)
        {
            var existing = ticketsModel.TryGetPatientThreadPatient(patientIdentity);
            // An existing patient is returned after demographics are filled in if they were
            // missing.
            if (existing != null) return await _TryUpdateDemographicsFromPrincipalSystemIfMissing(ticketsModel, existing);

            // NEW THREAD without server Id for pt identity, so won't be able to query detailed info for it from server
            // Thread may be generated from multiple pt identities, or otherwise ignore in server with aggregation
            var result = await _CreatePatientThreadPatientFromPrincipalSystemWithoutServerId(ticketsModel, patientIdentity, Actions.Empty<PatientKey>);
            // Null when the thread could not be created or found again in the model.
            return result?.Patient;
        }

        private async Task<PatientThreadPatientTicket> _GetOrLoadTicketFromServerIfMissingOrStale(PatientThreadService.PerOrgModel model, PatientIdentity patientId, TicketIdentity ticketIdentity, [CallerMemberName] string context = null)
        {
            // A ticket already fully loaded in the model is returned without any server request.
            var foundTicket = model.TicketsModel.TryGetFullyLoadedTicket(patientId, ticketIdentity);
            if (foundTicket != null) return foundTicket;

            var dtoIdentity = patientId?.ToPatientExternalIdentityDto();
            var requestTicket = await _RequestThenLoadTicket(model.OrgId, dtoIdentity, ticketIdentity, context);
            if (requestTicket != null)
            {
                var key = requestTicket.Patient.Key;
                var newCombinedPtIdentity = _GetUpdatedCombinedPrincipalSystemIdentityWithExisting(key, patientId);
                // The combined identity is written back so the local identifiers stay attached to
                // the server thread for later matching.
                if (newCombinedPtIdentity != null) model.TicketsModel.UpdateWithCombinedIdentifiers(key, newCombinedPtIdentity);
                return requestTicket;
            }

            // An unmatched patient has no principal-system identity to build a local thread from,
            // so a failed load stays null.
            if (patientId.IsUnmatched()) return null;

            // If can't load server, it MAY be because the thread DOES exist but the detailed info (demographics, participant, or
            // tickets themselves) are not sync'd. The patient may be completely unknown to the backend, ie: a NEW patient
            var thread = await _CreatePatientThreadPatientFromPrincipalSystemWithoutServerId(model.TicketsModel, patientId, k => Log.Error("Patient Thread: Creating Empty Model without ServerId: Types: {logPatientTypes}", _LogDescribeTypes(k.PatientIdentity)));
            // The new local thread has no tickets, so this can still be null when the thread was
            // only just created.
            return thread?.GetPatientTicket(ticketIdentity);
        }

        private async Task<PatientThread> _CreatePatientThreadPatientFromPrincipalSystemWithoutServerId(TicketsModel ticketsModel, PatientIdentity patientId, Action<PatientKey> fnLogPatientThreadCreation)
        {
            // Create the thread, ONLY if it does not exist
            // The created thread will contain no tickets, because tickets are Id'd by a backend generated Id
            // This isn't ideal, because without a backend store, neither will we know the other corresponding clinical ids OR tickets
            // for this thread until we sync it and receive the combined PatientIdentity (which will have the server Id included)
            var existing = ticketsModel.TryGetPatientThread(patientId);
            // An existing thread is returned as is, so the creation callback and its logging only
            // run for a new thread.
            if (existing != null) return existing; // exit if found

            (PatientIdentity, string)? defIdentityUpdatePatient = (patientId, null);
            ticketsModel.CreateUpdatePatientThread(defIdentityUpdatePatient,
                (existFromKey, inbound) => inbound.Combine(existFromKey), // server id matched identity should take precendence for local patients
                k =>
                {
                    fnLogPatientThreadCreation(k);
                    var pt = PatientThreadModel.Empty(PatientThreadPatient.CreateEmptyFromKey(k), ticketsModel.ChangeHandler);
                    return pt;
                },
                x => x,
                ImmutableArray<TicketIdentity>.Empty);

            // Set patient demographics from principal systems
            var foundPatient = ticketsModel.TryGetPatientThreadPatient(patientId);
            // The thread was just created, so failing to find its patient means the model did not
            // keep it; null is returned instead of a thread without demographics.
            if (foundPatient == null)
            {
                Log.Error("Patient Thread: Created PatientThreadPatient without server Id, could not re-fetch from model. PatientId {patientId}", _LogDescribeTypes(patientId));
                return null;
            }

            await _TryUpdateDemographicsFromPrincipalSystemIfMissing(ticketsModel, foundPatient);
            return ticketsModel.GetPatientThread(foundPatient.Key);
        }

        private PatientIdentity _GetUpdatedCombinedPrincipalSystemIdentityWithExisting(PatientKey existingKey, PatientIdentity principalSystemIdentity)
        {
            // Null means there is nothing to update, for every early return in this method.
            if (principalSystemIdentity == null) return null; // can't set new if no new
            if (existingKey == null)
            {
                Log.Warning("GetUpdatedCombinedPrincipalSystemIdentityWithExisting: Unexpected null PatientKey");
                return null;
            }
            var serverIdentity = existingKey.PatientIdentity;
            // A reference match means the identity already came from this key, so there is nothing
            // to merge.
            if (ReferenceEquals(serverIdentity, principalSystemIdentity)) return null; // ok, no new identifiers
            if (serverIdentity == null)
            {
                Log.Warning("PatientThread: Attempted to update unmatched patient identity with non-null identity");
                return null;
            }

            // IMPORTANT SHORTCUT:
            // only send new identifiers
            // if we're sending identifiers that are the same but with new values, we may not end up tracking this thread at the server
            // replace : pseudo update that we don't want to happen
            // exists  : doesn't need to happen because we know already
            // new     : required to happen to update server
            var newIdentifers = principalSystemIdentity.Identifers.FilterToImmutableList(x => serverIdentity.Identifers.None(y => y.EqualsSafe(x)));

            if (newIdentifers.IsEmpty) return null; // no new identifiers in which case, ok
            Log.Information("Patient Thread: Loaded patient thread without merging all patient identifiers. Overriding to keep local principal system identifier.\nMissing Identifier Types: {missingIdentifierTypes}", newIdentifers.ToImmutableArray(x => x.Type.GetDescription()));

            // Thread load wouldn't be possible without local system identifiers. These are also used to match again later. We do NOT want to remove these.
            return principalSystemIdentity.Combine(serverIdentity);
        }

        private async Task<PatientThreadPatientTicket> _RequestThenLoadTicket(OrgId orgId, PatientExternalIdentityDto externalIdentity, TicketIdentity ticketIdentity, [CallerMemberName] string context = null)
        {
            var dtoIdentity = PatientThreadHelpers.ToTicketIdentityDto(ticketIdentity, true);
            if (dtoIdentity == null) return null;

            using (PushProperty.Push("PatientThreadMethod", $"LoadTicket_{context}"))
            {
                // We use the _dataModel level (not model.LogAnalyticsFromModelActionEventTimer(_patientThreadTracker.TrackMergedConversation)) because we don't wnat the eventTimer
                // to be disposed until the inner load Command has completed
                var eventTimer = _patientThreadTracker.TrackFetchedTicket(_systemCalls.NewStopwatch());

                // Request: batch demographics, users, tags, ticket, and team directory
                var request = _BuildGetTicketRequest(orgId, externalIdentity, dtoIdentity);
                // The server wait mark is placed after the fetch so the timer splits network time
                // from local mapping time.
                var fetchedDto = await _InvokeOnApiClient(x => _GetTicketWithResponseLogged(x, request, context));

                // There may be data missing here that isn't due to a server load error
                // We could highlight this to the user, because it affects their model
                eventTimer.MarkServerWaitTimeComplete();

                // No logging required, missing data is already logged to server elsewhere
                var loaded = await _LoadAndMapTicket(orgId, fetchedDto);
                eventTimer.Completed(null);
                // The model is read again by key and ticket identity so the caller gets the entry
                // now stored, not the DTO result.
                return loaded != null ? _dataModel.GetTicketsModel(orgId).GetPatientTicket(loaded.Key, ticketIdentity) : null;
            }
        }

        private Task _LoadAndMapEmailContactList()
        {
            return _PerformWithOrgId(async orgId =>
            {
                var contactsResult = await ApiClientResponseHandler.ExternalEmailGetContactsWithResponse(_apiClient, orgId.Id, string.Empty);
                var newContacts = ImmutableArray.CreateBuilder<EmailContact>();
                // Each list is added only when present; a failed call or absent lists still
                // replace the model's contacts, possibly with an empty array.
                if (contactsResult.Success && contactsResult.Result.OrganisationContacts.HasValue)
                {
                    newContacts.AddRange(contactsResult.Result.OrganisationContacts.Value.Select(c => _MapEmailContact(c, EmailContactSourceType.OrganisationContact)));
                }
                if (contactsResult.Success && contactsResult.Result.NationalContacts.HasValue)
                {
                    newContacts.AddRange(contactsResult.Result.NationalContacts.Value.Select(c => _MapEmailContact(c, EmailContactSourceType.NationalContact)));
                }
                _dataModel.GetEmailModel(orgId).SetContacts(newContacts.ToImmutableOptimized());
            });
        }

        private Task _LoadSubscribedDirectories()
        {
            return _PerformWithOrgId(async orgId =>
            {
                var subscribedDirectoriesResult = await ApiClientResponseHandler.ExternalEmailGetSubscribedDirectoriesWithResponse(_apiClient, orgId.Id);
                // On failure or a null result the subscribed directories already in the model are
                // left unchanged.
                if (subscribedDirectoriesResult.Success && subscribedDirectoriesResult.Result != null)
                {
                    _dataModel.GetEmailModel(orgId).SetSubscribedDirectories(subscribedDirectoriesResult.Result.SubscribedDirectories, subscribedDirectoriesResult.Result.OrganisationDirectoryId);
                }
            });
        }

        #endregion

        #region Ticket Tags Load

        private async Task _LoadAndMapTicketsForPatient(OrgId orgId, PatientIdentity patientId, DesktopPatientThreadPatientTickets ticketsDto)
        {
            // Warnings
            if (ticketsDto == null)
            {
                Log.Error("Patient Thread: null Patient Thread Patient Tickets DTO");
                return;
            }

            // this is a precaution for currently returned thread that is empty because patient has no tickets with the Hub yet
            if (ticketsDto.IsEmpty)
            {
                var ticketsModel = _dataModel.GetTicketsModel(orgId);
                (PatientIdentity, string)? defIdentityUpdatePatient = (patientId, null); // force empty new thread

                ticketsModel.CreateUpdatePatientThread(defIdentityUpdatePatient,
                    // server id matched identity should take precendence for local patients
                    (existFromKey, inbound) => existFromKey.Combine(inbound),
                    key =>
                    {
                        var initial = PatientThreadModel.Empty(PatientThreadPatient.CreateEmptyFromKey(key), ticketsModel.ChangeHandler);
                        // A newly created thread gets the same all-tickets mark as an existing one
                        // updated through the next argument.
                        initial.UpdateFromExisting(x => x.MarkHasAllTicketsFromEmpty());
                        return initial;
                    },
                    pt => pt.MarkHasAllTicketsFromEmpty(),
                    ImmutableArray<TicketIdentity>.Empty);
                return;
            }

            // No logging required, missing data is already logged to server elsewhere
            var entityMap = PatientThreadEntityMap.CreateMap(_dataModel.GetSummaryModel(orgId), ticketsDto.Users, ticketsDto.UserGroups, ticketsDto.ReferencedPatients);
            // isAllTicketsForPatient is true because this response lists every ticket the patient
            // has.
            await _LoadAndMapTransportItems(orgId, ticketsDto.Patient, ticketsDto.Tickets, entityMap, false, isAllTicketsForPatient: true, shouldLoadDemographicsIfMissing: true);
        }

        #endregion

        #region Ticket Load

        private async Task<PatientThreadPatient> _LoadAndMapTicket(OrgId orgId, DesktopPatientThreadTicket ticket)
        {
            // Null-conditional access lets a null ticket reach the overload below, which logs it
            // and returns null.
            var entityMap = PatientThreadEntityMap.CreateMap(_dataModel.GetSummaryModel(orgId), ticket?.Users, ticket?.UserGroups, ticket?.ReferencedPatients);
            return await _LoadAndMapTicket(orgId, ticket, entityMap, expectedThreadFullyLoadedState: true, shouldLoadDemographicsIfMissing: true);
        }

        private async Task<PatientThreadPatient> _LoadAndMapTicket(OrgId orgId, DesktopPatientThreadTicketDetails ticketDto, PatientThreadEntityMap entityMap, bool expectedThreadFullyLoadedState, bool shouldLoadDemographicsIfMissing)
        {
            // Non-critical error: this is because we can guarantee the ticket we're loading will be there
            if (ticketDto == null)
            {
                Log.Error("Patient Thread: null Patient Thread Ticket DTO");
                return null;
            }

            return await _LoadAndMapTransportItems(orgId, ticketDto.Patient, ImmutableArray.Create(ticketDto), entityMap, expectedThreadFullyLoadedState, false, shouldLoadDemographicsIfMissing);
        }
        #endregion

        #region Helpers
        private PatientThreadPatient _TryMapPatientThreadPatient(PatientKey patientKey, PatientIdentity patientId, PatientThreadPatientDetails dto)
        {
            if (dto == null) return null;

            // Load demographics information
            // Generic or light patient for light-weight responses (but not each time because identity/structure could have these on their own names)
            if (!dto.DemographicsLastRefreshed.HasValue) return default; // don't log here as this may be an empty Supplemental dto PatientThreadPatient
            var demographics = TryGetDemographicsFromServerData(patientId, dto);
            if (demographics == null) return default; // Don't log here, there is some state when the PT is generated with just identifiers

            var demographicsLastRefreshed = dto.DemographicsLastRefreshed.Value;
            return PatientThreadPatient.CreateFull(patientKey, demographicsLastRefreshed, demographics);
        }
        #endregion

        #region Response Builder

        private static DesktopPatientThreadTicketChangeRequest.GetTicketRequest _BuildGetTicketRequest(OrgId orgId, PatientExternalIdentityDto externalIdentity, DesktopTicketIdentity ticketIdentity)
        {
            return new DesktopPatientThreadTicketChangeRequest.GetTicketRequest
            {
                OrganisationId = orgId.Id,
                Patient = externalIdentity,
                TicketIdentity = ticketIdentity
            };
        }

        private static DesktopPatientThreadTicketChangeRequest.GetTicketsForPatientRequest _BuildGetTicketsForPatientRequest(OrgId orgId, PatientExternalIdentityDto externalIdentity)
        {
            return new DesktopPatientThreadTicketChangeRequest.GetTicketsForPatientRequest
            {
                OrganisationId = orgId.Id,
                Patient = externalIdentity
            };
        }

        private static DesktopPatientThreadTicketChangeRequest.UpdatePatientsRequest _BuildUpdatePatientsRequest(OrgId orgId, PatientExternalIdentityDto externalIdentity, IPatientDemographicsBasic demographics)
        {
            return new DesktopPatientThreadTicketChangeRequest.UpdatePatientsRequest
            {
                OrganisationId = orgId.Id,
                Patients = ImmutableArray.Create(PatientThreadHelpers.BuildUpdatedPatientThreadPatient(externalIdentity, demographics)),
            };
        }

        private async Task<WrappedHttpResult<DesktopPatientThreadTicketChangeRequest.TicketSummary>> _ApiClientAddTicketAndRefresh(OrgId orgId, PatientIdentity patientId, Valvirel.Ticket.PublicDto.PatientTicketCreate ticketCreate, DesktopPatientThreadTicketChangeRequest.GetTicketsForPatientRequest request, [CallerMemberName] string context = null)
        {
            var added = await ApiClientResponseHandler.PatientThreadAddTicketWithResponse(_apiClient, ticketCreate);
            // When the add fails no refresh happens and null is returned, not the failed result.
            if (!added.Success) return null;

            var fetched = await _GetTicketsForPatientWithResponseLogged(_apiClient, request, context);
            // The add result is returned even when the refresh fails; the model is then only
            // updated by a later load.
            if (fetched.Success) await _LoadAndMapTicketsForPatient(orgId, patientId, fetched.Result);
            return added;
        }
        #endregion
    }
}
