using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.ClinicianMessaging;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using PatientThreadUser = valviRel.ServiceLayer.Entities.PatientThreadUser;
using PatientThreadUserGroup = valviRel.ServiceLayer.Entities.PatientThreadUserGroup;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    /// <summary>
    /// The service's per-org data: the current user, and for each org the summary (folders,
    /// users, groups), the patient threads with their tickets, and the email model.
    /// </summary>
    public partial class PatientThreadService
    {
        private partial class PatientThreadDataModel
        {
            private readonly IIdentityProvider _identityProvider;
            private readonly IOrganisationMembershipProvider _organisationMembershipProvider;
            private readonly LatestValueObservable<(PatientThreadUser User, OrganisationUserApprovalStatus Status)?> _subjectCurrentUser =
                LatestValueObservable.CreateNullableStructEquality<(PatientThreadUser, OrganisationUserApprovalStatus)>(null);
            private readonly ConcurrentDictionary<OrgId, Lazy<PerOrgModel>> _mapModelsByOrg = new ConcurrentDictionary<OrgId, Lazy<PerOrgModel>>();
            private readonly Func<OrgId, Lazy<PerOrgModel>> _factory;

            public PatientThreadDataModel(IIdentityProvider identityProvider, IOrganisationMembershipProvider organisationMembershipProvider, Func<OrgId, PerOrgModel> fnCreateModel)
            {
                _identityProvider = identityProvider;
                _organisationMembershipProvider = organisationMembershipProvider;
                _factory = orgId => new Lazy<PerOrgModel>(() => fnCreateModel(orgId));
            }

            public System.Collections.Generic.IEnumerable<PerOrgModel> AllModels => _mapModelsByOrg.Values.Select(x => x.Value);

            public PatientThreadUser CurrentUser => _subjectCurrentUser.LatestValue?.User;

            public OrganisationUserApprovalStatus? CurrentUserOrganisationApprovalStatus => _subjectCurrentUser.LatestValue?.Status;

            /// <summary>
            /// Emits each user set after login (the user, not the empty state before it).
            /// </summary>
            public IObservable<PatientThreadUser> GetObservableSetCurrentUser()
                => _subjectCurrentUser.GetObservable(true).Where(x => x.HasValue).Select(x => x.Value.User);
        }

        private class PerOrgModel : IDisposable
        {
            public PerOrgModel(OrgId orgId, SummaryModel summaryModel, TicketsModel ticketsModel, ClinicianMessagingService emailModel)
            {
                OrgId = orgId;
                SummaryModel = summaryModel;
                TicketsModel = ticketsModel;
                EmailModel = emailModel;
            }

            public OrgId OrgId { get; }
            public SummaryModel SummaryModel { get; }
            public TicketsModel TicketsModel { get; }
            public ClinicianMessagingService EmailModel { get; }

            public void Dispose()
            {
                SummaryModel.Dispose();
                TicketsModel.Dispose();
            }
        }

        /// <summary>
        /// One patient's thread. The thread value changes in place, so the map of threads keeps
        /// the same model and its subscribers; each change is reported to the tickets model.
        /// </summary>
        private class PatientThreadModel : IDisposable
        {
            private readonly LatestValueObservable<PatientThread> _subjectThread;
            private readonly PatientThreadModelChangeHandler _changeHandler;

            private PatientThreadModel(PatientThread thread, PatientThreadModelChangeHandler changeHandler)
            {
                _changeHandler = changeHandler;
                _subjectThread = LatestValueObservable.CreateObjectEquality(thread);
            }

            public static PatientThreadModel Empty(PatientThreadPatient patient, PatientThreadModelChangeHandler changeHandler)
                => new PatientThreadModel(PatientThread.Empty(patient), changeHandler);

            public static PatientThreadModel FromServerState(PatientThreadPatient patient, ImmutableArray<PatientThreadTicket> tickets, bool hasAllSummaries, PatientThreadModelChangeHandler changeHandler)
                => new PatientThreadModel(PatientThread.FromServerState(patient, tickets, hasAllSummaries), changeHandler);

            public PatientThread PatientThread => _subjectThread.LatestValue;
            public PatientThreadPatient Patient => PatientThread.Patient;
            public PatientIdentity PatientIdentity => Patient?.PatientIdentity;

            /// <summary>
            /// True when the thread changed.
            /// </summary>
            public bool UpdateFromExisting(Func<PatientThread, PatientThread> fnUpdate)
            {
                var changed = _subjectThread.UpdateFromExisting(fnUpdate);
                if (changed) _changeHandler?.Invoke();
                return changed;
            }

            public PatientThreadModel WithUpdatedPatient(PatientThreadPatient patient)
            {
                UpdateFromExisting(x => x.WithUpdatedPatient(patient));
                return this;
            }

            public IObservable<PatientThread> GetThrottledThreadItemObservable(bool withInitialValue, TimeSpan throttle, IScheduler scheduler)
                => _subjectThread.GetObservable(withInitialValue).Throttle(throttle, scheduler);

            public void Dispose() => _subjectThread.Dispose();
        }

        /// <summary>
        /// Maps the users, groups and patients a server reply names. Users and groups the reply
        /// leaves out are taken from the org's summary, and note membership is the summary's.
        /// </summary>
        private class PatientThreadEntityMap : EntityMap
        {
            private readonly SummaryModel _summaryModel;

            private PatientThreadEntityMap(SummaryModel summaryModel,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUser>? users,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUserGroup>? userGroups,
                ImmutableArray<PatientThreadPatientId>? patients)
                : base(users, userGroups, patients)
            {
                _summaryModel = summaryModel;
            }

            public static PatientThreadEntityMap CreateMap(SummaryModel summaryModel,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUser>? users,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUserGroup>? userGroups,
                ImmutableArray<PatientThreadPatientId>? patients)
                => new PatientThreadEntityMap(summaryModel, users, userGroups, patients);

            public static PatientThreadEntityMap CreateMap(SummaryModel summaryModel,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUser>? users,
                ImmutableArray<valviRel.Shared.DTO.PatientThreadUserGroup>? userGroups,
                ImmutableArray<PatientThreadPatientDetails>? patients)
                => new PatientThreadEntityMap(summaryModel, users, userGroups, patients?.ToImmutableArray(x => (PatientThreadPatientId)x));

            public override bool IsCurrentUserMemberForNote(PatientThreadUser currentUser, PatientThreadUserGroup userGroup, ImmutableArray<string>? userIdsInGroupAtNoteCreate)
                => _summaryModel.IsCurrentUserMemberForNote(currentUser, userGroup, userIdsInGroupAtNoteCreate);

            protected override PatientThreadUser GetUserFallback(string userId, string caller = null) => _summaryModel.TryGetUser(userId);

            protected override PatientThreadUserGroup GetUserGroupFallback(string userGroupId, string caller = null) => _summaryModel.TryGetUserGroup(userGroupId);
        }

        /// <summary>
        /// Which folders a ticket's items show in, and whether an item counts as unread there.
        /// </summary>
        private static class TicketUnreadHelpers
        {
            public static bool ItemShowsUnreadInFolder(ITicketSummary ticket, PatientThreadItem item, PatientThreadFolder folder)
                => item is IPatientThreadActionableNote note
                   && note.IsUnreadForFolderContext(folder)
                   && AppearsInFolder(ticket, item, folder.Identity);

            public static bool AppearsInFolder(ITicketSummary ticket, PatientThreadItem item, PatientThreadFolderIdentity folder)
            {
                var assignee = ticket.Assignee;
                switch (folder.ViewType)
                {
                    case FolderViewType.UserOpen:
                        return assignee?.User?.Id == folder.EntityId;
                    case FolderViewType.UserMentions:
                        return (item as PatientThreadNote)?.CurrentUserIsMentioned() == true;
                    case FolderViewType.UserAggregateInbox:
                        return assignee?.User?.Id == folder.EntityId || (item as PatientThreadNote)?.UserWithIdIsMentioned(folder.EntityId) == true;
                    case FolderViewType.UserGroupInbox:
                    case FolderViewType.PracticeGroupTeams:
                    case FolderViewType.ToAssign:
                    case FolderViewType.ToAssignTriageAdmin:
                    case FolderViewType.ToAssignTriageMedical:
                    case FolderViewType.ToAssignTriageSelfReferral:
                    case FolderViewType.PatientAppointmentRequest:
                        return assignee?.UserGroup?.Id == folder.EntityId;
                    case FolderViewType.MyTeams:
                    case FolderViewType.OtherTeams:
                        return assignee?.UserGroup != null && folder.ChildEntityIds.Contains(assignee.UserGroup.Id);
                    case FolderViewType.PracticeInbox:
                    case FolderViewType.Patient:
                        return true;
                    case FolderViewType.Done:
                    case FolderViewType.UserDone:
                        return ticket.IsTicketDone == true;
                    default:
                        return false;
                }
            }
        }
    }
}
