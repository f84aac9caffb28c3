/*
 * Provides fixed values for a patient thread screen. _ToggleViewState returns one hard-coded
 * layout state. Three switch helpers turn that state into the flags and grid heights that decide
 * which panes show. The constructor builds the patient details and the spinner buttons. It then
 * builds the thread items, the tagged note text and the three interaction buttons. After Items is
 * built, the constructor marks the first item's note spinner. Properties that are never assigned
 * keep their defaults, which are null or false.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using PatientInfo = valviRel.ServiceLayer.Entities.PatientInfo;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientThreadMockViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel
	{
		public string ActiveUsersText { get; set; } = "2 active users";
		public string ConversationTypingText { get; set; } = "Fave user is typing...";
		public string ActiveUsersTooltipText { get; set; } = "This tooltip";

		/// <summary>
		/// _ToggleViewState picks one member of this enum. Every helper switch lists all five
		/// members. If a member is added without adding a case to each switch, that helper throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private enum ViewModelState
		{
			All,
			PatientThreadWithTeamMessagingOpen,
			PatientThreadWithPatientMessagingOpen,
			SMSOnlyWithPatientMessagingOpen,
			SMSOnlyWithMessageHistoryOpen
		}

		public bool IsBehaviourChangePillVisible => true;
		public string BehaviourChangePillDisplay { get; } = "Invite to shingles vaccine";
		/// <summary>
		/// These commands wrap Actions.Empty, so running them has no effect.
		/// </summary>
		public ICommand ClickBehaviourChangePill { get; } = new RelayCommand(Actions.Empty);
		public ImageSource BehaviourChangePillIcon { get; } = SvgIconsHelper.GetIcon("Line.Calendar", BrushesHelper.Purple130);
		public bool IsBehaviourChangeThreadItemVisible => true;
		public ICommand ClickBehaviourChangeOpenCompose { get; } = new RelayCommand(Actions.Empty);
		public ICommand ClickBehaviourChangeComposeDismissThreadItem { get; } = new RelayCommand(Actions.Empty);
		public bool IsUserUnapproved => true;
		public string PatientThreadDetailHeader { get; } = "Notes for Terry";

		/// <summary>
		/// Builds a user-type tag that carries only a name. The other three fields are null.
		/// </summary>
		private static TagItem _Create(string name) => TagItem.ForMock(TagItemType.User, null, null, name, null);

		public PatientThreadMockViewModel()
		{
			// The birth date is set forty years before the current time, so the shown age stays at
			// forty whenever the code runs.
			var patientInfo = new valviRel.ServiceLayer.Entities.PatientInfo(new PatientIdentity(new NhsNumber("1658971265"), Array.Empty<IPatientIdentifer>()), "Mr", "Barry", "May", "Mr Barry May", "Bazza", Gender.Male, DateOfBirthData.From(DateTime.Now.AddYears(-40)), "");
			PatientDetails = new PatientDetailsViewModel(patientInfo, false, false);
			// This button and the next have a null command, are visible and start with the spinner
			// already active.
			OpenInPrincipalSystem = new ButtonSpinnerViewModel(null, true, "Open in ALTATEC", "") { IsSpinnerActive = true };
			UnmatchPatientFromTicketButton = new ButtonSpinnerViewModel(null, true, "Unmatch patient", "") { IsSpinnerActive = true };
			Items = PatientThreadItemsMockViewModel.CreateItems();
			// The note text is a plain text section followed by a user tag. The lookup callback
			// returns no tags for any input, so searching finds nothing.
			CurrentTextForInternalNotes = new TaggingViewModel(
				ImmutableArray.Create<ISection>(
					new TextSection("This is ", TextSection.StyleFlags.None),
					new TagSection(_Create("Barry"))),
				true,
				true,
				Actions.Empty,
				_ => ImmutableArray<TagItem>.Empty);
			// This line must run after Items is assigned. CreateItems must return at least one
			// item, because indexing an empty array throws.
			Items[0].ShowNoteSpinner = true;
			// The three buttons share the foreground, the white highlighted background and the
			// icon colour through _CreateInteractionsPaneButton. They differ only in text,
			// background, border and icon.
			InteractionsPaneButtons = ImmutableArray.Create(
				_CreateInteractionsPaneButton("Reply to patient", BrushesHelper.Blue.Intensity5, BrushesHelper.Blue.Intensity50, "Line.Reply"),
				_CreateInteractionsPaneButton("Add note", BrushesHelper.GreyScale.White, BrushesHelper.GreyScale.Silver, "Line.Plus"),
				_CreateInteractionsPaneButton("Assign", BrushesHelper.GreyScale.White, BrushesHelper.GreyScale.Silver, "Fill.Assign")
			);
		}

		public string ConversationPaneAssignText { get; set; } = "Could you review this med request? Thanks!";
		public bool IsReplyToPatientButtonClicked => true;
		public Thickness ConversationPaneButtonsMargin => new Thickness(0);
		public string SmsLimitsWarningHeaderText => "Practice limits will be introduced from May 2021";

		/// <summary>
		/// Returns one fixed state, which drives every derived flag and height. For example,
		/// returning SMSOnlyWithMessageHistoryOpen would hide the message-patient view and show
		/// ticket history. It would also turn team messaging off and swap the heights to "*" for
		/// team and "Auto" for patient.
		/// </summary>
		private static ViewModelState _ToggleViewState() => ViewModelState.PatientThreadWithPatientMessagingOpen;

		/// <summary>
		/// Returns true for All and for both patient-messaging states. In the current state it
		/// returns true.
		/// </summary>
		private static bool _ShowMessagePatientViewModel()
		{
			switch (_ToggleViewState())
			{
				case ViewModelState.All:
					return true;
				case ViewModelState.PatientThreadWithPatientMessagingOpen:
				case ViewModelState.SMSOnlyWithPatientMessagingOpen:
					return true;
				case ViewModelState.PatientThreadWithTeamMessagingOpen:
				case ViewModelState.SMSOnlyWithMessageHistoryOpen:
					return false;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Returns the opposite of _ShowMessagePatientViewModel except for All, where both are
		/// true. In the current state it returns false.
		/// </summary>
		private static bool _ShowTicketHistoryItems()
		{
			switch (_ToggleViewState())
			{
				case ViewModelState.All:
					return true;
				case ViewModelState.PatientThreadWithPatientMessagingOpen:
				case ViewModelState.SMSOnlyWithPatientMessagingOpen:
					return false;
				case ViewModelState.PatientThreadWithTeamMessagingOpen:
				case ViewModelState.SMSOnlyWithMessageHistoryOpen:
					return true;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Splits on the thread-versus-SMS-only states rather than on which pane is open. All and
		/// both PatientThread states return true.
		/// </summary>
		private static bool _CanUseTeamMessaging()
		{
			switch (_ToggleViewState())
			{
				case ViewModelState.All:
					return true;
				case ViewModelState.PatientThreadWithTeamMessagingOpen:
				case ViewModelState.PatientThreadWithPatientMessagingOpen:
					return true;
				case ViewModelState.SMSOnlyWithPatientMessagingOpen:
				case ViewModelState.SMSOnlyWithMessageHistoryOpen:
					return false;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public PatientTicketIdentity Identity { get; }
		public PatientIdentity PatientIdentity { get; }
		public PatientDetailsViewModel PatientDetails { get; }
		/// <summary>
		/// UnconfirmedMatchPatientDetails is never assigned, so it stays null and this reads false.
		/// </summary>
		public bool HasUnconfirmedMatch => UnconfirmedMatchPatientDetails != null;
		public PatientDetailsViewModel UnconfirmedMatchPatientDetails { get; }
		/// <summary>
		/// IsUnmatched is never set, so both this and MobileNumberIsNotVerified read false.
		/// </summary>
		public bool IsUnmatchedAndNoMatchCandidateSelected => IsUnmatched && !HasUnconfirmedMatch;
		public bool MobileNumberIsNotVerified => IsUnmatched;
		public bool IsUnmatched { get; }
		public ICommand PatientIdentityVerificationHelpCommand { get; }
		public ICommand UnapprovedHelpCommand { get; }
		/// <summary>
		/// The text comes from the real PatientThreadViewModel helper for the given principal
		/// system type.
		/// </summary>
		public string ThreadSelectDisplay => PatientThreadViewModel.GetPatientChangeNotification(PrincipalSystemType.Altatec);
		public ButtonSpinnerViewModel OpenInPrincipalSystem { get; }
		public ButtonSpinnerViewModel UnmatchPatientFromTicketButton { get; }
		public ICommand MatchPatientCommand { get; }
		public bool ShowGetMoreNotes => true;
		public bool ShowNoNotesWatermark => true;
		public ICommand GetMoreNotes { get; }
		public bool AreItemsLoading { get; }
		public ImmutableArray<ThreadItemViewModel> Items { get; }
		public TaggingViewModel CurrentTextForInternalNotes { get; }
		public ButtonSpinnerViewModel SendInternalNote { get; }
		public bool IsDone{ get; }
		public bool IsUrgent { get; }
		/// <summary>
		/// These six properties all forward to _CanUseTeamMessaging, so they always agree. With the
		/// current state all six are true.
		/// </summary>
		public bool EnableTicketActionsInCurrentView => _CanUseTeamMessaging();
		public bool CanUseTeamMessaging => _CanUseTeamMessaging();
		public bool CanUseTeamMessagingOrInteractionsPane => _CanUseTeamMessaging();
		public bool AddNoteToggledOpen => _CanUseTeamMessaging();
		public bool TicketExists => _CanUseTeamMessaging();
		public bool CanChangeAssignment => _CanUseTeamMessaging();
		public bool HasMessagePatientViewModelLoaded { get; }
		public ICommand OpenTicketHistory { get; }

		/// <summary>
		/// Under All, both panes get "*". Otherwise the pane showing the message-patient view takes
		/// "*" and the other takes "Auto". In the current state, team messages are "Auto".
		/// </summary>
		public string TeamMessagesHeight =>
			_ToggleViewState() switch
			{
				ViewModelState.All => "*",
				_ => ShowMessagePatientViewModel ? "Auto" : "*"
			};

		/// <summary>
		/// This mirrors TeamMessagesHeight. In the current state, patient messages take "*".
		/// </summary>
		public string PatientMessagesHeight =>
			_ToggleViewState() switch
			{
				ViewModelState.All => "*",
				_ => ShowMessagePatientViewModel ? "*" : "Auto"
			};

		public bool ShowMessagePatientViewModel => _ShowMessagePatientViewModel();

		public Thickness PatientDemographicsBorderThickness => new Thickness(0, 0, 0, 0);

		public bool ShowHeaderButtons => false;

		public bool ShowTicketHistoryItems => _ShowTicketHistoryItems();

		/// <summary>
		/// The next four members do nothing. The task is already completed, and the analytics
		/// observable completes without emitting an event.
		/// </summary>
		public Task OpenPatientMessaging() => Task.CompletedTask;

		public void OpenTeamMessaging() { }

		public void CloseMessagePatient(SummaryData summaryData, bool isLoading) { }
		
		public IObservable<Action> GetObservableAnalyticsEvents() => Observable.Empty<Action>();

		public void Dispose()
		{
		}

		public bool IsAddNoteButtonClicked { get; }
		public bool IsAssignButtonClicked { get; }

		/// <summary>
		/// This selector and the next are separate instances fed by empty observables. No assignee
		/// can ever appear or be chosen in them.
		/// </summary>
		public SelectAssigneeViewModel AssignedTo { get; } = new SelectAssigneeViewModel(
			DesignTimeScheduler.Instance,
			Observable.Empty<ImmutableArray<TagItem>>(),
			Actions.Empty<TagItem>,
			Observable.Empty<TagItem>(),
			"Type to search assignees",
			null,
			null);
		public SelectAssigneeViewModel AssignedToConversationPane { get; } = new SelectAssigneeViewModel(
			DesignTimeScheduler.Instance,
			Observable.Empty<ImmutableArray<TagItem>>(),
			Actions.Empty<TagItem>,
			Observable.Empty<TagItem>(),
			"Type to search assignees",
			null,
			null);

		/// <summary>
		/// Built by the factory with an action that returns an already completed task. Pressing the
		/// button finishes immediately.
		/// </summary>
		public ButtonSpinnerViewModel AssignConversation { get; } = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
			() => Task.CompletedTask,
			true,
			"Assign",
			"",
			false,
			"");

		/// <summary>
		/// This button and ConfirmMatchPatient start with the spinner active. MarkUrgentButton
		/// below does not set the spinner.
		/// </summary>
		public ButtonSpinnerViewModel ChangeDone { get; } = new ButtonSpinnerViewModel(
			null,
			true,
			"Done",
			"",
			true)
			{ IsSpinnerActive = true };

		public ButtonSpinnerViewModel ConfirmMatchPatient { get; } = new ButtonSpinnerViewModel(
			null,
			true,
			"Confirm",
			"",
			true)
			{ IsSpinnerActive = true };

		public ButtonSpinnerViewModel MarkUrgentButton  { get; } = new ButtonSpinnerViewModel(
			null,
			true,
			"Mark urgent",
			"",
			true);

		public IMessagePatientViewModel MessagePatientViewModel { get; } = new MessagePatientMockViewModel();
		public ImmutableArray<ButtonWithHighlightViewModel> InteractionsPaneButtons { get; }
		public bool IsSendBookingButtonClicked { get; }

		public bool ShowViewSwitcherPatientMessagingOpen { get; } = true;

		public bool ShowPharmacyTrialButton { get; }
		
		public DrawingImage SmsLimitsWarningPadlock => SvgIconsHelper.GetIcon("Fill.Lock.Locked", BrushesHelper.Yellow130);
		public ICommand OpenLimitsWarningSupportInBrowser { get; }
		public IMessageTemplateSelectorComposeViewModel TemplateBrowser { get; }
		public bool IsTemplateBrowserOpen { get; }
		public bool ShowSelectOutcomeTemplate { get; }
		public Uri ConversationLabelLearnMoreUri { get; }
		public ImmutableArray<ICommand> TicketLabelButton { get; }
		public bool IsSavingConversationLabel { get; }

		/// <summary>
		/// Both labels pass the same first string and differ only in display text.
		/// </summary>
		public ImmutableArray<PatientThreadLabelViewModel> ConversationOutcomeLabels { get; } = ImmutableArray.Create(new PatientThreadLabelViewModel("f2f", "Face-to-face", LabelType.ConversationLabel),
			new PatientThreadLabelViewModel("f2f", "Signposted", LabelType.ConversationLabel)
		);
		
		/// <summary>
		/// The command is null. The fixed foreground and white highlight are shared by every
		/// interaction button, and the icon comes from _GetImage.
		/// </summary>
		private static ButtonWithHighlightViewModel _CreateInteractionsPaneButton(string text, Brush background, Brush border, string icon) => new ButtonWithHighlightViewModel(null, true, text, null)
		{
			Foreground = BrushesHelper.GreyScale.Metal,
			Background = background,
			HighlightedBackground = BrushesHelper.GreyScale.White,
			Border = border,
			ImageSource = _GetImage(icon)
		};

		/// <summary>
		/// Every interaction icon is drawn with the same dark grey brush, whatever the button's own
		/// colours.
		/// </summary>
		private static ImageSource _GetImage(string icon) => SvgIconsHelper.GetIcon(icon, BrushesHelper.GreyScale.Night);
	}
}
