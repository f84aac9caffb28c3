/*
 * Exposes the bindable state of a patient thread view: commands, button view models, icons, and
 * flags that are computed from the current view type, the selected conversation pane action and
 * whether the interactions pane is shown. Stored properties have private setters that go through
 * SetProperty, so the view reads them but only the view model changes them. The view reports
 * scroll position and window focus through RegisterScroll and RegisterWindowTopMostAndFocused,
 * which re-run read marking and the "get more" check, and can trigger paging that doubles the
 * number of drawn messages. Helpers build tagging editors, send-note buttons, sorted tag lists,
 * the new-messages line position and a typing indicator that clears itself after a timeout.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Abstractions.Model.NetFx;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Helpers;
using valviRel.UI.MessagePatient;
using valviRel.UI.PatientThreadDrafts;
using valviRel.UI.Shared;
using Serilog;

namespace valviRel.UI.PatientThread
{
	public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
	{
		public ICommand UnapprovedHelpCommand { get; }

		private string _threadSelectDisplay = string.Empty;

		public string ThreadSelectDisplay
		{
			get => _threadSelectDisplay;
			private set => SetProperty(ref _threadSelectDisplay, value);
		}

		public ButtonSpinnerViewModel OpenInPrincipalSystem { get; }

		public ButtonSpinnerViewModel UnmatchPatientFromTicketButton { get; }

		public ImmutableArray<ICommand> TicketLabelButton { get; }

		public ICommand MatchPatientCommand { get; }

		/// <summary>On a Patient Thread, the title of Standalone / Single Patient Ticket Conversation.</summary>
		public string PatientThreadDetailHeader { get; }

		private bool _showGetMoreNotes;

		public bool ShowGetMoreNotes
		{
			get => _showGetMoreNotes;
			private set => SetProperty(ref _showGetMoreNotes, value);
		}

		private bool _showNoNotesWatermark;

		public bool ShowNoNotesWatermark
		{
			private set => SetProperty(ref _showNoNotesWatermark, value);
			get => _showNoNotesWatermark;
		}

		public ICommand GetMoreNotes { get; }

		private bool _areItemsLoading = true;

		public bool AreItemsLoading
		{
			get { return _areItemsLoading; }
			private set { SetProperty(ref _areItemsLoading, value); }
		}

		private ImmutableArray<ThreadItemViewModel> _items = ImmutableArray<ThreadItemViewModel>.Empty;

		public ImmutableArray<ThreadItemViewModel> Items
		{
			get { return _items; }
			private set { SetProperty(ref _items, value); }
		}

		private TaggingViewModel _currentTextForInternalNotes;

		public TaggingViewModel CurrentTextForInternalNotes
		{
			get => _currentTextForInternalNotes;
			private set => SetProperty(ref _currentTextForInternalNotes, value);
		}

		public ButtonSpinnerViewModel SendInternalNote { get; }

		public SelectAssigneeViewModel AssignedTo { get; }

		public SelectAssigneeViewModel AssignedToConversationPane { get; }

		public ButtonSpinnerViewModel ChangeDone { get; }

		public ImmutableArray<ButtonWithHighlightViewModel> InteractionsPaneButtons { get; }
		public bool ShowPharmacyTrialButton => _showPharmacyTrialButton; // This value does not change once instantiated

		public ButtonSpinnerViewModel AssignConversation { get; }

		/// <summary> Create a thin vertical line when Interactions pane is open. </summary>
		public Thickness ConversationPaneButtonsMargin => _conversationViewToDisplay == ConversationActionType.Collapsed
			? new Thickness(2.5, 0, 2.5, 5)
			: new Thickness(2.5, 0, 2.5, 0);

		private bool _isDone = false;
		public bool IsDone
		{
			get => _isDone;
			private set => SetProperty(ref _isDone, value);
		}

		private bool _isUrgent = false;
		public bool IsUrgent
		{
			get => _isUrgent;
			private set => SetProperty(ref _isUrgent, value);
		}

		public ButtonSpinnerViewModel MarkUrgentButton { get; }

		public ButtonSpinnerViewModel ConfirmMatchPatient { get; }

		string _conversationTypingText = string.Empty;
		public string ConversationTypingText
		{
			get => _conversationTypingText;
			private set => SetProperty(ref _conversationTypingText, value);
		}

		ImmutableArray<PatientThreadUser> _conversationActiveUsers = ImmutableArray<PatientThreadUser>.Empty;
		public ImmutableArray<PatientThreadUser> ActiveUsers
		{
			get => _conversationActiveUsers;
			private set => SetProperty(ref _conversationActiveUsers, value);
		}

		string _activeUsersText = string.Empty;
		public string ActiveUsersText
		{
			get => _activeUsersText;
			private set => SetProperty(ref _activeUsersText, value);
		}

		string _activeUsersTooltipText = string.Empty;
		public string ActiveUsersTooltipText
		{
			get => _activeUsersTooltipText;
			private set => SetProperty(ref _activeUsersTooltipText, value);
		}


		public IMessagePatientViewModel MessagePatientViewModel => _messagePatientViewModel;
		public bool HasMessagePatientViewModelLoaded => _messagePatientViewModel != null;

		public ICommand OpenTicketHistory { get; }

		/// <summary> Definitely in scope for refactor. This code has become unmanageable due to the two concurrent view types. </summary>
		public string TeamMessagesHeight => _viewType == ViewType.TicketHistory ? "*" : "Auto";

		/// <summary> Definitely in scope for refactor. This code has become unmanageable due to the two concurrent view types. </summary>
		public string PatientMessagesHeight => _viewType == ViewType.MessagePatient ? "*" : "Auto";

		/// <summary>
		/// These view-type flags are computed each time they are read and store nothing, so a
		/// binding sees a new value only when change notifications for them are raised where
		/// _viewType changes; at most one of ShowMessagePatientViewModel and ShowTicketHistoryItems
		/// is true at a time.
		/// </summary>
		public bool ShowMessagePatientViewModel => _viewType == ViewType.MessagePatient;

		public Thickness PatientDemographicsBorderThickness => _viewType == ViewType.MessagePatient ? new Thickness(0) : new Thickness(0, 0, 0, 1);

		public bool ShowTicketHistoryItems => _viewType == ViewType.TicketHistory;

		/// <summary>
		/// Header buttons need both conditions: the ticket history view and a shown interactions
		/// pane.
		/// </summary>
		public bool ShowHeaderButtons => _viewType == ViewType.TicketHistory && _showInteractionsPane;

		private bool _showViewSwitcherPatientMessagingOpen;
		public bool ShowViewSwitcherPatientMessagingOpen
		{
			get { return _showViewSwitcherPatientMessagingOpen; }
			private set { SetProperty(ref _showViewSwitcherPatientMessagingOpen, value); }
		}

		public bool EnableTicketActionsInCurrentView { get; }

		private bool _canUseTeamMessaging;
		public bool CanUseTeamMessaging
		{
			get { return _canUseTeamMessaging; }
			private set
			{
				// The callback raises a change for CanUseTeamMessagingOrInteractionsPane because
				// that property is computed from this field; without it, bindings to the combined
				// flag would keep the old value when only this flag changes.
				SetPropertyWithAction(ref _canUseTeamMessaging, value, _ =>
				{
					OnPropertyChanged(nameof(CanUseTeamMessagingOrInteractionsPane));
				});
			}
		}
		public bool CanUseTeamMessagingOrInteractionsPane => _canUseTeamMessaging || _showInteractionsPane;

		public bool AddNoteToggledOpen
		{
			get => _addNoteToggledOpen;
			private set => SetProperty(ref _addNoteToggledOpen, value);
		}

		public bool TicketExists { get; }

		private bool _canChangeAssignment;
		public bool CanChangeAssignment
		{
			get => _canChangeAssignment;
			private set => SetProperty(ref _canChangeAssignment, value);
		}

		public bool IsReplyToPatientButtonClicked => _conversationViewToDisplay == ConversationActionType.ReplyToPatient;
		/// <summary>
		/// Returns exactly the same value as IsReplyToPatientButtonClicked.
		/// </summary>
		public bool IsReplyToPatientOrSendBookingButtonClicked => IsReplyToPatientButtonClicked;
		public bool IsAddNoteButtonClicked => _conversationViewToDisplay == ConversationActionType.AddNote;
		public bool IsAssignButtonClicked => _conversationViewToDisplay == ConversationActionType.Assign;

		/// <summary>
		/// Icons are fetched through SvgIconsHelper on every read of the getter; nothing is cached
		/// in this class.
		/// </summary>
		public DrawingImage SmsLimitsWarningPadlock => SvgIconsHelper.GetIcon("Fill.Lock.Locked", BrushesHelper.Yellow130);

		/// <summary>
		/// Every read of this property creates a new RelayCommand; running it opens the limits
		/// support link first and then records the click with the current EMR role and whether the
		/// interactions pane is shown.
		/// </summary>
		public ICommand OpenLimitsWarningSupportInBrowser =>
			new RelayCommand(() =>
			{
				_smsLimitsHeaderOpenUri();

				_tracker.TrackClickedSmsLimitsWarningLink(_fnGetEmrRole(), _showInteractionsPane);
			});

		public string SmsLimitsWarningHeaderText { get; }

		public ImageSource PhoneIcon => SvgIconsHelper.GetIcon("Line.Phone", BrushesHelper.GreyScale.Night);

		public ImageSource ReplyIcon => SvgIconsHelper.GetIcon("Line.Reply", BrushesHelper.GreyScale.Night);

		public ImageSource AddNoteIcon => SvgIconsHelper.GetIcon("Line.Plus", BrushesHelper.GreyScale.Night);

		public ImageSource AssignIcon => SvgIconsHelper.GetIcon("Fill.Assign", BrushesHelper.GreyScale.Night);

		public ImageSource DoneIcon => SvgIconsHelper.GetIcon("Line.Done", BrushesHelper.Green.Intensity100);

		public ImageSource UrgentIcon => SvgIconsHelper.GetIcon("Line.Flag", BrushesHelper.Red.Intensity100);

		public ImageSource ShareIcon => SvgIconsHelper.GetIcon("Line.Send", BrushesHelper.GreyScale.Night);

		private string _conversationPaneAssignText;
		// Duplicated assigned to for independant databind.
		public string ConversationPaneAssignText
		{
			get => _conversationPaneAssignText;
			// Unlike most properties here the setter is public, so other code may write this text
			// directly.
			set => SetProperty(ref _conversationPaneAssignText, value);
		}

		public ConversationActionType ConversationViewToDisplay => _conversationViewToDisplay;

		/// <summary>
		/// Actions are appended to _preMessageUpdate in registration order; nothing here checks for
		/// duplicates.
		/// </summary>
		public void RegisterPreMessageUpdateAction(Action act)
		{
			_preMessageUpdate.Add(act);
		}

		public void RegisterPostMessageUpdateAction(PostUpdateAction act)
		{
			_postMessageUpdate.Add(act);
		}

		/// <summary>
		/// Starts as null, so the first RegisterWindowTopMostAndFocused call always differs from
		/// the stored value and always runs read marking, whether it reports true or false.
		/// </summary>
		private bool? _windowIsTopMostAndFocused = null;
		private bool _isScrollAtBottom;
		/// <summary> Used for auto-fetching more notes as we scroll towards the top. </summary>
		private bool _isScrollAtTop;
		/// <summary> Ensures we don't auto fetch more notes when we are also triggering redraw of messages and therefore scrolling to top. </summary>
		private bool _canAutoRequestMoreNotes;
		/// <summary>
		/// Stores the new scroll edges and re-evaluates read marking and "get more" visibility,
		/// then pages only at the top edge. _canAutoRequestMoreNotes is cleared when a request
		/// fires and set again only by a call that is not at the top, so one visit to the top
		/// causes at most one request, even though the redraw may report the top again. The request
		/// goes through performAutoScroll so the view can wrap it in its own scroll handling.
		/// </summary>
		public void RegisterScroll(bool isScrollAtBottom, bool isScrollAtTop, Action<Action> performAutoScroll)
		{
			if (_isScrollAtBottom == isScrollAtBottom && _isScrollAtTop == isScrollAtTop)
				return; // Early return because DataGrid scrolled event can get triggered multiple times with no change.
			_isScrollAtBottom = isScrollAtBottom;
			_isScrollAtTop = isScrollAtTop;
			_AnalyseMarkMessagesRead();
			_AnalyseShowGetMoreMessages();
			if (isScrollAtTop)
			{
				// Both checks are needed: the re-arm flag stops repeated requests, and
				// ShowGetMoreNotes stops requests when no older notes are offered.
				if (_canAutoRequestMoreNotes && ShowGetMoreNotes)
				{
					_canAutoRequestMoreNotes = false;
					performAutoScroll(_RequestMoreNotes);
				}
			}
			else _canAutoRequestMoreNotes = true;
		}

		public void RegisterWindowTopMostAndFocused(bool windowIsTopMostAndFocused)
		{
			// Runs before the duplicate check, so the lazy evaluation happens on every focused
			// report, even when focus has not changed.
			if (windowIsTopMostAndFocused)
				_lazySubThreadSelectDisplay.Evaluate();
			if (_windowIsTopMostAndFocused == windowIsTopMostAndFocused)
				return;
			_windowIsTopMostAndFocused = windowIsTopMostAndFocused;
			_AnalyseMarkMessagesRead();
		}

		/// <summary>
		/// An empty segment list is ignored; otherwise the segments become sections and replace the
		/// editor's initial state.
		/// </summary>
		public void AddDraft(ImmutableArray<NoteSegment> segments)
		{
			if (segments.IsEmpty)
				return;
			_SetInitialState(PatientThreadSectionHelpers.ToSections(segments));
		}

		public void AddPreTags(ImmutableArray<NoteSegment> tagSegments)
		{
			if (tagSegments.IsEmpty)
				return;
			// Pre-tags are only applied to an empty editor, so text the user has already typed is
			// not replaced; the refusal is logged as a warning.
			if (CurrentTextForInternalNotes.HasAnyContent(false))
			{
				Log.Warning("Could not add pre tags to Patient Thread - existing content");
				return;
			}
			// Each tag section is followed by a single-space text section, so two tags give tag,
			// space, tag, space.
			var sections = PatientThreadSectionHelpers.ToSections(tagSegments)
				.ToImmutableArrayMany(sec => new ISection[] { sec, new TextSection(" ", TextSection.StyleFlags.None) });
			_SetInitialState(sections);
		}

		public System.Threading.Tasks.Task OpenPatientMessaging()
		{
			return _CreateAndDisplayMessagePatientViewModel();
		}

		public void OpenTeamMessaging()
		{
			_SetViewType(ViewType.TicketHistory);
		}

		/// <summary>
		/// Switches back to the ticket history view, collapses the conversation pane and clears the
		/// message-patient state; the no-notes watermark is shown only when isLoading is false.
		/// </summary>
		public void CloseMessagePatient(SummaryData summaryData, bool isLoading)
		{
			AreItemsLoading = isLoading;
			ShowNoNotesWatermark = !isLoading;
			_SetViewType(ViewType.TicketHistory);
			_SetSelectedConversationPaneButton(ConversationActionType.Collapsed, false);
			_SetMessagePatientState(null, true);
		}

		private string _GetOpenInPrincipalSystemHoverText(bool enabled, string principalSystemName)
		{
			return enabled
				? "Open in " + principalSystemName
				: "This patient is already open in " + principalSystemName;
		}

		/// <summary>
		/// Doubling grows the drawn window geometrically, for example 25, then 50, then 100
		/// messages, and the redraw applies the new count.
		/// </summary>
		private void _RequestMoreNotes()
		{
			_messagesToDrawCount *= 2;
			_PerformRedraw();
		}

		/// <summary>
		/// The final delegate makes the button's availability depend on whether the current tagging
		/// model has content; it calls getTaggingViewModel each time, so it follows the model even
		/// after setTaggingViewModel replaces it.
		/// </summary>
		private ButtonSpinnerViewModel _CreateSendNoteViewModel(
			Func<ImmutableArray<NoteSegment>, System.Threading.Tasks.Task<bool>> fnSendNote,
			string context,
			string text,
			Func<TaggingViewModel> getTaggingViewModel,
			Action<TaggingViewModel> setTaggingViewModel,
			DisposeSafeSubject<DeferredAnalyticEvent> subjectAnalyticsEvent)
		{
			return ButtonFactory.CreateSpinnerWithDisabledWhilePerform
			(
				() => HandleTextBoxInputAction(fnSendNote, context, getTaggingViewModel, setTaggingViewModel),
				true,
				text,
				"",
				true,
				text,
				null,
				() => getTaggingViewModel().HasAnyContent()
			);
		}

		/// <summary>
		/// Text segments count their characters and tag segments count the user's name plus one for
		/// the "@"; any other type counts zero. Example: text "Hi " (3) plus a tag for "Ann" (3 +
		/// 1) gives 7.
		/// </summary>
		private static int _GetLengthOfTextInNoteSegments(ImmutableArray<NoteSegment> segments)
		{
			return segments.Sum(x =>
			{
				switch (x.Type)
				{
					case NoteSegment.SegmentType.Text:
						return ((NoteTextSegment)x).Text.Length;
					case NoteSegment.SegmentType.Tag:
						return ((NoteTagSegment)x).User.Name.Length + 1; // @ = 1
					default:
						return 0;
				}
			});
		}

		/// <summary>
		/// This can be invoked anytime along a new note is added, so we can reliably show things like 'New Messages' at the right position.
		/// This can also be triggered via "Get Older Notes".
		/// </summary>
		private void _PerformRedraw(PatientThreadNote shadowItem = null)
		{
			// Rebuilds the display list, with shadowItem included when one is given, and passes it
			// to _OnNextNotes.
			_OnNextNotes(_BuildDisplayItems(shadowItem, false));
		}

		private void _EvaluateNewMessageLine(ImmutableArray<PatientThreadItem> allItems, bool isFirstYield)
		{
			// Rule one: the first actionable note that is unread for this context places the line
			// at its creation time, flagged true, and ends the evaluation.
			var firstUnread = allItems
				.OfType<IPatientThreadActionableNote>()
				.FirstOrDefault(_fnIsNoteUnreadForContext);
			if (firstUnread != null)
			{
				_SetNewMessageLine(firstUnread.CreatedAt, true);
				return;
			}
			// Rule two, on the first yield with nothing unread: the line goes at the last item's
			// time, or at DateTimeOffset.MinValue when there are no items, flagged false.
			if (isFirstYield)
			{
				var beginningOfUnseenMessages = allItems.LastOrDefault()?.CreatedAt ?? DateTimeOffset.MinValue;
				_SetNewMessageLine(beginningOfUnseenMessages, false);
				return;
			}
			// Rule three: later yields anchor on the current user's newest note; without one, the
			// line is left unchanged.
			var currentUserLatestNote = allItems.OfType<PatientThreadNote>().LastOrDefault(x => x.Message.IsFromCurrentUser);
			if (currentUserLatestNote == null)
			{
				return;
			}
			// Walking backwards from the newest item and stopping at the user's note collects the
			// items added after it, so LastOrDefault is the earliest of them. Example: A 10:00,
			// own note 10:05, B 10:07, C 10:09 gives C, B, and the line goes at 10:07.
			var itemsSince = allItems.Reverse().TakeWhile(x => x.UniqueId != currentUserLatestNote.UniqueId); //When following the rule set for Drawing notes, it's possible that the most recent is not messed.
			var firstItemAfterNote = itemsSince.LastOrDefault();
			if (firstItemAfterNote != null)
			{
				_SetNewMessageLine(firstItemAfterNote.CreatedAt, true);
				return;
			}
			// Note is fully read by current user, therefore line should be placed after all.
			_SetNewMessageLine(currentUserLatestNote.CreatedAt, false);
		}

		/// <summary>
		/// Names are counted across users and groups together, so a user and a group that share a
		/// name both get the duplicate flag (count 2). User tags are ordered by status and then by
		/// tag name; group tags are ordered by tag name.
		/// </summary>
		private static (ImmutableArray<(PatientThreadUser us, TagItem ti)>, ImmutableArray<(PatientThreadUserGroup us, TagItem ti)>) _MapEntitiesToTags(ImmutableArray<PatientThreadUserStatus> userStatuses, ImmutableArray<PatientThreadUserGroup> userGroups)
		{
			// Mark any user/group names that share the same name for debugging purposes.
			var mapNameCounts = userStatuses.Select(x => x.User.Name).Concat(userGroups.Select(x => x.Name)).GroupBy(x => x).ToImmutableDictionary(x => x.Key, x => x.Count());
			var userTags = userStatuses.Select(us => (us, us.User, ti: GetUserStatusTagItem(us, mapNameCounts.TryGetStruct(us.User.Name, 0) > 1))).OrderBySafe(x => x.us.Status).ThenBySafe(x => x.ti.Name).Select(x => (u: x.User, t: x.ti)).ToImmutableArray();
			var userGroupTags = userGroups.Select(ug => (us: ug, TagItem.FromUserGroupFull(ug, mapNameCounts.TryGetStruct(ug.Name, 0) > 1))).OrderBySafe(x => x.Item2.Name).ToImmutableArray();
			return (userTags, userGroupTags);
		}
		
		private TaggingViewModel _CreateTaggingModelEmpty()
			=> _CreateTaggingModelWithState(ImmutableArray<ISection>.Empty);
		
		/// <summary>
		/// The state-change callback calls _onTyping only for changes from user typing, not for
		/// other state changes. Tag search filters the repository's manual-note tags by each tag's
		/// search terms.
		/// </summary>
		private TaggingViewModel _CreateTaggingModelWithState(ImmutableArray<ISection> initialState)
			=> new TaggingViewModel
			(
				initialState,
				true,
				_isTaggingEnabled,
				type =>
				{
					if (type == TaggingViewModel.StateChangeSource.UserTyping)
						_onTyping();
				},
				(search) => _tagRepo.GetTagsForManualNote().FilterWithSearches(x => x.GetSearchTerms(), search)
			);
		
		/// <summary>
		/// Each typing event, observed on the dispatcher, cancels the pending clear timer and
		/// starts a new one, so the indicator stays while events keep coming and clears
		/// _typingClearSpan after the last one. While shown, ActiveUsersText ends with a full stop,
		/// which the clear removes. The returned disposable ends both the subscription and any
		/// pending timer.
		/// </summary>
		private IDisposable _CreateTypingObservable(IDesktopSchedulerProvider schedulerProvider, IObservable<PatientThreadUser> obsTyping)
		{
			IDisposable runningClear = null;
			var dispTypeSet = obsTyping.ObserveOn(schedulerProvider.Dispatcher).Subscribe(sender =>
			{
				runningClear?.Dispose();
				runningClear = Observable.Timer(_typingClearSpan).Subscribe(_ =>
				{
					ConversationTypingText = "";
					ActiveUsersText = _RemoveFinalFullStop(ActiveUsersText);
				});
				// A null sender gives an empty name, so the text reads " is typing...".
				ConversationTypingText = $"{sender?.Name} is typing...";
				ActiveUsersText = _FinishWithFullStop(ActiveUsersText);
			});
			return Disposable.Create(() =>
			{
				dispTypeSet.Dispose();
				runningClear?.Dispose();
			});
		}
	}
}
