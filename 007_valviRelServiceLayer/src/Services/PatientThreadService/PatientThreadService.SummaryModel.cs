/*
 * Holds the client-side state of the patient-thread summary: organisation users with their
 * presence status, the current user's group memberships, folders, conversation outcome labels, the
 * current patient and a load state. Each piece sits in a subject-like field with a latest value
 * and update calls, so callers either read a snapshot or subscribe through the GetObservable
 * methods. The load state goes from InitialEmpty to LoadInProgress to LoadComplete through
 * PerformSummaryLoadOnModel, and falls back to Stale or InitialEmpty through MarkModelStale.
 * ShouldReFetchSummaryFromReconnect compares that state and the local data with hub reconnect data
 * to decide whether to reload. Membership pushes update both the group list and the folders,
 * because folder flags and team children are derived from membership.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Serilog;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using PatientThreadFolder = valviRel.ServiceLayer.Entities.PatientThreadFolder;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    // ReSharper disable once ClassNeverInstantiated.Global - Used through Foundation Bootstrapper
    public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
    {
        private partial class SummaryModel : IDisposable
        {
            /// <summary>
            /// Applies a pushed membership only when the member or confirmed flag differs from the
            /// local one, and returns true when the group was not yet in the local list, even if
            /// nothing was changed.
            /// </summary>
            private bool _OnUserGroupMembershipPush(PatientThreadUserGroup userGroup, bool serverIsMember, bool serverHasConfirmedMembership) {
                PatientThreadUserGroupMembership? existMembership = _subjectUserGroups.LatestValue.FirstOrDefault(x => x.UserGroup.EqualsSafe(userGroup));
                bool existMembershipExists = existMembership != null;
                bool existIsMember = existMembership is { UserIsMember: true };
                // A missing group counts as not a member and not confirmed, so a push of (false,
                // false) for an unknown group updates nothing yet still returns true.
                bool existHasConfirmedMembership = existMembershipExists && existMembership.UserHasConfirmedMembership;

                // ReSharper disable once InvertIf - Grouping Bools
                if (existIsMember != serverIsMember || existHasConfirmedMembership != serverHasConfirmedMembership) {

                    // Update User Group
                    _subjectUserGroups.UpdateFromExisting(exist => {
                        PatientThreadUserGroupMembership newMembership = new PatientThreadUserGroupMembership(userGroup, serverIsMember, serverHasConfirmedMembership);
                        // Searches the list handed to the updater rather than reusing
                        // existMembership, so Replace targets an element of that exact list, and
                        // Add is used when the group is absent.
                        PatientThreadUserGroupMembership? existExistMembership = exist.FirstOrDefault(x => x.UserGroup.EqualsSafe(userGroup));
                        return existExistMembership == null
                            ? exist.Add(newMembership)
                            : exist.Replace(existExistMembership, newMembership);
                    });

                    // The user's membership of a group can affect whether the folder should be displayed - in the
                    // case of MyTeams the membership was previously server authoritative, now its client local hence we update.
                    _subjectFolders.UpdateFromExisting(exist => exist.ToImmutableArray(e => {
                        switch (e.ViewType) {
                            case FolderViewType.UserGroupInbox:
                            case FolderViewType.PatientSingleResponse:
                            case FolderViewType.Failed:
                            case FolderViewType.PracticeGroupTeams:
                                // Only the folder whose EntityId is this group's id takes the new
                                // membership; every other folder of these types is returned
                                // unchanged.
                                return e.EntityId == userGroup.Id ? e.WithChangedMembership(serverIsMember) : e;
                            case FolderViewType.ToAssign:
                            case FolderViewType.ToAssignTriageAdmin:
                            case FolderViewType.ToAssignTriageMedical:
                            case FolderViewType.PatientAppointmentRequest:
                            case FolderViewType.ToAssignTriageSelfReferral:
                                // Triage and assign folders carry both flags, so a push that
                                // changes only the confirmed flag still reaches them.
                                return e.EntityId == userGroup.Id ? e.WithHasConfirmedFolderMembership(serverIsMember, serverHasConfirmedMembership) : e;
                            case FolderViewType.MyTeams: {
                                // Rebuilds the children from the group list, relying on the group
                                // update above having been applied, so the pushed membership is
                                // reflected; with groups a (member) and b (not member), MyTeams
                                // gets [a].
                                ImmutableArray<string> childIds = _subjectUserGroups.LatestValue.Where(x => x.UserIsMember).ToImmutableArray(x => x.UserGroup.Id);
                                return e.WithChangedChildEntityIds(childIds);
                            }
                            case FolderViewType.OtherTeams: {
                                // The complement of MyTeams: with the same example, OtherTeams
                                // gets [b].
                                ImmutableArray<string> childIds = _subjectUserGroups.LatestValue.Where(x => !x.UserIsMember).ToImmutableArray(x => x.UserGroup.Id);
                                return e.WithChangedChildEntityIds(childIds);
                            }
                            default:
                                return e;
                        }
                    }));
                }

                return !existMembershipExists;
            }

            /// <returns>Only throws ArgumentOutOfRangeException when the input enum value is invalid, which should be prevented by the code.</returns>
            /// <exception cref="ArgumentOutOfRangeException"> Indicates the input status enum value is invalid</exception>
            // ReSharper disable once CognitiveComplexity
            public (bool shouldRefetch, string? rationale) ShouldReFetchSummaryFromReconnect(HubReconnectDataInbox hubReconnectData, Func<ImmutableHashSet<string>> fnGetUnreadNoteServerIds)
            {
                // Reads the state once so the switch works on a single value.
                SummaryModelLoadState loadState = ModelInitialiseState;
                switch (loadState) {
                    case SummaryModelLoadState.InitialEmpty:
                        return (true, "InitialEmpty");
                    case SummaryModelLoadState.LoadInProgress:
                    case SummaryModelLoadState.LoadComplete:
                        // A load is running or the data is current, so a reconnect does not
                        // trigger another fetch.
                        return (false, null);
                    case SummaryModelLoadState.Stale: {
                        // This intentionally keeps unread rows which may be deleted,
                        // consider as extra safer logic to not stick around too long
                        ImmutableHashSet<string> currentUserInGroups = _subjectUserGroups.LatestValue.Where(x => x.UserIsMember).ToImmutableHashSet(x => x.UserGroup.Id);
                        // Server-listed group ids the user is not a local member of; a null list
                        // counts as empty. Example: server sends [a, b] and the user is locally a
                        // member of [a], giving [b] and the rationale "MissingUserGroups 1: b".
                        ImmutableList<string> missingMemberships = (hubReconnectData.PatientThreadUserUserGroupIds ?? ImmutableArray<string>.Empty).FilterToImmutableList(x => !currentUserInGroups.Contains(x));
                        if (missingMemberships.Any()) {
                            return (true, $"MissingUserGroups {missingMemberships.Count}: {missingMemberships.ToCommaSeperated()}");
                        }

                        // The unread ids are only requested once the membership check has passed,
                        // so the delegate runs only in this branch.
                        ImmutableHashSet<string> unread = fnGetUnreadNoteServerIds();
                        ImmutableList<string> missingUnreadItems = (hubReconnectData.UnreadPatientThreadNoteIds ?? ImmutableArray<string>.Empty).FilterToImmutableList(x => !unread.Contains(x));
                        if (missingUnreadItems.Any()) {
                            return (true, $"MissingUnreadNotes {missingUnreadItems.Count}: {missingUnreadItems.ToCommaSeperated()}");
                        }

                        // Only ids the server has but the client lacks force a refetch; extra
                        // local ids do not.
                        return (false, null);
                    }
                    default:
                        // Reached only for a value outside the named states.
                        throw new ArgumentOutOfRangeException();
                }
            }

            public IObservable<SummaryModelLoadState> GetObservableSummaryLoadState() => _subjectIsModelInitialised.GetObservable();

            public IObservable<ImmutableArray<PatientThreadUserStatus>> GetObservableUserStatus() => _subjectAllOrganisationUsers.GetObservable();
            /// <summary>
            /// Projects memberships to their groups, so subscribers also get a new array when only
            /// a membership flag changes.
            /// </summary>
            public IObservable<ImmutableArray<PatientThreadUserGroup>> GetObservableAllUserGroups() => _GetObservableAllUserGroups();
            public IObservable<IPatientDemographicsBasic?> GetObservableCurrentPatient() => _subjectCurrentPatient.GetObservable();
            public IObservable<ImmutableArray<PatientThreadFolder>> GetObservableFolders() => _subjectFolders.GetObservable();

            public ImmutableArray<Label> GetConversationLabels() => _conversationOutcomeLabels.LatestValue;

            public ImmutableArray<PatientThreadFolder> GetFolders() => _GetFolders();
            /// <summary>
            /// Returns null when the user has no status row, which includes any user added after
            /// the initial state without a status push.
            /// </summary>
            public PatientThreadUser? TryGetUser(string userId) => _subjectAllOrganisationUsers.LatestValue.FirstOrDefault(x => x.User.Id == userId)?.User;
            public PatientThreadUserGroup? TryGetUserGroup(string userGroupId) => _subjectUserGroups.LatestValue.Select(x => x.UserGroup).FirstOrDefault(x => x.Id == userGroupId);
            public ImmutableArray<PatientThreadFolder> GetFoldersItemIsUnreadFor(PatientThreadTicketItem item) => _GetFoldersItemUnreadFor(item).ToImmutableArray();

            /// <summary>
            /// Propagates exceptions from fnPerform, task is encapsulated - use ConfigureAwait(false) inside fnPerform if it should never context switch
            /// </summary>
            /// <returns>If unsuccessful the model will return to its pre-loaded state.</returns>
            public async Task<(bool success, T? data)> PerformSummaryLoadOnModel<T>(Func<Task<(bool success, T? data)>> fnPerform) where T : class
            {
                SummaryModelLoadState initialState = ModelInitialiseState;

                // A completed model is not reloaded: the call returns (false, null) and leaves the
                // state untouched.
                if (initialState == SummaryModelLoadState.LoadComplete) {
                    Log.Information("Unexpected attempt to reload PatientThreadSummary when ModelInitialiseState is LoadComplete");
                    return (false, null);
                }

                // Set before awaiting so that a reconnect check during the load returns no
                // refetch.
                _subjectIsModelInitialised.Update(SummaryModelLoadState.LoadInProgress);

                (bool success, T? data) = await PerformSafe.PerformTask(fnPerform, (false, null), "Getting Initial Summary");

                // On failure InitialEmpty stays InitialEmpty and any other starting state becomes
                // Stale, so a model that was never loaded is not shown as stale.
                SummaryModelLoadState newSummaryLoadState = success ? SummaryModelLoadState.LoadComplete : _InitialOrStale(initialState);
                _subjectIsModelInitialised.Update(newSummaryLoadState);

                return (success, data);
            }

            public void MarkModelLatestDataFromReconnectPush() {
                // A reconnect push brings stale data up to date; InitialEmpty and LoadInProgress
                // are left as they are, so a model that was never loaded is not marked complete.
                _subjectIsModelInitialised.UpdateFromExisting(exist => exist == SummaryModelLoadState.Stale
                    ? SummaryModelLoadState.LoadComplete
                    : exist);
            }

            public void MarkModelStale(bool hasOrgChanged) {

                // An organisation change also clears the current patient and resets to
                // InitialEmpty, so the next reconnect check always refetches.
                if (hasOrgChanged) {
                    _subjectCurrentPatient.Update(null);
                    _subjectIsModelInitialised.Update(SummaryModelLoadState.InitialEmpty);
                }
                else {
                    // Without an organisation change the model becomes Stale, unless it was never
                    // loaded.
                    _subjectIsModelInitialised.UpdateFromExisting(_InitialOrStale);
                }
            }

            public void SetInitialSummaryState(PatientThreadUser currentUser, ImmutableArray<PatientThreadUser> users, ImmutableArray<PatientThreadUserGroupMembership> userGroups, ImmutableArray<PatientThreadFolder> folders, ImmutableArray<Label> conversationOutcomeLabels) {
                // The current user is appended, then nulls and duplicates are removed, so the
                // current user appears once even if the server list already includes them.
                ImmutableArray<PatientThreadUser> combined = users.ConcatItems(currentUser).WhereNotNull().DistinctSafe().ToImmutableArray();
                // Earlier statuses are discarded: each user starts Offline with the current time,
                // and only the current user is flagged as such.
                _subjectAllOrganisationUsers.UpdateFromExisting(_ => combined.ToImmutableArray(user => new PatientThreadUserStatus(user, currentUser.EqualsSafe(user), _systemCalls.DateTimeOffsetNow, UserStatusType.Offline)));
                _subjectFolders.Update(folders);
                _subjectUserGroups.Update(userGroups);
                _conversationOutcomeLabels.Update(conversationOutcomeLabels);
            }

            public void UpdateUserStatus(PatientThreadUser currentUser, PatientThreadUser user, UserStatusType status, MachineContext machineContext) {
                _subjectAllOrganisationUsers.UpdateFromExisting(existList => {
                    bool isCurrentUser = user.EqualsSafe(currentUser);
                    // A user with no row yet gets one with the given status and machine, with no
                    // idle check.
                    PatientThreadUserStatus? existing = existList.FirstOrDefault(x => x.User.EqualsSafe(user));
                    if (existing == null) {
                        return existList.Add(new PatientThreadUserStatus(user, isCurrentUser, _systemCalls.DateTimeOffsetNow, status, machineContext));
                    }

                    (DateTimeOffset statusTime, UserStatusType statusType, MachineContext? contextUsed) = _HandleUpdatedStatusWithExisting(existing, status, machineContext);
                    // The row is replaced as a whole, and isCurrentUser is recomputed from the
                    // given current user.
                    return existList.Replace(existing, new PatientThreadUserStatus(user, isCurrentUser, statusTime, statusType, contextUsed));
                });
            }

            public void UpdateMachineContext(MachineContext machineContext) {
                _subjectAllOrganisationUsers.UpdateFromExisting(existList => {
                    PatientThreadUserStatus? isContextRow = existList.FirstOrDefault(x => x.MachineContext?.MachineIdentifier == machineContext.MachineIdentifier);
                    // Only the first row on that machine is updated; when no row matches, the list
                    // is returned as it is.
                    return isContextRow == null ? existList : existList.Replace(isContextRow, isContextRow.WithUpdatedMachine(machineContext));
                });
            }

            public void MarkCurrentPatient(IPatientDemographicsBasic patient) {
                _subjectCurrentPatient.Update(patient);
            }

            private IObservable<ImmutableArray<PatientThreadUserGroup>> _GetObservableAllUserGroups()
                => _subjectUserGroups.GetObservable().Select(x => x.ToImmutableArray(a => a.UserGroup));

            private ImmutableArray<PatientThreadFolder> _GetFolders() => _subjectFolders.LatestValue;

            private IEnumerable<PatientThreadFolder> _GetFoldersItemUnreadFor(PatientThreadTicketItem item) {
                // A folder is included when the helper reports the item as unread in it; the order
                // follows the folder list.
                return _GetFolders().Where(f => TicketUnreadHelpers.ItemShowsUnreadInFolder(item, item.Item, f));
            }

            /// <summary>
            /// False for a group that is not in the list, as well as for one where the user is not
            /// a member.
            /// </summary>
            private bool _IsCurrentUserMember(PatientThreadUserGroup userGroup)
                => _subjectUserGroups.LatestValue.Any(x => x.UserIsMember && x.UserGroup.EqualsSafe(userGroup));

            /// <summary>
            /// Checks only the confirmed flag, which is independent of the member flag.
            /// </summary>
            private bool _UserHasConfirmedMembership(PatientThreadUserGroup userGroup)
                => _subjectUserGroups.LatestValue.Any(x => x.UserHasConfirmedMembership && x.UserGroup.EqualsSafe(userGroup));

            /// <summary>
            /// InitialEmpty maps to itself and every other state maps to Stale, for example
            /// LoadComplete to Stale.
            /// </summary>
            private static SummaryModelLoadState _InitialOrStale(SummaryModelLoadState exist)
                => exist == SummaryModelLoadState.InitialEmpty ? SummaryModelLoadState.InitialEmpty : SummaryModelLoadState.Stale;

            private (DateTimeOffset statusTime, UserStatusType status, MachineContext? machineContext) _HandleUpdatedStatusWithExisting(
                PatientThreadUserStatus exist,
                UserStatusType status,
                MachineContext context
            ) {
                // Window in seconds during which an Online status from one machine overrides Idle
                // reports from another.
                const float forceNotIdleEveryXSeconds = 5f;
                // Ignores an Idle report from a different machine while the user went Online less
                // than five seconds ago. Example: Online from machine A, then Idle from machine B
                // three seconds later keeps Online on A; six seconds later the Idle is applied.
                bool preventForceIdle = status == UserStatusType.Idle
                                        && exist.Status == UserStatusType.Online
                                        && exist.MachineContext?.MachineIdentifier != context.MachineIdentifier
                                        && _systemCalls.DateTimeOffsetNow - exist.StatusTime < TimeSpan.FromSeconds(forceNotIdleEveryXSeconds);

                // A suppressed update keeps the old time, status and machine, so the five-second
                // window is still measured from the Online report.
                return preventForceIdle
                    ? (exist.StatusTime, exist.Status, exist.MachineContext)
                    : (_systemCalls.DateTimeOffsetNow, status, context);
            }
        }
    }
}
