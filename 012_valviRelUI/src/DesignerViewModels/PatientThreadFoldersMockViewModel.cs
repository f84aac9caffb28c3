/*
 * Builds a fixed list of messaging folders for the designer and passes it to the real
 * MessagingFoldersViewModel base. CreateFolders makes sample groups, turns them into folder
 * descriptors in display order, and then wraps each descriptor in a MessagingFolder. Priority and
 * unread count come from the descriptor's index. The base constructor then receives that list with
 * a null selected-folder id and no practice-folder data.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.PatientThread;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientThreadFoldersMockViewModel : MessagingFoldersViewModel
    {
        /// <summary>
        /// Static so the constructor's base-call argument can use it before the instance exists.
        /// </summary>
        public static ImmutableArray<MessagingFolder> CreateFolders()
        {
            var user = new PatientThreadUser("1", "Robin Hartley", "a@b.com");
            var reception = new PatientThreadUserGroup("1", "Reception", PatientThreadUserGroup.UserGroupType.Openable);
            var doctors = new PatientThreadUserGroup("2", "Doctors", PatientThreadUserGroup.UserGroupType.Openable);
            var asthma = new PatientThreadUserGroup("3", "Asthma", PatientThreadUserGroup.UserGroupType.OtherOpenable);
            var responses = new PatientThreadUserGroup(
                "4",
                "Patient Responses",
                PatientThreadUserGroup.UserGroupType.DmPtRes
            );
            var failedDeliveryReceipts = new PatientThreadUserGroup(
                "5",
                "Failed Delivery Receipts",
                PatientThreadUserGroup.UserGroupType.Fdr
            );

            var covid = new PatientThreadUserGroup(
                "6",
                "COVID-19 Monitoring",
                PatientThreadUserGroup.UserGroupType.OtherOpenable
            );

            // Shares the name "Asthma" with group "3" but has id "7", so the same team name shows
            // up under both My Teams and Other Teams.
            var asthmaNotInMyTeams = new PatientThreadUserGroup(
                "7",
                "Asthma",
                PatientThreadUserGroup.UserGroupType.OtherOpenable
            );

            // The order here is the display order, and each entry's index feeds priority, unread
            // count and selection below.
            return new[]
            {
                PatientThreadFolder.TicketCurrentUserOpen(user),
                PatientThreadFolder.TicketCurrentUserMentions(user),
                PatientThreadFolder.TicketAggregateUserInbox(user),
                PatientThreadFolder.TicketUserGroupOpen(reception, isUserMemberOfGroup: true),
                PatientThreadFolder.TicketUserGroupOpen(asthma, isUserMemberOfGroup: true),
                PatientThreadFolder.TicketUserGroupOpen(responses, isUserMemberOfGroup: true),
                PatientThreadFolder.TicketUserGroupOpen(covid, isUserMemberOfGroup: true),
                PatientThreadFolder.TicketAggregateMyTeams(
                    new[] {reception, asthma, responses, covid}
                        .ToImmutableArray(x => x.Id)
                ),
                PatientThreadFolder.TicketUserGroupOpen(doctors, isUserMemberOfGroup: false),
                PatientThreadFolder.TicketUserGroupOpen(asthmaNotInMyTeams, isUserMemberOfGroup: false),
                PatientThreadFolder.TicketAggregateOtherTeams(
                    new[] {doctors, asthmaNotInMyTeams}
                        .ToImmutableArray(x => x.Id)
                ),
                PatientThreadFolder.AggregatePracticeInbox(),
                PatientThreadFolder.AggregateSent(),
                PatientThreadFolder.AggregateScheduled(),
                PatientThreadFolder.ForFailed(),
                PatientThreadFolder.AggregateDone(),
                PatientThreadFolder.AggregatePatientTriage(),
                PatientThreadFolder.FromPatient(
                    PatientThreadMockHelpers.CreateMockPatientThreadPatient()
                ),
            }.ToImmutableArray(
                (f, nx) =>
                {
                    // Priority rises in steps of 100 with the index, for example index 0 gives 100
                    // and index 17, the patient folder, gives 1800.
                    var priority = (nx + 1) * 100;

                    var showUnreadCountInFolderSummary = f.ShowUnreadCountInFolderSummary();
                    // Folders that show an unread count get 90 plus their index, so index 3, the
                    // Reception folder, shows 93 if its descriptor allows a count; the rest get 0.
                    var unreadMessageCount = showUnreadCountInFolderSummary
                        ? 90 + nx
                        : 0;

                    // Only index 1, the current-user mentions folder, is marked selected.
                    var isSelected = nx == 1;

                    return new MessagingFolder(
                        folder: f,
                        name: f.GetFolderDisplay(false),
                        loadState: PatientThreadFolderLoadState.Loaded,
                        priority: priority,
                        showUnreadCountInFolderSummary: showUnreadCountInFolderSummary,
                        unreadMessageCount: unreadMessageCount,
                        isSelected: isSelected,
                        selectFolder: Actions.Empty<bool>,
                        canExpand: f.CanExpand,
                        hasActivePatientThreads: true,
                        hasUnreadTickets: true,
                        currentUserSystemType: PrincipalSystemType.Altatec,
                        isFirstPracticeFolder: true,
                        load: () => Task.CompletedTask
                    );
                }
            );
        }

        /// <summary>
        /// The selected-folder observable starts at null, so the isSelected flag set in
        /// CreateFolders is the only thing that marks a folder as selected.
        /// </summary>
        public PatientThreadFoldersMockViewModel()
            : base(
                folders: CreateFolders(),
                selectedFolderId: LatestValueObservable.Create<string>(null),
                checkConversationSolvelinAccessAmendment: () => Task.CompletedTask,
                conversationSolvelinAccessAmendmentResult: LatestValueObservable.Create(false),
                displayPracticeFoldersDataProvided: false)
        {
        }
    }
}
