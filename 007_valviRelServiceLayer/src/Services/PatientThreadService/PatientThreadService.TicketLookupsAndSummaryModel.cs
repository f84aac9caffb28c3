/*
 * Part of the patient thread service. It adds helpers to the nested tickets model that find which
 * patient thread model a patient belongs to, and it holds the summary model's observable state.
 * The lookups read the latest snapshot of the thread state map. Matching for an incoming patient
 * tries the unmatched-patient key first, then the server id, then patient identity, and logs when
 * several keys compete. The summary model keeps load state, folders, users, the current patient,
 * group memberships and outcome labels as latest-value observables. These are created with the
 * object and disposed together, and membership pushes are applied only once loading has completed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using Serilog;
using static Valvirel.Library.Extensions.LatestValueObservable;
using PatientThreadFolder = valviRel.ServiceLayer.Entities.PatientThreadFolder;

#pragma warning disable 8629

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService :
        IDisposable, IPatientThreadService, IExternalEmailService
    {
        private partial class TicketsModel : IDisposable
        {
            /// <summary>
            /// Finds the map entry for an incoming patient, or null. For example, if two keys carry
            /// server id "A", an error is logged and the one whose identity matches is chosen, else
            /// the first. If no key has that server id, the whole map is searched by identity
            /// instead.
            /// </summary>
            private static KeyValuePair<PatientKey, PatientThreadModel>? _MatchExistingPair(ImmutableDictionary<PatientKey, PatientThreadModel> map, (PatientIdentity patientId, string serverId)? patientDetails)
            {
                // Resolves the candidate list: none gives null, one is returned directly, and
                // several are logged and narrowed by identity.
                KeyValuePair<PatientKey, PatientThreadModel>? _DoFirstMatchAndLogMultiple(
                    ImmutableArray<KeyValuePair<PatientKey, PatientThreadModel>> candidates,
                    string serverId,
                    PatientIdentity patientId)
                {
                    switch (candidates.Length)
                    {
                        case 0:
                            return null;
                        case 1:
                            return candidates[0];
                        default:
                            Log.Error("Patient Thread - multiple key matches on serverId: {serverId} {types}", serverId, _LogDescribeTypes(patientId));
                            // If no candidate's identity matches, the first candidate is used, so
                            // a non-empty list always yields a result.
                            return candidates.FirstOrDefaultStruct(x => x.Key.PatientIdentity?.IdentifiesSamePatient(patientId) == true) ?? candidates[0];
                    }
                }
                
                // A missing patient or an unmatched identity is routed to the shared
                // unmatched-patient key. The result is null if the map has no such entry.
                if (!patientDetails.HasValue || patientDetails.Value.patientId.IsUnmatched())
                {
                    return 
                        map.FirstOrDefaultStruct(x => x.Key.EqualsSafe(PatientKey.UnmatchedPatientKey));
                }
                
                var (patientId, serverId) = patientDetails.Value;
                
                // A null server id skips server matching entirely. The empty array then makes the
                // local function return null, so the search drops through to identity matching.
                var modelsForServerId = serverId != null
                    ? map.FilterToImmutableArray(x => x.Key.ServerId == serverId)
                    : ImmutableArray<KeyValuePair<PatientKey, PatientThreadModel>>.Empty;
                
                var outGroupMatch =
                    _DoFirstMatchAndLogMultiple(modelsForServerId, serverId, patientId);                
                
                if (outGroupMatch.HasValue)
                    return outGroupMatch.Value;

                // Sorting on a bool descending puts true first, so keys without a server id lead.
                // With keys (X, null) and (X, "B") for the same patient X, the key (X, null) is
                // returned.
                var identityMatches =
                    map
                        .Where(x => x.Key.PatientIdentity?.IdentifiesSamePatient(patientId)  == true)
                        .OrderByDescendingSafe(x => x.Key.ServerId == null) // prefer same patient without serverId to those with
                        .ToImmutableArray();
                 
                switch (identityMatches.Length)
                {
                    case 0:
                        return default(KeyValuePair<PatientKey, PatientThreadModel>?);
                    case 1:
                        return identityMatches[0];
                    default:
                        Log.Error("Patient Thread - multiple key matches on patientId: Types: {types}", _LogDescribeTypes(patientId));
                        // Ambiguity is logged but not fatal; the first key in the sorted order
                        // wins.
                        return identityMatches[0];
                }
            }  
            
            /// <summary>
            /// Returns the first model whose key's server id equals the argument, or null if there
            /// is none. A null argument matches keys that have no server id.
            /// </summary>
            private PatientThreadModel _TryGetPatientModelByServerId(string serverId)
                => _subjectThreadState.LatestValue.Values.FirstOrDefault(x => x.Patient.Key.ServerId == serverId);

            /// <summary>
            /// An unmatched identity uses a direct key lookup on the unmatched-patient key. Any
            /// other identity scans all models and returns the first one, in enumeration order,
            /// that identifies the same patient.
            /// </summary>
            private PatientThreadModel _TryGetModelForIdentity(PatientIdentity id)
                => id.IsUnmatched()
                    ? _GetPatientThreadModel(PatientKey.UnmatchedPatientKey)
                    : _GetAllThreadModels().FirstOrDefault(x => id.IdentifiesSamePatient(x.PatientIdentity));
            
            private PatientThreadModel _GetPatientThreadModel(PatientKey patient) 
                => _subjectThreadState.LatestValue.TryGet(patient);
            
            private IEnumerable<PatientThreadModel> _GetAllThreadModels()
                    => _subjectThreadState.LatestValue.Values;
            
            public delegate PatientIdentity CombinePatientIdentities(PatientIdentity existingFromKey, PatientIdentity inbound);
        }

        private partial class SummaryModel : IDisposable
        {
            private readonly ISystemCalls _systemCalls;
            
            private readonly LatestValueObservable<SummaryModelLoadState> 
                _subjectIsModelInitialised = 
                    CreateStructEquality(SummaryModelLoadState.InitialEmpty);
            
            private readonly LatestValueObservable<ImmutableArray<PatientThreadFolder>> 
                _subjectFolders = 
                    CreateStructEquality(ImmutableArray<PatientThreadFolder>.Empty);
           
            private readonly  LatestValueObservable<ImmutableArray<PatientThreadUserStatus>> 
                _subjectAllOrganisationUsers = 
                    CreateStructEquality(ImmutableArray<PatientThreadUserStatus>.Empty);
           
            /// <summary>
            /// Unlike the other observables, the current patient uses object equality and starts as
            /// null.
            /// </summary>
            private readonly  LatestValueObservable<IPatientDemographicsBasic?> 
                _subjectCurrentPatient = 
                    CreateObjectEquality<IPatientDemographicsBasic?>(null);

            private readonly LatestValueObservable<ImmutableArray<PatientThreadUserGroupMembership>> 
                _subjectUserGroups = 
                    CreateStructEquality(ImmutableArray<PatientThreadUserGroupMembership>.Empty);

            private readonly LatestValueObservable<ImmutableArray<Label>> 
                _conversationOutcomeLabels = 
                    CreateStructEquality(ImmutableArray<Label>.Empty);

            
            public SummaryModel(ISystemCalls systemCalls)
            {
                _systemCalls = systemCalls;
            }

            /// <summary>
            /// Disposes all six observables. Any new observable field must also be disposed here.
            /// </summary>
            public void Dispose()
            {
                _subjectIsModelInitialised.Dispose();
                _subjectFolders.Dispose();
                _subjectAllOrganisationUsers.Dispose();
                _subjectCurrentPatient.Dispose();
                _subjectUserGroups.Dispose();
                _conversationOutcomeLabels.Dispose();
            }

            public SummaryModelLoadState ModelInitialiseState 
                => _subjectIsModelInitialised.LatestValue;

            /// <summary>
            /// Diagnostic only: it logs suspicious summary state before thread mapping but never
            /// changes state. The state and folder count are read once, so the log reports the
            /// values that were checked.
            /// </summary>
            public void LogExpectedLoadStatePreThreadMapping(
                PatientThreadUser currentUser,
                string callingContext)
            { 
                var state = ModelInitialiseState;
                var folderCount = _subjectFolders.LatestValue.Length;

                _();
                 
                void _()
                {
                    void LogUnexpected()  
                        => Log.Error(
                            "Patient Thread: Pre Thread Mapping Summary state: {callingContext} {state} {currentUser} {folders}", 
                            callingContext, 
                            state, 
                            currentUser?.Id, 
                            folderCount);
                    
                    // InitialEmpty and LoadInProgress are always logged. Stale and LoadComplete
                    // are logged only when there is no current user or there are zero folders. Any
                    // other enum value throws.
                    switch (state)
                    {
                        case SummaryModelLoadState.InitialEmpty:
                        case SummaryModelLoadState.LoadInProgress: 
                            LogUnexpected();
                            break;
                        
                        case SummaryModelLoadState.Stale:
                        case SummaryModelLoadState.LoadComplete:
                            if (currentUser == null || folderCount == 0)                      
                                LogUnexpected();
                            break;
                        
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            
            public bool IsUnreadByAnyUserOrUserGroups(PatientThreadTicketItem item) 
                => _GetFoldersItemUnreadFor(item).Any();

            /// <summary>
            /// True if the user is a member of the group now, or if their id was in the group's
            /// member snapshot taken when the note was created. A null snapshot leaves only the
            /// current-membership check.
            /// </summary>
            public bool IsCurrentUserMemberForNote(PatientThreadUser currentUser, PatientThreadUserGroup userGroup, ImmutableArray<string>? userIdsInGroupAtNoteCreate) 
                => _IsCurrentUserMember(userGroup) 
                    || (userIdsInGroupAtNoteCreate?.Contains(currentUser?.Id) == true);
                
            public bool IsCurrentUserMember(PatientThreadUserGroup userGroup) => _IsCurrentUserMember(userGroup);

            public bool UserHasConfirmedMembership(PatientThreadUserGroup userGroup) => _UserHasConfirmedMembership(userGroup);

            public bool OnUserGroupMembershipPush(
                PatientThreadUser? currentUser, 
                PatientThreadUserGroup userGroup, 
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUserGroupChanged.Membership>? members)
            {
                // Pushes are ignored, and false is returned, when there is no current user id or
                // loading has not completed.
                if (currentUser?.Id is not { } currentUserId
                    || ModelInitialiseState is not SummaryModelLoadState.LoadComplete)
                    return false;
                    
                // Finds the current user's entry in the pushed list. A null list or a missing
                // entry is treated as not a member. For example, an entry for "u1" with
                // confirmation false gives member true and confirmed false.
                var selfMembership = 
                        members?.FirstOrDefault(x => x.UserId == currentUserId);

                return _OnUserGroupMembershipPush(
                    userGroup, 
                    selfMembership != null, 
                    selfMembership?.UserHasConfirmedMemberShip == true);
            }

            /// <summary>
            /// A server-call change sets membership and confirmation to the same value. It skips
            /// the user and load-state checks that the push path applies.
            /// </summary>
            public void ChangeMembershipFromServerCall(PatientThreadUserGroup userGroup, bool isMember)
                => _OnUserGroupMembershipPush(
                    userGroup, 
                    isMember, 
                    isMember);
        }
    }
}
