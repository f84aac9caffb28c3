/*
 * Drives a messaging screen made of a folder list, a list of thread summaries and one selected
 * conversation. A state loop combines the service's folder state, the privacy-mode flag and
 * pagination changes. It builds the folder and summary data on the thread pool, then applies it on
 * the dispatcher through _OnUpdatedState, which refreshes folders, watermarks and the summary list
 * and decides which ticket to select. Folder choices are written to _folderSelectionPreference and
 * reported to the service by _ChangeFolderSelection, and the folder list shows them on a later
 * state tick. The loop is torn down while the window is hidden and rebuilt when it is shown or a
 * forced refresh is pushed. Ticket actions call the service and then reselect the ticket so the
 * selection survives the next tick.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Services;
using valviRel.UI.ViewModel;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using static MahApps.Metro.Controls.Dialogs.MessageDialogResult;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.UI.PatientThread
{
	public partial class PatientThreadHostViewModel : PatientThreadHostViewModelBase, IPatientThreadHostViewModel
	{
		/// <summary>
		/// Static, so one analytics tracker is shared by every instance of this view model.
		/// </summary>
		private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread();
		private readonly IDisposable _disposable;
		/// <summary>
		/// Each (identity, reason) pair pushed here rebuilds the state loop and asks the service to
		/// force-refresh that thread; see _BuildStateObservableRoutine.
		/// </summary>
		private readonly DisposeSafeSubject<(PatientTicketIdentity identity, string reason)> _subjectForceRefresh;
		/// <summary>
		/// Part of the state loop's CombineLatest, so toggling privacy mode re-emits the current
		/// state; also handed to the folders view model and to the new-ticket summary.
		/// </summary>
		private readonly LatestValueObservable<bool> _latestIsPrivacyModeEnabled;

		/// <summary>
		/// The folder most recently requested, and whether the top ticket should be auto-selected
		/// when the displayed folder changes to it. Written by _ChangeFolderSelection and
		/// _BuildStateObservable, and read once per state tick on the thread pool.
		/// </summary>
		private (PatientThreadFolder folder, bool autoSelectTopItemOnFolderChange) _folderSelectionPreference;
		/// <summary>
		/// Receives the selected folder whenever its loaded list reports that more tickets can be
		/// requested automatically.
		/// </summary>
		private readonly DisposeSafeSubject<PatientThreadFolder> _subjectAutoRequestMoreTickets;
		/// <summary>
		/// Limits how many summaries of the selected folder are drawn; its change signal is one of
		/// the state loop's inputs.
		/// </summary>
		private readonly ThreadListPaginatingBuffer _threadListPaginatingBuffer;

		/// <summary>
		/// Confirmation dialog settings for marking a conversation Done, with keyboard focus on the
		/// affirmative button.
		/// </summary>
		private static readonly MetroDialogSettings _markDoneDialogSettings = new MetroDialogSettings
		{
			AffirmativeButtonText  = "Mark as Done",
			DefaultButtonFocus = Affirmative
		};
		
		private static readonly MetroDialogSettings _confirmAffirmativeDialogSettings = new MetroDialogSettings
		{
			AffirmativeButtonText  = "Confirm",
			DefaultButtonFocus = Affirmative
		};
		
		private readonly ThreadSummaryListViewModel _threadSummaryList;
		/// <summary>
		/// Becomes true only after the update for the first tick whose service state reports
		/// InitialCurrentPatientStateTicked has finished on the dispatcher.
		/// </summary>
		private bool _initialStateHasLoaded;
		private bool _isSelectedFolderLoading;
		private string _systemProviderMessage;
		private MessagingFoldersViewModel _folders;
		private MessagingFoldersKey _foldersKey;
		private string _emptyFolderWatermark;
		private string _emptyFolderIcon;
		private bool _showMembershipMessage;
		private AssignmentConfirmationViewModel _assignmentConfirmationViewModel;
		/// <summary>
		/// First choice when the remembered folder is missing from a new state, and used even if
		/// that folder is not in the list; see _GetSelectedFolderOrNotify.
		/// </summary>
		private readonly PatientThreadFolder _ctorDefaultSelectedFolder;
		/// <summary>
		/// Shared with the folders view model; reset to null whenever a folder is clicked.
		/// </summary>
		private readonly LatestValueObservable<string> _latestSectionExpanded;
		private readonly ISettingsService _settingsService;
		private readonly IIdentityProvider _identityService;
		/// <summary>
		/// Shown only for folders whose subfolders should be displayed; its SelectedIndex holds a
		/// Subfolder value as an int.
		/// </summary>
		public IButtonBarViewModel SubfolderBar { get; }

		
		public override void Dispose()
		{
			base.Dispose();
			_disposable.Dispose();
		}

		/// <summary>
		/// True while the selected folder's threads are not fully loaded. A folder click sets it at
		/// once, before the service answers.
		/// </summary>
		public bool IsSelectedFolderLoading
		{
			get => _isSelectedFolderLoading;
			private set => SetProperty(ref _isSelectedFolderLoading, value);
		}

		public string SystemProviderMessage
		{
			get => _systemProviderMessage;
			private set => SetProperty(ref _systemProviderMessage, value);
		}
		/// <summary>
		/// Replaced as a whole by _UpdateFolders, which raises the change notification itself
		/// because there is no setter.
		/// </summary>
		public MessagingFoldersViewModel Folders => _folders;
		public string EmptyFolderWatermark
		{
			get => _emptyFolderWatermark;
			private set => SetProperty(ref _emptyFolderWatermark, value);
		}
		public string EmptyFolderIcon
		{
			get => _emptyFolderIcon;
			private set => SetProperty(ref _emptyFolderIcon, value);
		}

		public IThreadSummaryListViewModel ThreadSummaryList => _threadSummaryList;
		/// <summary>
		/// Derived from SelectedThread; the change is raised from _OnSelectedThreadChanged.
		/// </summary>
		public bool ShowPatientThread => SelectedThread != null;
		public AssignmentConfirmationViewModel AssignmentConfirmationViewModel
		{
			get => _assignmentConfirmationViewModel;
			private set => SetProperty(ref _assignmentConfirmationViewModel, value);
		}

		public ToggleButtonViewModel NotificationsToggle { get; }
		/// <summary>
		/// Recomputed on each read from the currently selected folder; notified whenever the folder
		/// list is rebuilt.
		/// </summary>
		public string TeamName => _GetTeamName();

		public bool ShowMembershipMessage {
			get => _showMembershipMessage;
			private set => SetProperty(ref _showMembershipMessage, value);
		}

		public string MembershipMessageText { get; }
		public ICommand ConfirmMembershipCommand { get; }
		public Brush MembershipMessageBackgroundBrush => BrushesHelper.Yellow10;
		/// <summary>
		/// Flattens the notifications into one pair per unread folder context and sorts them by
		/// view type, then entity name (null counts as empty), then newest first. For example, two
		/// Inbox contexts with the same name put the newer notification first. After the initial
		/// load it takes the first pair whose folder exists in the UI. It selects that folder if
		/// needed, waits for it, and then opens the notification's ticket.
		/// </summary>
		public async Task SelectFromNotifications(ImmutableArray<PatientThreadNotification> notifications)
		{
			ImmutableArray<ParentChild<PatientThreadNotification, PatientThreadFolder>> folderPairs = notifications
				.SelectPairwiseChildren(x => x.UnreadFolderContexts)
				.OrderBySafe(x => x.Child.ViewType)
				.ThenBySafe(x => x.Child.EntityName ?? string.Empty)
				.ThenByDescendingSafe(x => x.Parent.Time)
				.ToImmutableArray();

			// With no unread folder contexts nothing is selected, not even a ticket.
			if (folderPairs.IsEmpty) return;

			await _WaitForInitialLoadFromService();

			var matched = folderPairs
				.Select(x => new {notification = x.Parent, uiFolder = _FindMessagingFolderMatching(x.Child)})
				.FirstOrDefault(x => x.uiFolder != null);
			// When no folder matches, both the service's contexts and the UI folders are logged so
			// the mismatch can be compared; the ticket is still opened below.
			if (matched == null) {
				var sl = notifications.SelectMany(x => x.UnreadFolderContexts).DistinctSafe().ToImmutableArray(x => $"{x.ViewType} {x.EntityId}");
				var ui = _GetAllFolders().Select(x => x.Folder).ToImmutableArray(x => $"{x.ViewType} {x.EntityId}");
				
				Log.Warning("Patient Thread: Could not select folder from Notification {slFolders} {uiFolders}", sl, ui);
			} else if (!matched.uiFolder.IsSelected) {
				matched.uiFolder.SelectFolderFromNotification();
	
				await _WaitForFolderLoad(matched.uiFolder.Folder);
			}

			// Falls back to the first notification in sort order when no folder matched.
			var notificationToSelect = matched?.notification ?? folderPairs[0].Parent;

			// the selected folder should still be the correct one here
			await _LoadAndSelectPatientThread(
				notificationToSelect.Patient,
				notificationToSelect.Identity,
				true,
				false,
				false,
				"Patient Thread: Select from Notification");
		}

		public async Task LoadAndSelectFolder(PatientThreadFolder folder)
		{
			// A null folder is logged and ignored rather than passed on to the identity match.
			if (folder == null) {
				Log.Warning("Patient Thread: Could not select null folder");
				return;
			}

			await _LoadAndSelectFolder(folder);
		}

		/// <summary>
		/// Waits for the initial load so the folder list is built from service data, matches by
		/// identity, and then selects the UI list's own folder instance rather than the one passed
		/// in.
		/// </summary>
		private async Task _LoadAndSelectFolder(PatientThreadFolder folder)
		{
			await _WaitForInitialLoadFromService();

			var found = _FindMessagingFolderMatching(folder);
			if (found == null) {
				Log.Warning("Patient Thread: Could not select folder: {name} {type}", folder.EntityName, folder.ViewType);
			} else {
				await _SelectFolderAndWaitForLoad(found.Folder);
			}
		}

		/// <summary>
		/// The subfolder bar and notifications toggle are refreshed on every call. The folders view
		/// model is only rebuilt when the key of items, selected folder and current patient
		/// changes, or when forceRebuild is set.
		/// </summary>
		private void _UpdateFolders(ImmutableArray<PatientThreadFolderSummary> items, PatientThreadFolder selectedFolder,
			PatientKey currentPatient, bool forceRebuild)
		{
			SubfolderBar.IsVisible = selectedFolder.ShouldSubfoldersBeDisplayedForFolder();
			_SelectSubfolderForFolder(selectedFolder);

			NotificationsToggle.SetLeftState(selectedFolder.CanEnableNotifications());
			NotificationsToggle.SetIsVisible(_ShouldNotificationsToggleBeDisplayed(selectedFolder));

			var key = new MessagingFoldersKey(CollectionKey.Create(items), selectedFolder, currentPatient);
			// An equal key keeps the existing folder view models and their bindings.
			if (!forceRebuild && _foldersKey != null && _foldersKey.EqualsSafe(key)) {
				return;
			}
			_foldersKey = key;
			
			// The old view model is disposed before its replacement is assigned.
			_folders.Dispose();
			_folders = _BuildFolders(items, selectedFolder, currentPatient);
			// Folders and TeamName have no setters, so their changes are raised explicitly after
			// the swap.
			OnPropertyChangedExplicit(nameof(Folders));
			OnPropertyChangedExplicit(nameof(TeamName));
		}

		/// <summary>
		/// The toggle is shown for Group, GroupInbox and GroupTeamNotification sections, and for
		/// the self-referral section only when the folder is top level. A null folder hides it.
		/// </summary>
		private bool _ShouldNotificationsToggleBeDisplayed(PatientThreadFolder selectedFolder)
		{
			if (selectedFolder == null) return false;

			var typeToDisplay = selectedFolder.FolderSection();

			return typeToDisplay == PatientThreadFolderViewSection.Group
				|| typeToDisplay == PatientThreadFolderViewSection.GroupInbox
				|| typeToDisplay == PatientThreadFolderViewSection.GroupTeamNotification
				|| (typeToDisplay == PatientThreadFolderViewSection.GroupSelfReferralRequests && selectedFolder.IsTopLevelFolder());
		}

		/// <summary>
		/// Passes false for auto-select, so the next state tick does not replace the ticket the
		/// caller is about to choose with the folder's top item.
		/// </summary>
		private async Task _SelectFolderAndWaitForLoad(PatientThreadFolder ptFolder)
		{
			_ChangeFolderSelection(ptFolder, false);
			await _WaitForFolderLoad(ptFolder);
		}

		/// <summary>
		/// Polls through TryPerformOnLoopFor, with a three-second span and a count of 30, until the
		/// UI's selected folder has the target's identity.
		/// </summary>
		private async Task _WaitForFolderLoad(PatientThreadFolder ptFolder)
		{
			await _systemCalls.TryPerformOnLoopFor(
				() => ptFolder.EqualsByIdentity(_GetCurrentSelectedFolder()),
				TimeSpan.FromSeconds(3),
				30);
		}

		/// <summary>
		/// Starts the state loop and rebuilds it on demand. When an SMS patient is given, the first
		/// loop's post-load action opens a new, empty conversation for that patient.
		/// </summary>
		private IDisposable _BuildStateObservableRoutine(IDesktopSchedulerProvider schedulerProvider, PatientIdentity initialPatientForSms)
		{
			var dispatcher = schedulerProvider.Dispatcher;
			var subStateLoop = _BuildStateObservable(dispatcher, schedulerProvider.ThreadPool, initialPatientForSms != null
				? () => _SelectTicket(initialPatientForSms, TicketIdentity.LocalEmptyForPatient, true, false, true, PatientThreadViewModel.ConversationActionType.Collapsed)
				: (Func<Task>)null);

			// Captures the selected ticket before the loop is disposed, then rebuilds the loop
			// with a post-load action that clears and reselects that ticket. That action only runs
			// if the rebuilt loop is the one whose tick first completes the initial load.
			var fnRefreshAndReSubscribe = new Action(() => {
				var captureExistSelect = SelectedThread?.Identity;

				subStateLoop?.Dispose();
				subStateLoop = _BuildStateObservable(dispatcher, schedulerProvider.ThreadPool, async () => {
					_ClearTicket();
					await _SelectTicket(
						captureExistSelect?.PatientIdentity,
						captureExistSelect?.TicketIdentity,
						true,
						false,
						false,
						PatientThreadViewModel.ConversationActionType.Collapsed);
				});
			});
			
			// The loop is rebuilt first, and only then does the service force-refresh the thread
			// on the thread pool.
			var subRefresh = _subjectForceRefresh.SafeObservable()
				.PassThroughWith(_ => fnRefreshAndReSubscribe())
				.SubscribeAsync(schedulerProvider.ThreadPool, pair => _patientThreadService.ForceRefreshThread(pair.identity, pair.reason));
			
			// Hiding the window disposes the loop, so state ticks stop being processed; showing it
			// rebuilds the loop.
			var subWindowVisible = _GetObservableWindowVisible(false)
				.Subscribe(isVisible => {
				
				if (!isVisible) {
					subStateLoop?.Dispose();
					subStateLoop = null;
				} else {
					fnRefreshAndReSubscribe();
				}
			});

			// Disposes whichever loop is current at disposal time, along with both subscriptions.
			return Disposable.Create(() => {
				subStateLoop?.Dispose();
				subRefresh.Dispose();
				subWindowVisible.Dispose();
			});
		}

		/// <summary>
		/// Resets the folder preference to the UI's current folder with auto-select on. It then
		/// combines the latest service state, privacy flag and pagination change, builds summaries
		/// on the thread pool, and runs the resulting update on the dispatcher.
		/// _initialStateHasLoaded is written only after that update has finished.
		/// </summary>
		private IDisposable _BuildStateObservable(IScheduler dispatcher, IScheduler threadPool,
			Func<Task> fnPerformPostInitialLoad)
		{
			var currentSelectedFolder = _GetCurrentSelectedFolder();
			_folderSelectionPreference = (currentSelectedFolder, true);

			// StartWith seeds the pagination stream, because CombineLatest emits nothing until
			// every source has produced a value.
			var observableChange = _threadListPaginatingBuffer.GetObservableChange().StartWith(Unit.Instance);
			return _patientThreadService.GetObservablePatientFolderState()
				.CombineLatest(
					_latestIsPrivacyModeEnabled.GetObservable(),
					observableChange,
					(threadFoldersState, c, d) => threadFoldersState)
				.ObserveOn(threadPool)
				.Select(state => {
					// Read once so the whole tick works from one consistent preference even if a
					// click changes it in the meantime.
					var ptSelection = _folderSelectionPreference;
					// Example: if the flag is false and this state has
					// InitialCurrentPatientStateTicked, then isFirstLoopFullyLoaded is true for
					// this tick only, because later ticks see the flag already set.
					var isInitialStateLoaded = _initialStateHasLoaded || state.InitialCurrentPatientStateTicked;
					var isFirstLoopFullyLoaded = !_initialStateHasLoaded && isInitialStateLoaded;

					// This can change the selection itself when the remembered folder has
					// disappeared.
					var selectedFolder = _GetSelectedFolderOrNotify(
						ptSelection.folder,
						state.Items.ToImmutableArray(x => x.Folder));

					// Returning null drops this tick through WhereNotNull, and the loop waits for
					// the next one.
					if (selectedFolder == null) {
						Log.Error("Patient Thread Host View Model - could not determine a folder to select");
						return null;
					}

					// select the currently selected folder, or start again
					var selectedFolderGroup = state.SelectFolderData != null && selectedFolder.Identity.EqualsSafe(state.SelectFolderData.Folder)
						? state.SelectFolderData
						: PatientThreadSelectedFolderList.Empty(selectedFolder.Identity);

					// Auto-selecting the top ticket needs the initial state loaded and the
					// preference allowing it, and it never applies to patient folders.
					var autoSelectTopFolderItemOnFolderChange = isInitialStateLoaded
						&& ptSelection.autoSelectTopItemOnFolderChange
						&& selectedFolder.ViewType != FolderViewType.Patient;

					var isPatientView = selectedFolder.ViewType == FolderViewType.Patient;

					var withoutMore = selectedFolderGroup.Items;
					var paginatedItem = _threadListPaginatingBuffer.GetPaginatedItems(
						selectedFolder,
						withoutMore);

					// More can be shown if the server can supply more or the buffer is still
					// holding back rows.
					var canRequestMore = selectedFolderGroup.CanRequestMore || _threadListPaginatingBuffer.CanDrawMore();

					var updatedTicketListSummaries = _BuildSummaries(
						paginatedItem,
						selectedFolder,
						state.CurrentPatient,
						isPatientView,
						dispatcher);

					// The update is deferred in a closure so that every UI change runs later on
					// the dispatcher.
					return new
					{
						fnUpdate = FuncCreator.Build(() =>
							_OnUpdatedState(state, selectedFolder, selectedFolderGroup, updatedTicketListSummaries, canRequestMore, isFirstLoopFullyLoaded ? fnPerformPostInitialLoad : null, autoSelectTopFolderItemOnFolderChange)),
						isInitialStateLoaded = isInitialStateLoaded
					};
				})
				.WhereNotNull()
				.SubscribeAsync(
					dispatcher,
					async x => {
						await x.fnUpdate();
						_initialStateHasLoaded = x.isInitialStateLoaded;
					}
			);
		}

		/// <summary>
		/// Returns the current selection, or a sensible default if the selection is no longer present from the given collection. 
		/// </summary>
		private PatientThreadFolder _GetSelectedFolderOrNotify(
			PatientThreadFolder rawSelectedFolder,
			ImmutableArray<PatientThreadFolder> folders)
		{
			// A match returns the instance from the fresh list, so its latest data is used.
			var matched = rawSelectedFolder != null
				? folders.FirstOrDefault(x => x.Identity.EqualsSafe(rawSelectedFolder.Identity))
				: null;
			if (matched != null) return matched;

			// A patient folder is kept even when the state does not list it yet.
			if (rawSelectedFolder != null && rawSelectedFolder.ViewType == FolderViewType.Patient) {
				// We want to allow transitory patient folder states to occur whilst loading new patients
				return rawSelectedFolder;
			}
			
			// what should we switch to? something of the default
			var match = _ctorDefaultSelectedFolder ?? folders.FirstOrDefault(x => x.ViewType == FolderViewType.Inbox)
				?? folders.FirstOrDefault(x => x.ViewType == FolderViewType.ColleagueOrGroup && x.User == null)
				?? folders.FirstOrDefault(x => x.IsTopLevelFolder()) ??
				folders.FirstOrDefault();

			if (match == null) {
				// We don't have any valid options, so we lose patience with this state tick and await the next
				return null;
			}
			
			// Records the fallback with auto-select on, so the top ticket of the new folder is
			// selected once loaded.
			_ChangeFolderSelection(match, true);
			return match;
		}

		private void _OnUnexpectedErrorForceRefreshUI(PatientTicketIdentity identity, PatientThreadServiceResult result, string context)
		{
			// The reason text carries the context and both result flags.
			_subjectForceRefresh.SafeOnNext((identity, $"UI: {context}: AnyChanged ({result.AnyChangedItems}) ServerSuccess ({result.ServerSuccess})"));
		}
		
		/// <summary>
		/// Applies one state tick on the dispatcher and then chooses a ticket in one of three ways.
		/// A custom post-load selection runs first if one is given. Otherwise, on a folder change
		/// with auto-select, the top summary is taken. Otherwise the list highlight is realigned
		/// with the open ticket.
		/// </summary>
		private async Task _OnUpdatedState(
			PatientThreadFoldersState state,
			PatientThreadFolder selectedFolder,
			PatientThreadSelectedFolderList selectedFolderGroup,
			ImmutableArray<ThreadSummaryListSectionData> ticketListSections,
			bool canRequestMore,
			Func<Task> fnCustomPatientSelection,
			bool autoSelectTopFolderItemOnFolderChange)
		{
			// Must be read before _UpdateFolders, because the current folder is derived from the
			// folder view models that the rebuild replaces.
			var oldSelectedFolder = _GetCurrentSelectedFolder();

			_UpdateFolderLoadingAndWatermarks(selectedFolder, selectedFolderGroup.IsFullyLoaded,
				ticketListSections.All(x => x.Items.IsEmpty));
			SystemProviderMessage = state.SystemProviderMessage;

			_threadSummaryList.UpdateState(selectedFolder, ticketListSections, canRequestMore);
			_TryAutoRequestMoreTicketsForFolder(selectedFolderGroup, selectedFolder);
			// The current patient key is passed, so a change of patient alone also rebuilds the
			// folder list.
			_UpdateFolders(state.Items, selectedFolder, state.CurrentPatient?.Key, false);

			ShowMembershipMessage = _ShouldShowMembershipMessage(selectedFolder);

			var currentThreadPatientIndentity = SelectedThread?.PatientIdentity;
			var currentThreadTicketIndentity = SelectedThread?.Identity;
			if (fnCustomPatientSelection != null) {
				// UI customised selection - usually a patient first time load (for a specific context/sms conversation)
				await fnCustomPatientSelection();
			} else if (autoSelectTopFolderItemOnFolderChange && !selectedFolder.EqualsByIdentity(oldSelectedFolder)) {
				// there is a folder switch, so we are selecting the first ticket, say in the Inbox case
				var summaryToSelect = _threadSummaryList.AllItems.FirstOrDefault();
				// Reselects only when the top summary differs from the open ticket. An empty list
				// passes null identities to _SelectTicket.
				if (summaryToSelect == null
				    || currentThreadTicketIndentity == null ||
				    !summaryToSelect.Matches(currentThreadPatientIndentity, currentThreadTicketIndentity.TicketIdentity)) {
					await _SelectTicket(
						summaryToSelect?.PatientIdentity,
						summaryToSelect?.Identity.TicketIdentity,
						true,
						false,
						false,
						PatientThreadViewModel.ConversationActionType.Collapsed);
				}
			} else if (currentThreadTicketIndentity != null &&
			           !_MatchesSelectedSummary(currentThreadPatientIndentity, currentThreadTicketIndentity)) {
				// The selected visible summary doesn't match the currently selected ticket - it may be because we are viewing stale data
				_threadSummaryList.SelectConversationNoAction(
					currentThreadPatientIndentity,
					currentThreadTicketIndentity.TicketIdentity);
			}
		}

		private void _UpdateFolderLoadingAndWatermarks(
			PatientThreadFolder selectedFolder, 
			bool areFolderThreadsLoaded,
			bool allSectionsEmpty)
		{
			// Example: if the threads are loaded and every section is empty, the folder's
			// watermark and type icon are shown. While loading, there is no watermark and the icon
			// reverts to the generic empty image.
			IsSelectedFolderLoading = !areFolderThreadsLoaded;

			var shouldShowWatermark = areFolderThreadsLoaded && 
			                          allSectionsEmpty;
			
			EmptyFolderWatermark = shouldShowWatermark ? selectedFolder.EmptyFolderWatermark : null;
			EmptyFolderIcon = shouldShowWatermark ? _GetEmptyFolderIcon(selectedFolder) : "../Resources/Empty-64.png";
		}

		private void _TryAutoRequestMoreTicketsForFolder(PatientThreadSelectedFolderList selectedFolderGroup, PatientThreadFolder selectedFolder)
		{
			// What we are talking about here is: there may be items that have not been pulled down yet
			if (selectedFolderGroup.CanAutoRequestMoreTickets()) {
				_subjectAutoRequestMoreTickets.SafeOnNext(selectedFolder);
			}
		}
		
		/// <summary>
		/// This matches the conversations are EQUAL - i.e. whether a conversation has reloaded very similarly
		/// In other words a change of folders will result in MISMATCH (but the same ticket could also be in the other folder)
		/// And DOESN'T consider the UI model in its computation
		/// </summary>
		private bool _MatchesSelectedSummary(PatientIdentity selectedPatient, PatientTicketIdentity identity)
		{
			// Returns false when no summary is selected.
			return _threadSummaryList.SelectedSummary?.Matches(selectedPatient, identity.TicketIdentity) ?? false;
		}
		
		/// <summary>
		/// Builds the folder view models from the service summaries. Each folder gets its display
		/// name, expander state, selection, unread total, visibility and a click handler that
		/// changes the selection.
		/// </summary>
		private MessagingFoldersViewModel _BuildFolders(ImmutableArray<PatientThreadFolderSummary> items, PatientThreadFolder selectedFolder, PatientKey currentPatient)
		{
			// Expander states are carried over only when the selected folder is top level.
			// Otherwise the expanders along the selected folder's parent and child chain are
			// opened.
			var keepCurrentExpanderState = selectedFolder.IsTopLevelFolder();
			var mapCurrentExpanderOpen = keepCurrentExpanderState
				? Folders.AllFolders.ToImmutableDictionaryOnKey(x => x.Folder.Identity, x => x.IsExpanderOpen)
				: ImmutableDictionary<PatientThreadFolderIdentity, bool>.Empty;

			// Groups colleague folder user names. A count above one means two colleague folders
			// share a display name, and GetFolderDisplay is asked to tell them apart.
			var duplicateColleagueNamesMap = items
				.Where(x => x.Folder.ViewType == FolderViewType.ColleagueOrGroup)
				.Select(x => x.Folder.User?.Name)
				.WhereNotNull()
				.GroupByToImmutableDictionary(x => x, x => x);

			var itemsWithExpanderOpen = items.ToImmutableArray(item => {
				var folder = item.Folder;

				var isExpanderOpenLastSelection = keepCurrentExpanderState;
				// Without carried-over state, a folder is open if it is the selected folder or is
				// linked to it as parent or child through HasParentOf.
				var isExpanderOpen = isExpanderOpenLastSelection
					? mapCurrentExpanderOpen.TryGetStruct(folder.Identity) ?? false
					: folder.EqualsByIdentity(selectedFolder) || selectedFolder.HasParentOf(folder) ||
					  folder.HasParentOf(selectedFolder);

				var duplicatedColleagueName = folder.User?.Name != null &&
				                              duplicateColleagueNamesMap.TryGetOrDefault(folder.User.Name).Count > 1;
				var folderDisplay = folder.GetFolderDisplay(duplicatedColleagueName);

				return (
					item,
					folderDisplay,
					isExpanderOpen,
					isSelected: folder.EqualsByIdentity(selectedFolder)
				);
			});

			if (selectedFolder.ViewType != FolderViewType.Patient) {
				// The warning applies only when a non-patient selected folder is missing, because
				// patient folders can be transiently absent.
				if (itemsWithExpanderOpen.None(x => x.isSelected)) {
					Log.Warning("Patient Thread: Building folders - selected folder {type} not in set of {count}",
						selectedFolder.ViewType, items.Length);
				}
			}

			// Views permission based on role
			var hasBasicPermission = _identityService.GetOrganisationUserRole() == OrganisationUserRole.Basic;
			
			var settings = _settingsService.GetAppSettings();

			var isGroupMessagingEnabled = settings.IsFeatureEnabled(FeatureName.PatientThreadGroupMessaging);
			
			return new MessagingFoldersViewModel(
				itemsWithExpanderOpen.ToImmutableArray(anon => {
					var item = anon.item;

					var folder = item.Folder;

					// Subfolders are the items whose HasParentOf names this folder.
					var hasSubfolders = _GetAllSummaryItemsForFoldersViewModelConstruction(folder).Any();

					// only top level (with subfolders) can have their own section toggled
					var canExpand = folder.CanExpand && hasSubfolders;
					var isExpanderOpen = anon.isExpanderOpen;
					var isSelected = anon.isSelected;
					var containsSelectedFolder = folder.HasSubfolder(selectedFolder);

					var isPatientTriageEnabled = settings.IsFeatureEnabled(FeatureName.PatientTriageEnabled);

					var hasTickets = item.TicketCount > 0;
					// Appointment-request and self-referral folders with tickets are shown even
					// when their feature flag is off.
					var showAppointmentRequests = hasTickets || settings.IsFeatureEnabled(FeatureName.PatientThreadAppointmentRequests);
					var showSelfReferrals = hasTickets || settings.IsFeatureEnabled(FeatureName.PatientThreadSelfReferralMessaging);

					// Unread counts are shown only where the notification toggle does not apply or
					// can be disabled, the folder type allows it, and the folder is not an
					// expanded top-level parent, unless it asks to show counts while expanded.
					var shouldDisplayRecentUnreadItems =
						(!_ShouldNotificationsToggleBeDisplayed(folder) || folder.CanDisableNotifications())
						&& folder.ShowUnreadCountInFolderSummary()
						&& (!folder.IsTopLevelFolder()
						    || !isExpanderOpen || !hasSubfolders
						    || folder.ShowNotificationsWhenExpanded());
					
					// An expandable top level folder totals only its visible children and leaves
					// out its own count. For example, visible children with 2 and 3 unread and a
					// hidden one with 4 give 5.
					var ticketOrUnreadCount = folder.IsTopLevelFolder() && hasSubfolders && !folder.IgnoreChildrenInUnreadTotal()
						? _GetAllSummaryItemsForFoldersViewModelConstruction(folder)
							.Where(x => x.Folder.IsFolderVisible())
							.Sum(x => x.TicketsWithAnyUnreadCount)
						: item.TicketsWithAnyUnreadCount;
					
					var duplicateColleagueName = folder.User?.Name != null &&
					                             duplicateColleagueNamesMap.TryGetOrDefault(folder.User.Name).Count > 1;
					
					return new MessagingFolder(
						folder,
						folder.GetFolderDisplay(duplicateColleagueName),
						item.LoadedState,
						item.TicketCount,
						shouldDisplayRecentUnreadItems,
						ticketOrUnreadCount,
						containsSelectedFolder || isSelected,
						isFromUserClick => {
							// NOTE: selected conversation & folder will be adjusted from the ticket state tick
							
							_latestSectionExpanded.Update(null);

							if (isFromUserClick) {
								_tracker.TrackClickedFolder(folder.ViewType.GetDescription(), folder.User != null);
							}
							
							// Closes every other open expander that is neither this folder, its
							// parent, nor one of its subfolders.
							_GetAllFolders()
								.Where(x => x.IsExpanderOpen &&
								            x.Folder.NotEqualsSafe(folder) &&
								            !x.Folder.HasParentOf(folder) && !x.Folder.HasSubfolder(folder))
								.ForEach(x => x.MarkExpanderClosedFromOtherSelection());

							// isSelected was captured when this list was built, so the summary
							// list is cleared only if the folder was not already selected at that
							// time.
							if (!isSelected) {
								// disable UI immediately
								_threadSummaryList.UpdateStateEmpty(folder);
								_UpdateFolderLoadingAndWatermarks(folder, false, true);
							}
							
							// Forces a rebuild even when the key would match, so expander and
							// selection states show the click straight away.
							_UpdateFolders(items, folder, currentPatient, true);
							
							_ChangeFolderSelection(folder, true);
						},
						canExpand,
						isExpanderOpen,
						ShowEmpty(folder, showAppointmentRequests, showSelfReferrals),
						_principalSystem,
						folder.Patient != null && isPatientTriageEnabled,
						async () => {
							await _patientThreadService.OpenPatientTriageForCurrentPatient(folder.Patient);
						});
				}),
				_latestSectionExpanded,
				_PerformSearchForPatient,
				_latestIsPrivacyModeEnabled,
				hasBasicPermission,
				isGroupMessagingEnabled);

			// Patient folders of other patients are hidden. Top-level folders follow
			// IsFolderVisible. A child is hidden when its parent is collapsed or its feature is
			// off and it has no tickets.
			bool ShowEmpty(PatientThreadFolder folder, bool showAppointmentRequests, bool showSelfReferrals)
			{
				if (folder.ViewType == FolderViewType.Patient && (folder.Patient?.Key).NotEqualsSafe(currentPatient)) {
					return false;
				}

				if (folder.IsTopLevelFolder())
					return folder.IsFolderVisible();

				// With no parent found, FirstOrDefault yields a default tuple whose isExpanderOpen
				// is false, so the child is hidden.
				var parent = itemsWithExpanderOpen
					.FirstOrDefault(x => folder.HasParentOf(x.item.Folder));

				if (!parent.isExpanderOpen) {
					return false;
				}
				
				if (folder.ViewType == FolderViewType.PatientAppointmentRequest && !showAppointmentRequests) {
					return false;
				}
				
				if (folder.ViewType == FolderViewType.SelfReferralRequest && !showSelfReferrals) {
					return false;
				}

				return folder.IsFolderVisible();
			}

			IEnumerable<PatientThreadFolderSummary> _GetAllSummaryItemsForFoldersViewModelConstruction(
				PatientThreadFolder parent) => items.Where(x => x.Folder.HasParentOf(parent));
		}

		/// <summary>
		/// The service is notified of the change. The folder list only reflects it on a later state
		/// tick, which reads the stored preference. Any pending assignment confirmation is
		/// dismissed.
		/// </summary>
		private void _ChangeFolderSelection(PatientThreadFolder folder, bool autoSelectTopItemOnChange)
		{
			_folderSelectionPreference = (folder, autoSelectTopItemOnChange);
			_patientThreadService.NotifyFolderSelection(folder);
			AssignmentConfirmationViewModel = null;
		}

		/// <summary>
		/// Non-patient folders get a single section. Patient folders get NEW, OPEN and DONE
		/// headers, with a new-conversation placeholder in NEW. For example, three tickets, one of
		/// them done, give NEW(1), OPEN(2), DONE(1).
		/// </summary>
		private ImmutableArray<ThreadSummaryListSectionData> _BuildSummaries(
			IEnumerable<TicketSummaryItem> folderItems,
			PatientThreadFolder selectedFolder,
			PatientThreadPatient currentPatient,
			bool isPatientView,
			IScheduler dispatcher)
		{
			var selected = _threadSummaryList.SelectedSummary;

			// Each summary is flagged as selected when its identity equals the current selection,
			// and as belonging to the current patient only outside patient view.
			var ticketsAndSummaries = folderItems.ToImmutableArray(conv => (
				conv.Ticket,
				_ToSummaryModel(
					selectedFolder,
					conv,
					conv.Identity.EqualsSafe(selected?.Identity),
					!isPatientView && conv.Patient.Key.EqualsSafe(currentPatient?.Key),
					dispatcher
				)
			));

			if (!isPatientView) {
				return ImmutableArray.Create(ThreadSummaryListSectionData.ForSingleSection(
					ticketsAndSummaries.ToImmutableArray(x => x.Item2)
				));
			}

			// Tickets passing ShowInOpenSectionInPatientView go to OPEN and the rest go to DONE.
			var all = FilteredCollection.ToFiltered(ticketsAndSummaries, x => x.Item1.ShowInOpenSectionInPatientView())
				.PerformItemMap(x => x.Item2);

			var sections = ImmutableArray.Create(
				ThreadSummaryListSectionData.ForHeaderSection("OPEN", all.Included),
				ThreadSummaryListSectionData.ForHeaderSection("DONE", all.Excluded));

			var folderPatient = selectedFolder.Patient;
			// A patient folder without a patient gets no NEW section.
			if (folderPatient == null) {
				Log.Error("Patient Thread Summary: Patient Type Folder with null patient");
				return sections;
			}

			// The local empty identity stands for an unsent new conversation; the placeholder
			// counts as selected when the current selection equals it.
			var pti = PatientTicketIdentity.LocalEmptyForPatient(folderPatient.Key);

			var newVm = ThreadSummaryViewModel.CreateForNewTicket(
				folderPatient,
				pti,
				selectedFolder,
				pti.EqualsSafe(selected?.Identity),
				(model, fromUserClick) => {

					// Tracked only when the click moves the selection to this placeholder.
					if (fromUserClick && _threadSummaryList.SelectedSummary != model) {
						_tracker.TrackClickedPatientConversationCreate(AnalyticPropertyValue.AppOrigin.DesktopPatientThread);
					}
					
					_OnSelectThreadSummary(folderPatient, pti, null, null, model, fromUserClick);
				},
				_latestIsPrivacyModeEnabled.LatestValue);

			var newSection = ThreadSummaryListSectionData.ForHeaderSection("NEW", ImmutableArray.Create(newVm));
			
			return new[] {newSection}.Concat(sections).ToImmutableArray();
		}

		private static string _GetEmptyFolderIcon(PatientThreadFolder folder)
		{
			// Inbox-like folder types share the inbox illustration, and every other type uses the
			// folder illustration.
			switch (folder.ViewType) {
				case FolderViewType.Inbox:
				case FolderViewType.ColleagueOrGroup:
				case FolderViewType.GroupInbox:
				case FolderViewType.OpenAll:
				case FolderViewType.GroupPatientAppointmentRequests:
					return "../Resources/patientThread-inbox-512.png";
			}
			return "../Resources/patientThread-folder-512.png";
		}

		private void _TrackClickedDoneReopenButton(PatientThreadTicket ticket, bool isMarkingDone, DateTimeOffset clickedDoneButtonAt, double timeInViewMs = 0, double workDurationMs = 0)
		{
			// For Done, the elapsed time runs from the CreatedAt of the first entry in
			// ticket.Notes to the click, and is zero when there are no notes. Reopen sends neither
			// that time nor the work duration.
			if (isMarkingDone) {
				// How long has elapsed since the last message or diary note was added?
				var lastItemCreatedAt = ticket.Notes.FirstOrDefault()?.CreatedAt;
				var timeElapsedFromLastItemToDone = lastItemCreatedAt != null
					? clickedDoneButtonAt - lastItemCreatedAt   // (Nullable<DateTimeOffset>, DateTimeOffset) => TimeSpan?
					: null as TimeSpan?;                        // (TimeSpan?) => TimeSpan?

				_tracker.TrackClickedChangeOpenDone(
					isMarkingDone,
					_patientThreadService.GetEmrRole(),
					timeInViewMs,
					ticket.Identity.GetConversationId(),
					ticket.GetDescription(),
					(timeElapsedFromLastItemToDone ?? TimeSpan.Zero).ToString(),
					workDurationMs
				);
			}
			else {
				_tracker.TrackClickedChangeOpenDone(isMarkingDone, _patientThreadService.GetEmrRole(), timeInViewMs, ticket.Identity.GetConversationId(), ticket.GetDescription());
			}
		}

		private void _OnSelectThreadSummary(PatientThreadPatient patient, PatientTicketIdentity identity, PatientThreadItem display,
			int? unreadCount, ThreadSummaryViewModel model, bool isFromUserClick)
		{
			// Takes a snapshot before deselecting, so every summary except the clicked one is
			// marked deselected.
			_threadSummaryList.AllItems
				.ToImmutableArray()
				.Where(x => x != model)
				.ForEach(x => x.MarkDeselected());

			// Only user clicks open the ticket. A local identity opens in the add-note view, and
			// anything else opens collapsed.
			if (isFromUserClick) {
				_tracker.TrackClickedTicketSummary(unreadCount ?? 0);

				_SelectTicketWithTags(
					patient,
					identity,
					_GetAllPreTagsFilterCurrent(display as IPatientThreadActionableNote),
					false,
					false,
					identity.IsLocal ? PatientThreadViewModel.ConversationActionType.AddNote : PatientThreadViewModel.ConversationActionType.Collapsed);
			}
		}

		private ImmutableArray<NoteSegment> _GetAllPreTagsFilterCurrent(IPatientThreadActionableNote note)
		{
			var folder = _GetFolderContextLogIfNull();
			return _GetAllPreTagsFilterCurrentForContext(note, folder);
		}
		
		/// <summary>
		/// Collects reply tags from the note and keeps only segments whose Type is TaggedUserGroup.
		/// It removes duplicates by key, drops tags of the current user, then drops tags that name
		/// the folder being viewed. A null note gives an empty array.
		/// </summary>
		private ImmutableArray<NoteSegment> _GetAllPreTagsFilterCurrentForContext(IPatientThreadActionableNote actionable, PatientThreadFolder folder)
		{
			if (actionable == null) return ImmutableArray<NoteSegment>.Empty;

			var currentUser = _patientThreadService.GetCurrentUser();

			var replyTag = actionable.GetUserForReplyTag();
			var segs = new NoteSegment[0]
					// The reply to tags: single tag for a single thread (by user)
					.Concat(replyTag != null ? new []{new NoteTagSegment(replyTag)} : new NoteSegment[0])
					// The reply to tags: from a thread with mentions (non-user)
					.Concat(actionable.GetSegmentsForReplyTags().Where(s => s.Type != NoteSegment.SegmentType.TaggedUser))
					.Where(x => x.Type == NoteSegment.SegmentType.TaggedUserGroup)
					.DistinctByFieldSafe(x => x.GetKey() ?? string.Empty)
					.WhereNot(seg => seg is NoteTagSegment tagSeg && tagSeg.User?.EqualsSafe(currentUser) == true)
					.ToImmutableArray();
					
			// Without a folder the context filter is skipped.
			if (folder == null) return segs;

			return segs
				.WhereNot(x => _SegmentMatchesCurrentContext(folder, x))
				.ToImmutableArray();
		}

		private bool _SegmentMatchesCurrentContext(PatientThreadFolder folder, NoteSegment segment)
		{
			// User-based folders compare a tagged user's id with the folder's EntityId, and group
			// folders compare a tagged group's id. Example: in a GroupInbox folder whose EntityId
			// is that group's id, the group tag is removed. Other known types match nothing, and
			// an unlisted type throws.
			switch (folder.ViewType) {
				case FolderViewType.Inbox:
				case FolderViewType.OpenMine:
				case FolderViewType.ColleagueOrGroup:
					return (segment as NoteTagSegment)?.User?.Id.EqualsSafe(folder.EntityId) == true;

				case FolderViewType.GroupInbox:
				case FolderViewType.OpenGroup:
				case FolderViewType.GroupAll:
				case FolderViewType.GroupDone:
				case FolderViewType.GroupTeamNotification:
				case FolderViewType.GroupPatientAppointmentRequests:
					return (segment as NoteUserGroupTagSegment)?.UserGroup?.Id.EqualsSafe(folder.EntityId) == true;

				case FolderViewType.DoneMine:
				case FolderViewType.DoneAll:
				case FolderViewType.OpenAll:
				case FolderViewType.DoneGroup:
				case FolderViewType.Group:
				case FolderViewType.PatientHistory:
				case FolderViewType.PatientAppointmentRequest:
				case FolderViewType.AllDone:
				case FolderViewType.ColleagueDone:
				case FolderViewType.OpenSent:
				case FolderViewType.ColleagueSent:
				case FolderViewType.OpenScheduled:
				case FolderViewType.ColleagueScheduled:
				case FolderViewType.Patient:
				case FolderViewType.SelfReferralRequest:
					return false;

				default: throw new ArgumentOutOfRangeException();
			}
		}

		private PatientThreadFolder _GetFolderContextLogIfNull()
		{
			var folder = _GetCurrentSelectedFolder();
			if (folder == null) {
				Log.Warning("Patient Thread: No selected Folder for analysing unread");
			}

			return folder;
		}
		
		private ImmutableArray<MessagingFolder> _GetAllFolders() => _folders.AllFolders;

		private MessagingFolder _FindMessagingFolderMatching(PatientThreadFolder folder)
		{
			return _GetAllFolders().FirstOrDefault(x => x.Folder.EqualsByIdentity(folder));
		}

		/// <summary>
		/// Uses the folder list's selection first. One selected folder is returned directly. When
		/// two are selected and one is a Done, Sent or Scheduled subfolder, that one is returned;
		/// for example, OpenAll with AllDone returns AllDone. Any other count of two or more is
		/// logged, and the summary list's folder is used instead. Null means neither source has a
		/// selection.
		/// </summary>
		private PatientThreadFolder _GetCurrentSelectedFolder([CallerMemberName] string caller = null)
		{
			var allFolders = _GetAllFolders();
			
			// Primary - list folder selection
			var foldersList = allFolders
				.Where(x => x.IsSelected)
				.ToImmutableArray(x => x.Folder);

			if (foldersList.Length > 0) {
				if (foldersList.Length==1) {
					return foldersList[0];
				}
		
				if (foldersList.Length == 2) {
					if (foldersList.Any(x => {
						switch (x.ViewType) {
							case FolderViewType.AllDone:
							case FolderViewType.ColleagueDone:
							case FolderViewType.OpenSent:
							case FolderViewType.ColleagueSent:
							case FolderViewType.OpenScheduled:
							case FolderViewType.ColleagueScheduled:
								return true;
							
							default:
								return false;
						}
					})) {
						// Select the subfolder
						
						return foldersList.First(x => {
							switch (x.ViewType) {
								case FolderViewType.AllDone:
								case FolderViewType.ColleagueDone:
								case FolderViewType.OpenSent:
								case FolderViewType.ColleagueSent:
								case FolderViewType.OpenScheduled:
								case FolderViewType.ColleagueScheduled:
									return true;
							
								default:
									return false;
							}
						});
					}
				}

				Log.Warning("Patient Thread: More than two folders are selected {selectedFolders}", foldersList);
			}

			// Secondary (shouldn't be required) - ticket selection
			var selectedItemsFolder = ThreadSummaryList.SelectedFolder;
			// A non-patient folder reaching this fallback is logged with the caller's name.
			if (selectedItemsFolder != null) {
				// Patient list will be cleared when you select a thread
				if (selectedItemsFolder.ViewType != FolderViewType.Patient) {
					Log.Warning("Patient Thread: No selected Folder from FolderList (of {count}) and Selected Summary folder not patient type. {viewType}. [{caller}]", allFolders.Length, selectedItemsFolder.ViewType, caller);
				}

				return selectedItemsFolder;
			}

			return null;
		}		

		private string _GetTeamName()
		{
			var folder = _GetCurrentSelectedFolder();
			if (folder == null) {
				// An empty string is returned when there is no selection, but it is only logged as
				// an error when folders exist.
				if (Folders.AllFolders.Any()) {
					Log.Error("Attempt to get TeamName with no selected folder");
				}
				return string.Empty;
			}
			
			return folder.GetTeamName();
		}

		/// <summary>
		/// Maps a subfolder tab to a folder type, using the colleague variants when the current
		/// folder is a colleague one. Example: the Done tab on a colleague folder for user U
		/// selects U's ColleagueDone folder.
		/// </summary>
		private void _UpdateSubfolderSelection(Subfolder subfolder)
		{
			var folder = _GetCurrentSelectedFolder();

			void ChangeFolder(FolderViewType viewType, string userId)
			{
				var match = _GetAllFolders()
					.FirstOrDefault(x => x.Folder.ViewType == viewType && x.Folder?.User?.Id == userId);
				// Does nothing when no folder of that type and user exists or it is already the
				// current folder.
				if (match == null || match.Folder == folder) return;
				
				_tracker.TrackClickedSubfolder(match.Folder.ViewType.GetDescription(), match.Folder.User != null);
				_tracker.TrackClickedFolder(match.Folder.ViewType.GetDescription(), match.Folder.User != null);

				// The list is blanked only if the target is not already selected, so the screen
				// shows loading at once.
				if (!match.IsSelected) {
					// disable UI immediately
					_threadSummaryList.UpdateStateEmpty(match.Folder);
					_UpdateFolderLoadingAndWatermarks(match.Folder, false, true);
				}
			
				_ChangeFolderSelection(match.Folder, true);
			}

			if (folder == null || !folder.ShouldSubfoldersBeDisplayedForFolder())
				return;

			var isGroupSubFolder = folder.ViewType == FolderViewType.ColleagueOrGroup || folder.ViewType == FolderViewType.ColleagueDone ||
			                       folder.ViewType == FolderViewType.ColleagueSent ||
			                       folder.ViewType == FolderViewType.ColleagueScheduled;

			var userId = folder.User?.Id;

			switch (subfolder) {
				case Subfolder.Open:
					ChangeFolder(isGroupSubFolder ? FolderViewType.ColleagueOrGroup : FolderViewType.OpenAll, userId);
					break;
				
				case Subfolder.Done:
					ChangeFolder(isGroupSubFolder ? FolderViewType.ColleagueDone : FolderViewType.AllDone, userId);
					break; 
				
				case Subfolder.Sent:
					ChangeFolder(isGroupSubFolder ? FolderViewType.ColleagueSent : FolderViewType.OpenSent, userId);
					break;
				 
				case Subfolder.Scheduled:
					ChangeFolder(isGroupSubFolder ? FolderViewType.ColleagueScheduled : FolderViewType.OpenScheduled, userId);
					break;
			}
		}

		/// <summary>
		/// The reverse of _UpdateSubfolderSelection: the bar index is the Subfolder value of the
		/// folder type, and Open is the default.
		/// </summary>
		private void _SelectSubfolderForFolder(PatientThreadFolder folder)
		{
			if (!folder.ShouldSubfoldersBeDisplayedForFolder()) return;
			
			switch(folder.ViewType) {
				case FolderViewType.AllDone:
				case FolderViewType.ColleagueDone:
					SubfolderBar.SelectedIndex = (int)Subfolder.Done;
					break;
				
				case FolderViewType.OpenSent:
				case FolderViewType.ColleagueSent:
					SubfolderBar.SelectedIndex = (int)Subfolder.Sent;
					break;
				
				case FolderViewType.OpenScheduled:
				case FolderViewType.ColleagueScheduled:
					SubfolderBar.SelectedIndex = (int)Subfolder.Scheduled;
					break;
				
				default:
					SubfolderBar.SelectedIndex = (int)Subfolder.Open;
					break;
			}
		}

		/// <summary>
		/// Does nothing, not even tracking, when the selected folder has no user group. After a
		/// failed update, the toggle's left state is set from isMember.
		/// </summary>
		private async Task _UpdateUserGroupMembership(bool isMember, Action<string> fnTrackClicked)
		{
			var userGroup = _GetCurrentSelectedFolder()?.UserGroup;
			if (userGroup == null) return;

			fnTrackClicked(userGroup.Name);
			
			var success = await _patientThreadService.UpdateUserGroupMembership(userGroup, isMember);
			if (!success) NotificationsToggle.SetLeftState(isMember);
		}

		private bool _ShouldShowMembershipMessage(PatientThreadFolder selectedFolder)
		{
			return selectedFolder != null &&
			       selectedFolder.ViewType == FolderViewType.GroupTeamNotification &&
			       selectedFolder.ShowMembershipMessage;
		}

		/// <summary>
		/// Selects the found patient's folder without auto-selecting its top item, then opens a new
		/// conversation for that patient in the add-note view.
		/// </summary>
		protected override async Task _PerformSearchForPatient()
		{
			var patient = await _fnSearchForPatient.Invoke("Sidebar");
			if (patient?.PatientIdentity != null) {
				_ChangeFolderSelection(PatientThreadFolder.FromPatient(patient), false);
				await _SelectTicket(patient.PatientIdentity, TicketIdentity.LocalEmptyForPatient, true, false, !_canUseTeamMessaging, PatientThreadViewModel.ConversationActionType.AddNote);
			}
		}

		protected override bool _HasInitialStateHasLoaded() => _initialStateHasLoaded;

		/// <summary>
		/// For SMS, an existing patient folder is found by patient identity or asked of the
		/// service. For compose, the patient comes from a search. Cancelling the search does
		/// nothing.
		/// </summary>
		protected override async Task _OpenPatientMessaging(PatientIdentity smsPatient)
		{
			if (smsPatient != null) {
				// SMS
				var patientFolder = _GetAllFolders().Select(x => x.Folder)
					.FirstOrDefault(x => smsPatient.IdentifiesSamePatient(x.Patient?.PatientIdentity));
				if (patientFolder == null) {
					var patient = await _patientThreadService.GetCreatePatientThreadPatient(smsPatient);
					patientFolder = patient != null ? PatientThreadFolder.FromPatient(patient) : null;
				}
				
				await Select(patientFolder, smsPatient);
			} else {
				// Compose
				var patient = await _fnSearchForPatient("Compose");
				if (patient?.PatientIdentity != null) {
					await Select(PatientThreadFolder.FromPatient(patient), patient.PatientIdentity);
				}
			}

			// Selects the folder if there is one and, when the list shows it, highlights its first
			// summary, which in patient view is the new-conversation placeholder. The new
			// conversation is loaded either way.
			async Task Select(PatientThreadFolder patientFolder, PatientIdentity select)
			{
				if (patientFolder != null) {
					await _WaitForInitialLoadFromService("_OpenPatientMessaging");
					await _SelectFolderAndWaitForLoad(patientFolder);
					if (_threadSummaryList.SelectedFolder.EqualsSafe(patientFolder)) {
						var matchingSummary = _threadSummaryList.Sections.FirstOrDefault()?.Items.FirstOrDefault();
						if (matchingSummary != null) {
							_threadSummaryList.SelectedSummary = matchingSummary;
						}
					}
				}
				await _LoadAndSelectPatientThread(select, TicketIdentity.LocalEmptyForPatient, false, false, true, "Open Patient Messaging");
			}
		}

		protected override ImmutableArray<NoteSegment> _GetAllPreTagsFilterCurrent(PatientThreadPatientTicket ticket)
		{
			// Without a selected folder no note is taken, so the result is an empty array.
			var folder = _GetFolderContextLogIfNull();

			var note = folder != null
				? ticket?.Ticket.GetNoteForPreTags(folder)
				: null;
			
			return _GetAllPreTagsFilterCurrentForContext(note, folder);
		}

		protected override void _OnSelectedThreadChanged()
		{
			OnPropertyChangedExplicit(nameof(ShowPatientThread));
			AssignmentConfirmationViewModel = null;
		}

		protected override void _NotifyConversationSelectionChanging(PatientThreadPatient patient, TicketIdentity identity)
		{
			_threadSummaryList.SelectConversationNoAction(patient?.PatientIdentity, identity);
		}

		protected override bool _EnableTicketActionsInCurrentView { get; } = true;
		/// <summary>
		/// Click time and view durations are taken before the confirmation dialog so they do not
		/// include it. A cancel returns false with the current time. After the service call the
		/// stopwatch is reset, whatever the outcome.
		/// </summary>
		protected override async Task<WrappedResult<(bool shouldReFocus, DateTimeOffset startedAt)>> _ChangeDoneState(PatientTicketIdentity identity, bool isMarkingDone)
		{
			var clickedDoneButtonAt = DateTimeOffset.Now;
			var timeInViewMs = _ticketActionsStopwatch.GetTicketInViewDurationMs();
			var workDurationMs = _ticketActionsStopwatch.GetWorkDurationMs();
			if (!(await _CheckShouldChangeDoneState(identity, isMarkingDone))) {
				_tracker.TrackUserCancelledDone(AnalyticPropertyValue.AppOrigin.PatientSummary);
				return WrappedResult.Create((false, DateTimeOffset.UtcNow));
			}

			var startedAt = DateTimeOffset.UtcNow;
			// The service calls the tracking callback with the ticket it acted on.
			var result = await _patientThreadService.ChangeTicketDoneState(identity, t => _TrackClickedDoneReopenButton(t, isMarkingDone, clickedDoneButtonAt, timeInViewMs, workDurationMs));
			
			_ticketActionsStopwatch.ResetAll();
			
			if (!result.ServerSuccess) {
				// Needed when conversation was partially sent. Selection will be cleared otherwise due to folder polling.
				await _SelectTicket(
					identity.PatientIdentity,
					identity.TicketIdentity,
					true,
					false,
					false,
					PatientThreadViewModel.ConversationActionType.Collapsed);

				// The true flag asks for focus to return to the conversation even though the
				// change failed.
				return WrappedResult.FailStruct((true, startedAt), "Failed marking done");
			}

			// Updates the list item straight away, without waiting for the next state tick.
			_threadSummaryList.ChangeItemDoneState(identity, isMarkingDone);
			await _SelectTicket(
				identity.PatientIdentity,
				identity.TicketIdentity,
				true,
				false,
				false,
				PatientThreadViewModel.ConversationActionType.Collapsed);

			return WrappedResult.Create((true, startedAt));
		}

		private void _TrackDoneReopenButtonResponse(
			bool isMarkingDone,
			ConversationIdentity identity,
			string ticketDescription,
			string conversationRequestType,
			bool hasError,
			DateTimeOffset startedActionAt,
			DateTimeOffset? conversationStartedAt,
			DateTimeOffset uiRenderedAt,
			bool? isReceptionFlow)
		{
			// Minutes are truncated. Example: a conversation started at 10:00 and acted on at
			// 10:45:30 gives 45. Without a start time the value is null.
			var minutesSinceConversationStarted = conversationStartedAt.HasValue
				? (int)(startedActionAt - conversationStartedAt.Value).TotalMinutes
				: (int?)null;
			var uiRenderDurationMs = (uiRenderedAt - startedActionAt).TotalMilliseconds;

			if (isMarkingDone) {
				_tracker.TrackDoneButtonResponse(
					identity,
					ticketDescription,
					conversationRequestType,
					hasError,
					conversationStartedAt,
					uiRenderDurationMs,
					null,
					null,
					null,
					isReceptionFlow,
					null,
					minutesSinceConversationStarted,
					AnalyticPropertyValue.AppOrigin.DesktopPatientThread);
				return;
			}

			_tracker.TrackReopenButtonResponse(
				identity,
				ticketDescription,
				conversationRequestType,
				hasError,
				conversationStartedAt,
				uiRenderDurationMs,
				null,
				null,
				null,
				isReceptionFlow,
				minutesSinceConversationStarted,
				AnalyticPropertyValue.AppOrigin.DesktopPatientThread);
		}

		protected override async Task<bool> _MatchPatient(PatientTicketIdentity identity, PatientInfo patientInfo)
		{
			// Nothing is sent to the service unless the dialog is confirmed.
			if (!(await _ConfirmMatchPatient(identity))) return false;
			
			var result = await _patientThreadService.MatchPatient(identity, patientInfo.PatientIdentity);
			return result.ServerSuccess;
		}

		protected override async Task<bool> _UnmatchPatient(PatientTicketIdentity identity)
		{
			if (!(await _ConfirmUnmatch(identity))) return false;
			
			var result = await _patientThreadService.UnmatchPatientFromTicket(identity);
			return result.ServerSuccess;
		}

		protected override Func<ImmutableArray<NoteSegment>, Task<bool>> _GetFnSendNote(PatientTicketIdentity identity, bool warnIfSendWithoutTags) 
			=> async segs => {
				var result = await _patientThreadService.AddNote(identity, segs);
				if (result == null) return false;
				
				if (identity.IsLocal) {
					await _SelectTicket(
						identity.PatientIdentity,
						result,
						true,
						false,
						false,
						PatientThreadViewModel.ConversationActionType.Collapsed);
				}

				return true;
			};

		protected override void _SendTyping(PatientTicketIdentity identity)
		{
			_patientThreadService.SendTyping(identity);
		}
		
		protected override void _SendThreadActive(PatientTicketIdentity identity)
		{
			_patientThreadService.SendThreadActive(identity);
		}

		protected override void _ProcessMarkReadResult(PatientTicketIdentity identity, PatientThreadServiceResult result)
		{
			var selectedSummary = ThreadSummaryList.SelectedSummary;
			// Forces a refresh only when the selected summary still shows unread, is the marked
			// thread, and the result reports a failure or no change.
			if (selectedSummary != null && selectedSummary.ShowUnread && selectedSummary.Identity.EqualsSafe(identity) && _ShouldForceRefreshFromResult(result)) {
				// an odd case where the page has been loaded in session only, when visiting the page
				_OnUnexpectedErrorForceRefreshUI(identity, result, $"MarkRead: SummaryUnreadCount: {selectedSummary.Unread}");
			}
		}

		protected override async Task<AssignWithNoteState> _ChangeAssigneeWithNote(
			PatientIdentity patientIdentity, 
			TicketAssignee assignee, 
			PatientTicketIdentity identity, 
			string note)
		{
			TicketIdentity addNoteResult = null;
			// The note is added only after the assignment has succeeded.
			var assignResult = await _patientThreadService.ChangeTicketAssignee(identity, assignee);

			if (assignResult.ServerSuccess) {
				if (note != null) {
					var segs = ImmutableArray.Create<NoteSegment>(new NoteTextSegment(note));
					addNoteResult = await _patientThreadService.AddNote(identity, segs);
				}

				var keepSelection = false;
				switch (_GetCurrentSelectedFolder()?.ViewType) {
					// the ticket remains listed in these folders, so the selection is kept
					case FolderViewType.OpenMine:
					case FolderViewType.OpenAll:
					case FolderViewType.OpenGroup:
					case FolderViewType.GroupAll:
					case FolderViewType.OpenSent:
					case FolderViewType.OpenScheduled:
					case FolderViewType.Patient:
						keepSelection = true;
						break;
				}

				// In any other folder the ticket may leave the list, so the view closes it and
				// shows a confirmation. The confirmation includes the note only if it was added.
				if (!keepSelection) {
					_ClearTicket();
					
					AssignmentConfirmationViewModel = new AssignmentConfirmationViewModel(assignee, addNoteResult != null ? note : null);
				}
			} else {
				// After a failed assignment the ticket is reopened in the assign view.
				await _SelectTicket(
					patientIdentity,
					identity.TicketIdentity,
					true,
					false,
					false,
					PatientThreadViewModel.ConversationActionType.Assign);
			}

			// Example: assigned with a note that failed gives TagSendFail; assigned with no note
			// gives Success; a failed assignment gives TicketActionFail.
			if (assignResult.ServerSuccess && (note == null || addNoteResult != null)) return AssignWithNoteState.Success;

			// If the assign succeeded but the given note could not be added, this returns
			// TagSendFail.
			return assignResult.ServerSuccess ? AssignWithNoteState.TagSendFail : AssignWithNoteState.TicketActionFail;
		}
		
		protected override async Task<bool> _ChangeUrgentState(PatientTicketIdentity identity, bool isMarkingUrgent, PatientThreadViewModel.ConversationActionType viewToDisplay)
		{
			// The flag is not passed to the service; it is used only to update the list item after
			// success.
			var result = await _patientThreadService.ChangeTicketUrgentState(identity);
			
			// Needed when conversation was partially sent. Selection will be cleared otherwise due to folder polling.
			await _SelectTicket(
				identity.PatientIdentity,
				identity.TicketIdentity,
				true,
				false,
				false,
				viewToDisplay);
			
			if (result.ServerSuccess) {
				_threadSummaryList.ChangeItemUrgency(identity, isMarkingUrgent);
			}
			
			return result.ServerSuccess;
		}
		
		private static bool _ShouldForceRefreshFromResult(PatientThreadServiceResult result)
		{
			// KEY CRITERIA: the api call failed - if you don't refresh, then you lose consistency with the server and cannot repeat the same action
			// I.e. a server success could still result in a failure, because of CURRENT local criteria, but the actions can still proceed 
			return !result.AnyChangedItems || !result.ServerSuccess;
		}

		protected override void _SaveDraft(PatientTicketIdentity patientKey, ImmutableArray<NoteSegment> segs)
		{
			_patientThreadService.SaveDraft(patientKey, segs);
		}

		protected override bool _IsNoteUnreadForContext(IPatientThreadActionableNote note)
		{
			// Returns false when there is no folder context.
			var folder = _GetFolderContextLogIfNull();
			return folder != null && note.IsUnreadForFolderContext(folder);
		}

		private async Task<bool> _CheckShouldChangeDoneState(PatientTicketIdentity identity, bool isMarkingDone)
		{
			// Asks only when marking Done, tags are enabled and the current user is not the
			// assignee. The assignee check is awaited only when the first two conditions hold.
			var needsConfirmation = isMarkingDone
				&& _patientThreadService.AddingNotesWithTagsIsEnabled()
				&& !await _patientThreadService.IsCurrentUserTicketAssignee(identity);

			if (needsConfirmation && !await _ConfirmChangeToDone()) return false;

			return true;
		}

		private async Task<bool> _ConfirmChangeToDone()
		{
			// A dialog error maps to Canceled, so it counts as not confirmed.
			var result = await _fnGetDialogService().CreateMessageDialog(
				"Are you sure you want to mark this as Done?",
				"This will mark the conversation as Done for everyone. If you want someone to see it in their inbox, assign the message to them instead.",
				MessageDialogStyle.AffirmativeAndNegative,
				ex => MessageDialogResult.Canceled,
				_markDoneDialogSettings);

			return result == MessageDialogResult.Affirmative;
		}

		private async Task<bool> _ConfirmMatchPatient(PatientTicketIdentity ticketIdentity)
		{
			// The outcome is tracked against the conversation either way.
			var result = await _fnGetDialogService().CreateMessageDialog(
				"Confirm patient selection",
				"Please double check this is the patient you intended to match this conversation to.",
				MessageDialogStyle.AffirmativeAndNegative,
				ex => MessageDialogResult.Canceled,
				_confirmAffirmativeDialogSettings);

			var isConfirmed = result == MessageDialogResult.Affirmative;
			var conversationIdentity = ticketIdentity.TicketIdentity.GetConversationIdentity();
			if (isConfirmed) {
				_tracker.TrackPatientMatchModalConfirm(conversationIdentity);
			} else {
				_tracker.TrackPatientMatchModalCancel(conversationIdentity);
			}

			return isConfirmed;
		}

		private async Task<bool> _ConfirmUnmatch(PatientTicketIdentity ticketIdentity)
		{
			// Same dialog and tracking pattern as matching, for unmatching.
			var isConfirmed = await _fnGetDialogService().CreateMessageDialog(
				"Confirm patient unmatching",
				"Please double check that you would like to unmatch the current patient of this conversation.",
				MessageDialogStyle.AffirmativeAndNegative,
				ex => MessageDialogResult.Canceled,
				_confirmAffirmativeDialogSettings) == MessageDialogResult.Affirmative;

			var conversationIdentity = ticketIdentity.TicketIdentity.GetConversationIdentity();
			if (isConfirmed) {
				_tracker.TrackPatientUnMatchModalConfirm(conversationIdentity);
			} else {
				_tracker.TrackPatientUnMatchModalCancel(conversationIdentity);
			}

			return isConfirmed;
		}

		protected override async Task<bool> _AddTicketLabel(PatientTicketIdentity identity, string labelCode, string otherDescription)
		{
			var result = await _patientThreadService.AddTicketLabel(identity, labelCode, otherDescription);
			return result.ServerSuccess;
		}

		/// <summary>
		/// Value key for the folder list's inputs, so _UpdateFolders can skip rebuilds when items,
		/// selection and patient are unchanged.
		/// </summary>
		private class MessagingFoldersKey : IEquatable<MessagingFoldersKey>
		{
			public bool Equals(MessagingFoldersKey other)
			{
				if (other is null) return false;
				if (ReferenceEquals(this, other)) return true;
				return CurrentPatient.EqualsSafe(other.CurrentPatient) && Items.EqualsSafe(other.Items) && SelectedFolder.EqualsSafe(other.SelectedFolder);
			}

			public override bool Equals(object obj)
			{
				if (obj is null) return false;
				if (ReferenceEquals(this, obj)) return true;
				return obj.GetType() == GetType() && Equals((MessagingFoldersKey) obj);
			}

			/// <summary>
			/// Combines the three parts with the usual multiply-by-397 XOR pattern; a null patient
			/// contributes 0.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked {
					var hashCode = CurrentPatient != null ? CurrentPatient.GetHashCodeSafe() : 0;
					hashCode = (hashCode * 397) ^ Items.GetHashCodeSafe();
					hashCode = (hashCode * 397) ^ SelectedFolder.GetHashCodeSafe();
					return hashCode;
				}
			}

			public static bool operator ==(MessagingFoldersKey left, MessagingFoldersKey right)
			{
				return Equals(left, right);
			}

			public static bool operator !=(MessagingFoldersKey left, MessagingFoldersKey right)
			{
				return !Equals(left, right);
			}

			public MessagingFoldersKey(CollectionKey<PatientThreadFolderSummary> items, PatientThreadFolder selectedFolder, PatientKey currentPatient)
			{
				Items = items;
				SelectedFolder = selectedFolder;
				CurrentPatient = currentPatient;
			}

			public CollectionKey<PatientThreadFolderSummary> Items { get; }
			public PatientThreadFolder SelectedFolder { get; }
			public PatientKey CurrentPatient { get; }
		}

		/// <summary>
		/// The order matches the subfolder bar's indices, which are set by casting these values.
		/// </summary>
		private enum Subfolder { Open = 0, Done, Sent, Scheduled }
		
		/// <summary>
		/// Shows a folder's tickets in pages of 50. It draws more rows from its local copy first
		/// and only asks the server once all local rows are shown.
		/// </summary>
		private class ThreadListPaginatingBuffer : IDisposable
		{
			private readonly Func<Task> _fnGetMoreTickets;
			private ImmutableArray<TicketSummaryItem> _allItems = ImmutableArray<TicketSummaryItem>.Empty;
			private int _drawCount = _drawCountIncrement;

			private PatientThreadFolder _previousSelection;
			private const int _drawCountIncrement = 50;

			private readonly DisposeSafeSubject<Unit> _changes = DisposeSafe.CreateSubject<Unit>();

			public ThreadListPaginatingBuffer(Func<Task> fnGetMoreTickets)
			{
				_fnGetMoreTickets = fnGetMoreTickets;
			}

			public IEnumerable<TicketSummaryItem> GetPaginatedItems(PatientThreadFolder folder, ImmutableArray<TicketSummaryItem> items)
			{
				// A new folder starts again from its minimum draw count
				var minFolderDrawCount = _GetMinFolderDrawCount(folder);
				// Example: staying in a folder at 150 keeps 150, while switching folders resets to
				// 50, or 100 for a patient folder. Max ensures a folder never draws fewer than its
				// minimum.
				_drawCount = _previousSelection.EqualsSafe(folder) ? _drawCount.Max(minFolderDrawCount) : minFolderDrawCount;
				
				_previousSelection = folder;

				// The latest list is kept so CanDrawMore and GetMoreTickets judge against it.
				_allItems = items;
				return _drawCount < _allItems.Length
					? _allItems.Take(_drawCount)
					: _allItems;
			}

			public bool CanDrawMore() => _drawCount < _allItems.Length;

			/// <summary>
			/// Example: with 120 items and 100 drawn, the count rises to 150, all 120 show, and the
			/// change signal re-runs the state loop. The next call fetches from the server because
			/// 150 is not below 120.
			/// </summary>
			public Task GetMoreTickets()
			{
				if (_drawCount < _allItems.Length) {
					_drawCount += _drawCountIncrement;
					_changes.SafeOnNext(Unit.Instance);
					return Task.CompletedTask;
				}

				return _fnGetMoreTickets();
			}

			/// <summary>
			/// To trigger refreshes when the more change
			/// </summary>
			public IObservable<Unit> GetObservableChange() => _changes.SafeObservable();

			public void Dispose()
			{
				_changes.Dispose();
			}

			/// <summary>
			/// Patient folders start with twice the usual number of items drawn.
			/// </summary>
			private static int _GetMinFolderDrawCount(PatientThreadFolder folder)
			{
				switch (folder.ViewType) {
					case FolderViewType.Patient:
						return _drawCountIncrement * 2;
					default:
						return _drawCountIncrement;
				}
			}
		}
	}
}
