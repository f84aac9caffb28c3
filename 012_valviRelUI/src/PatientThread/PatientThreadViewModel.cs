/*
 * Builds the view model behind one patient conversation thread. The static Create factory takes
 * services, feature flags, callbacks and observable feeds, and hands them unchanged to the
 * constructor. Most read-only fields store those inputs. Analytics helpers derive counts and flags
 * from _latestTicket, the last ticket received, and return null until one has arrived. Each
 * conversation outcome label becomes a command that may ask for free text and then calls the
 * add-label callback. Setters of bindable properties raise change notifications for the computed
 * properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.Shared.Helpers;
using valviRel.Shared.Patient;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Pharmacy;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.Ticket.PublicDto;
using MahApps.Metro.Controls.Dialogs;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using PatientThreadContentType = valviRel.ServiceLayer.Entities.PatientThreadContentType;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel,
        IDisposable, IPatientThreadActionsViewModel
    {
        /// <summary>
        /// Builds the banner text by appending the principal system's description to a fixed
        /// sentence.
        /// </summary>
        public static string GetPatientChangeNotification(
            PrincipalSystemType principalSystem) =>
            "Your patient has updated to match the patient in " + principalSystem.GetDescription();

        /// <summary>
        /// Recomputed on every read from the principal system captured at construction.
        /// </summary>
        public string PatientChangeNotification =>
            GetPatientChangeNotification(_principalSystem);

        /// <summary>
        /// Forwards every argument positionally to the constructor. obsActiveThreads is declared
        /// near the end of this parameter list but is passed right after obsTyping. When a
        /// parameter is added, the argument order here must follow the constructor's signature, not
        /// this list.
        /// </summary>
        public static PatientThreadViewModel Create(
            IDesktopSchedulerProvider schedulerProvider,
            IWriteToRecordTracker writeToRecordTracker,
            PrincipalSystemType principalSystem,
            IDialogService dialogService,
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            bool notifyOfThreadChange,
            bool isTeamMessagingEnabledInCurrentView,
            bool isTaggingEnabled,
            bool showPatientMessagingFromViewFirst,
            bool showInteractionsPane,
            bool showPharmacyTrialButton,
            bool allowCreateAttachments,
            ConversationActionType conversationViewToDisplay,
            bool enableTicketActionsInCurrentView,
            bool isUserUnapproved,
            Action fnOpenUnapprovedUserHelpPage,
            Action fnOpenPatientIdentityVerificationHelpPage,
            Func<string, Task<bool>> fnOpenPatientAttachment,
            Func<PatientThreadFlorey, string, string, Task<bool>> fnSoftDeleteAttachment,
            Func<PatientThreadPatientInitiated, string, Task<bool>> fnOpenTriageAttachment,
            Func<PatientThreadPatientInitiated, string, string, Task<bool>> fnSoftDeleteTriageAttachment,
            IObservable<PatientThreadPatientTicket> obsThreadItems,
            IObservable<ImmutableArray<PatientThreadUserStatus>> obsAllUsersStatus,
            IObservable<ImmutableArray<PatientThreadUserGroup>> obsAllUserGroups,
            IObservable<PatientThreadUser> obsTyping,
            IObservable<bool> obsPatientIsCurrent,
            BehaviourChangeParams behaviourChangeParams,
            Func<IPatientThreadActionableNote, bool> fnIsNoteUnreadForContext,
            Func<ImmutableArray<NoteSegment>, Task<bool>> fnSendNote,
            Func<Task> fnOpenInPrincipalSystem,
            Func<Task<PatientThreadPatient>> fnMatchPatient,
            Action fnSendTyping,
            Func<ImmutableArray<IPatientThreadActionableNote>, Task> fnMarkAsRead,
            Action<ImmutableArray<NoteSegment>> fnSaveDraft,
            WriteToRecordTracker.WriteToRecordHandler fnWriteToRecord,
            Func<Task<PatientSessionKey>> fnCreateSmsSession,
            MessagePatientViewModelFactory fnCreateMessagePatientViewModel,
            Action onDisposeHandleSmsAndClearPatientMatchedSubscription,
            Func<TicketAssignee, string, Task<AssignWithNoteState>> fnOnChangeAssigneeWithNote,
            Func<bool, Task<WrappedResult<(bool isDone, DateTimeOffset timestamp)>>> fnChangeDoneState,
            Func<bool, ConversationActionType, Task<bool>> fnChangeUrgentState,
            Func<PatientInfo, Task<bool>> fnConfirmMatchPatient,
            Func<Task<bool>> fnUnmatchPatient,
            Func<string> fnGetEmrRole,
            TicketActionsStopwatch ticketActionsStopwatch,
            Action smsLimitsHeaderOpenUri,
            string smsLimitsWarningHeaderText,
            Func<Task<bool>> fnOpenScheduledMessages,
            Action<UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            IObservable<bool> obsCanWriteToRecord,
            DisposeSafeSubject<DeferredAnalyticEvent> subjectAnalyticsEvent,
            ImmutableArray<Label> conversationLabels,
            bool isOutcomeRecordingEnabled,
            IObservable<ActiveThread> obsActiveThreads,
            Func<string,
            string, Task<bool>> fnAddTicketLabel) =>
            new PatientThreadViewModel(
                schedulerProvider,
                writeToRecordTracker,
                principalSystem,
                dialogService,
                patient,
                identity,
                notifyOfThreadChange,
                isTeamMessagingEnabledInCurrentView,
                isTaggingEnabled,
                showPatientMessagingFromViewFirst,
                showInteractionsPane,
                showPharmacyTrialButton,
                allowCreateAttachments,
                conversationViewToDisplay,
                enableTicketActionsInCurrentView,
                isUserUnapproved,
                fnOpenUnapprovedUserHelpPage,
                fnOpenPatientIdentityVerificationHelpPage,
                fnOpenPatientAttachment,
                fnSoftDeleteAttachment,
                fnOpenTriageAttachment,
                fnSoftDeleteTriageAttachment,
                obsThreadItems,
                obsAllUsersStatus,
                obsAllUserGroups,
                obsTyping,
                obsActiveThreads,
                obsPatientIsCurrent,
                behaviourChangeParams,
                fnIsNoteUnreadForContext,
                fnSendNote,
                fnOpenInPrincipalSystem,
                fnMatchPatient,
                fnSendTyping,
                fnMarkAsRead,
                fnSaveDraft,
                fnWriteToRecord,
                fnCreateSmsSession,
                fnCreateMessagePatientViewModel,
                onDisposeHandleSmsAndClearPatientMatchedSubscription,
                fnOnChangeAssigneeWithNote,
                fnChangeDoneState,
                fnChangeUrgentState,
                fnConfirmMatchPatient,
                fnUnmatchPatient,
                fnGetEmrRole,
                ticketActionsStopwatch,
                smsLimitsHeaderOpenUri,
                smsLimitsWarningHeaderText,
                fnOpenScheduledMessages,
                fnOpenSolvelinWindow,
                obsCanWriteToRecord,
                subjectAnalyticsEvent,
                conversationLabels,
                isOutcomeRecordingEnabled,
                fnAddTicketLabel);

        /// <summary>
        /// Sends one conversation-loaded event. Every ticket-derived value is null when no ticket
        /// has arrived yet, so a load tracked early reports nulls. uiResponseTime is passed through
        /// unchanged. The item count is the ticket's full item count, not only the items drawn.
        /// </summary>
        public void TrackConversationLoaded(double uiResponseTime) => _tracker.TrackConversationLoaded(
            _latestTicket?.Identity.GetConversationIdentity(),
            _latestTicket?.GetDescription(),
            _GetConversationRequestType(),
            _latestTicket?.GetCreatedDateTime(),
            _latestTicket?.Items.Length,
            _GetCountOutboundMessages(),
            _GetCountPatientInboundMessages(),
            _IsReceptionFlow(),
            uiResponseTime,
            _latestTicket?.IsTicketDone);

        /// <summary>
        /// Takes the request type of the first patient-initiated item in ticket order. Later
        /// patient-initiated items are ignored. Returns null when there is no ticket, no such item,
        /// or no message.
        /// </summary>
        private string? _GetConversationRequestType() => _latestTicket?.Items.OfType<PatientThreadPatientInitiated>()
            .FirstOrDefault()
            ?.Message
            .RequestType;

        /// <summary>
        /// Wraps one outcome label in a view model whose command saves that label on the current
        /// ticket. labelData is captured by the command closure, so each button always saves its
        /// own label.
        /// </summary>
        private PatientThreadLabelViewModel _PatientThreadLabelActionButtons(Label labelData, Func<string, string, Task<bool>> fnAddTicketLabel)
        {
            var command = new AsyncRelayCommand(async () =>
            {
                var selectedLabel = labelData;

                // Raised before any await so the view can show saving while the dialog or the
                // callback is pending.
                IsSavingConversationLabel = true;

                string? otherDescription = null;
                // The label named exactly "Other" (case-sensitive) needs free text. Every other
                // label skips the dialog.
                if (selectedLabel.Name == "Other")
                {
                    // The error handler maps any exception in the dialog to Canceled. A failing
                    // dialog therefore takes the same early-return path as the user pressing
                    // Cancel.
                    var (result, value) = await _dialogService.CreateConversationOtherLabelMessageDialog(
                        "Enter outcome",
                        MessageDialogStyle.AffirmativeAndNegative,
                        (Exception ex) => MessageDialogResult.Canceled,
                        new MetroDialogSettings
                        {
                            DialogMessageFontSize = 12,
                            AffirmativeButtonText = "Save",
                            NegativeButtonText = "Cancel"
                        });

                    // Any result other than Affirmative, including Canceled, resets the flag and
                    // adds no label.
                    if (result != MessageDialogResult.Affirmative)
                    {
                        IsSavingConversationLabel = false;
                        return;
                    }

                    // The entered text is kept so it can be sent with the label and included in
                    // the tracking event.
                    otherDescription = value;
                }

                // Labels that never prompted send an empty string as the description. The
                // callback's boolean result decides whether tracking runs.
                var addLabelSuccess = await fnAddTicketLabel(selectedLabel.Code, otherDescription ?? string.Empty);
                // On failure, the saving flag is cleared and nothing is tracked.
                if (!addLabelSuccess)
                {
                    IsSavingConversationLabel = false;
                    return;
                }

                // Reached only after a successful add. The saving flag is not cleared on this
                // path, so IsSavingConversationLabel stays true after a successful save.
                _TrackAddTicketLabelButtonClick(_latestTicket, selectedLabel.Name, otherDescription);
            });

            // The view model gets the label's code, name and type along with the command.
            return new PatientThreadLabelViewModel(labelData.Code, labelData.Name, labelData.LabelType, command);
        }

        /// <summary>
        /// Counts the items the patient sent in (patient-initiated requests). Returns null, not
        /// zero, when no ticket has loaded.
        /// </summary>
        private int? _GetCountPatientInboundMessages() => _latestTicket?.Items
            .Where(x => x.Type == PatientThreadContentType.PatientInitiated)
            .Count();

        /// <summary>
        /// Matches items by their runtime class name rather than by Type. Only objects whose class
        /// is named exactly PatientThreadSMS are counted, so a subclass with another name is
        /// missed. For example, items [patient-initiated, SMS, SMS] give 2 here and 1 from the
        /// inbound count.
        /// </summary>
        private int? _GetCountOutboundMessages() => _latestTicket?.Items
            .Where(x => x.GetType().Name == "PatientThreadSMS")
            .Count();

        /// <summary>
        /// Read from the first patient-initiated item only. Null when there is no ticket or no such
        /// item.
        /// </summary>
        private bool? _IsReceptionFlow() => _latestTicket?.Items
            .OfType<PatientThreadPatientInitiated>()
            .FirstOrDefault()
            ?.Message
            .IsReceptionFlow;

        /// <summary>
        /// Returns the list with the default assignee replaced by CopyAsDefault, keeping order and
        /// length. For example, ids [A, B] with default "B" become [A, B-as-default]. Ids are
        /// compared by string equality, so a default id that matches nothing leaves the list
        /// unchanged.
        /// </summary>
        private static ImmutableArray<TagItem> _GetFloreyAssignees(ImmutableArray<TagItem> floreyAssignees, string? defaultAssigneeId) =>
            floreyAssignees.Select(assignee => assignee.Id.Id != defaultAssigneeId ? assignee : assignee.CopyAsDefault()).ToImmutableArray();

        /// <summary>
        /// Records one assignment with two events: a note-with-assignment event and an
        /// assign-button click. Most counts come from the caller, while the conversation id for the
        /// first event and the reception-flow flag are read from _latestTicket.
        /// </summary>
        private void _TrackAssignment(
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            TicketAssignee? ticketAssignee,
            bool assignedToVisitor,
            double? actionDurationMs,
            ConversationIdentity? conversationIdentity,
            string? description,
            string? conversationRequestType,
            string? note,
            int? numberOfAssignments,
            DateTimeOffset? createdAt)
        {
            // A null assignee makes both parts null, so the events then report no user, no group
            // and an "Unknown" assignee type.
            var assigneeUser = ticketAssignee?.User;
            var assigneeUserGroup = ticketAssignee?.UserGroup;
            var userGroupTypeDescription = assigneeUserGroup?.GroupType.GetDescription();

            // The first argument is the length of the current assign-pane text. The third boolean
            // is true only when the group's type is ToAssign. A null group gives a null
            // comparison, which is false.
            _tracker.TrackAddedNoteWithAssignment(
                ConversationPaneAssignText.Length,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                assigneeUser != null,
                assigneeUserGroup != null,
                assigneeUserGroup?.GroupType == PatientThreadUserGroup.UserGroupType.ToAssign,
                userGroupTypeDescription,
                assignedToVisitor,
                actionDurationMs,
                _latestTicket?.Identity.GetConversationId(),
                assigneeUserGroup?.Name,
                _fnGetEmrRole());

            // The user type depends only on the display name's ending. "Ward Visitor" gives
            // "Visitor", any other name gives "Resident", and a null user gives null.
            var assigneeUserType = assigneeUser == null
                ? null
                : assigneeUser.Name.EndsWith("Visitor") ? "Visitor" : "Resident";
            // A user takes precedence over a group when both are set.
            var assigneeType = assigneeUser != null ? "User" : assigneeUserGroup != null ? "UserGroup" : "Unknown";
            // Null, not false, when the current user or its id is unknown. Otherwise true only if
            // the assignee user's id equals it, so a group-only assignee gives false.
            bool? isAssignedToCurrentUser = _currentUser?.Id != null
                ? assigneeUser?.Id == _currentUser.Id
                : null;

            // The group name and id are title-cased and stripped of whitespace. For example,
            // "front desk" becomes "FrontDesk". The note is reported only as presence and length,
            // never as text.
            _tracker.TrackAssignButtonClick(
                conversationIdentity,
                description,
                conversationRequestType,
                note != null,
                createdAt,
                assigneeType,
                assigneeUser?.Id,
                isAssignedToCurrentUser,
                assigneeUserType,
                userGroupTypeDescription,
                assigneeUserGroup?.Name.ToTitleCase().RemoveAllWhitespace(),
                assigneeUserGroup?.Id.ToTitleCase().RemoveAllWhitespace(),
                numberOfAssignments,
                note?.Length,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                _IsReceptionFlow());
        }

        /// <summary>
        /// Falls back to the type's default value before any ticket has arrived, so callers always
        /// receive a value.
        /// </summary>
        private PatientThreadTicketActions _GetActionsForThreadView() =>
            _latestTicket?.ActionsForThreadView ?? default(PatientThreadTicketActions);

        /// <summary>
        /// Releases everything held in _disposable, the single container this class disposes.
        /// </summary>
        public void Dispose() => _disposable.Dispose();

        public const int InitialItemRenderCount = 30;

        /// <summary>
        /// Subject for mark-as-read signals. Its Unit payload carries no data, only the fact that a
        /// signal occurred.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _subjectMarkRead;

        private readonly PrincipalSystemType _principalSystem;

        private readonly bool _isTeamMessagingEnabledInCurrentView;

        private readonly bool _isTaggingEnabled;

        private readonly bool _showInteractionsPane;

        private readonly bool _showPharmacyTrialButton;

        private readonly Func<string, Task<bool>> _fnOpenPatientAttachment;

        private readonly Func<PatientThreadPatientInitiated, string, Task<bool>> _fnOpenTriageAttachment;

        private readonly Func<PatientThreadFlorey, string, string, Task<bool>> _fnSoftDeleteAttachment;

        private readonly Func<PatientThreadPatientInitiated, string, string, Task<bool>> _fnSoftDeleteTriageAttachment;

        private readonly Func<IPatientThreadActionableNote, bool> _fnIsNoteUnreadForContext;

        private readonly Action _onTyping;

        private readonly Action<ImmutableArray<NoteSegment>> _fnSaveDraft;

        private readonly WriteToRecordTracker.WriteToRecordHandler _fnWriteToRecord;

        private readonly IWriteToRecordTracker _writeToRecordTracker;

        private readonly IDialogService _dialogService;

        /// <summary>
        /// Stored as a parameterless async factory, unlike the MessagePatientViewModelFactory type
        /// that Create receives.
        /// </summary>
        private readonly Func<Task<MessagePatientViewModel>> _fnCreateMessagePatientViewModel;

        private readonly Func<Task<bool>> _fnOpenScheduledMessages;

        private readonly Action<UseCase?, PatientTriageRequestDetailsWrapper> _fnOpenSolvelinWindow;

        private readonly IDisposable _disposable;

        /// <summary>
        /// Note segments keyed by tag identity. This field is reassignable and not readonly.
        /// </summary>
        private ImmutableDictionary<TagIdentity, NoteSegment> _mapAllNoteSegments;

        private readonly TagRepository _tagRepo;

        private PatientThreadUser? _currentUser;

        /// <summary>
        /// Pairs a timestamp with a flag that says whether the new-message line is shown.
        /// </summary>
        private (DateTimeOffset timestamp, bool showLine) _newMessageLineData;

        public ToastViewModel Toast { get; }

        private int _messagesToDrawCount;

        /// <summary>
        /// Actions kept in order, with a separate list for post-update actions.
        /// </summary>
        private readonly List<Action> _preMessageUpdate;

        private readonly List<PostUpdateAction> _postMessageUpdate;

        private readonly Lazy<IDisposable?> _lazySubThreadSelectDisplay;

        private string? _justSentLastNoteId;

        /// <summary>
        /// Nullable, so null is distinct from an empty array.
        /// </summary>
        private ImmutableArray<ISection>? _initialSetState;

        /// <summary>
        /// The most recent ticket. Every tracking helper in this class reads it and yields null
        /// while it is null.
        /// </summary>
        private PatientThreadTicket? _latestTicket;

        private bool _allowCreateAttachments;

        /// <summary>
        /// Items from the previous display pass, keyed by string id. Null until a pass has stored
        /// one.
        /// </summary>
        private ImmutableDictionary<string, ThreadItemViewModel>? _mapPreviousDisplayItems;

        private bool _canWriteToRecord;

        private PatientThreadViewModel.ViewType _viewType;

        private MessagePatientViewModel? _messagePatientViewModel;

        /// <summary>
        /// Takes a TagItem, whereas Create's matching parameter takes a TicketAssignee.
        /// </summary>
        private readonly Func<TagItem, string, Task<AssignWithNoteState>> _fnOnChangeAssigneeWithNote;

        private bool _addNoteToggledOpen;

        private readonly bool _isOutcomeRecordingEnabled;

        private bool _unconfirmedMatchPatientDetailsInitialised;

        private PatientDetailsViewModel? _unconfirmedMatchPatientDetails;

        private bool _mobileNumberIsNotVerified;

        /// <summary>
        /// Holds the latest assignee list, the default item and the Florey assignee list as one
        /// tuple, so readers get one consistent set of all three.
        /// </summary>
        private readonly LatestValueObservable<(ImmutableArray<TagItem> tagItems, TagItem defaultItem, ImmutableArray<TagItem> floreyAssignees)> _latestAssignees;

        private PatientThreadViewModel.ConversationActionType _conversationViewToDisplay;

        private readonly ButtonWithHighlightViewModel _replyToPatientButton;

        private readonly ButtonWithHighlightViewModel _addNoteButton;

        private readonly ButtonWithHighlightViewModel _assignButton;

        private readonly ButtonWithHighlightViewModel _referToPharmacyButton;

        /// <summary>
        /// Called each time an assignment is tracked, so the reported role is read at that moment
        /// rather than once.
        /// </summary>
        private Func<string> _fnGetEmrRole;

        private readonly TicketActionsStopwatch _ticketActionsStopwatch;

        public IMessageTemplateSelectorComposeViewModel? TemplateBrowser
        {
            get => _templateBrowser;
            // IsTemplateBrowserOpen is computed from this property, so it has to be raised
            // explicitly here or bindings to it would not refresh.
            set => SetPropertyWithAction(ref _templateBrowser, value,
                _ => { OnPropertyChangedExplicit(nameof(IsTemplateBrowserOpen)); });
        }

        private readonly Action _smsLimitsHeaderOpenUri;

        private bool _isBehaviourChangePillVisible;

        private string? _behaviourChangePillDisplay;

        private bool _isBehaviourChangeThreadItemVisible;

        /// <summary>
        /// True exactly while a template browser instance is set. Setting null closes it.
        /// </summary>
        public bool IsTemplateBrowserOpen => TemplateBrowser != null;

        private IMessageTemplateSelectorComposeViewModel? _templateBrowser;

        public ImmutableArray<PatientThreadLabelViewModel> ConversationOutcomeLabels { get; }

        public PatientThreadPatient Patient { get; }

        public PatientTicketIdentity Identity { get; }

        private bool _isSavingConversationLabel;

        /// <summary>
        /// The setter is private. Within this class, the label command sets it true and resets it
        /// only on cancel or failure.
        /// </summary>
        public bool IsSavingConversationLabel
        {
            get => _isSavingConversationLabel;
            private set => SetProperty(ref _isSavingConversationLabel, value);
        }

        private bool _showSelectOutcomeTemplate;

        public bool ShowSelectOutcomeTemplate
        {
            get => _showSelectOutcomeTemplate;
            private set => SetProperty(ref _showSelectOutcomeTemplate, value);
        }

        public Uri ConversationLabelLearnMoreUri { get; }

        public PatientIdentity PatientIdentity => Patient.PatientIdentity;
        /// <summary>
        /// Evaluated on every read from the patient's identity. The patient itself is get-only and
        /// fixed at construction.
        /// </summary>
        public bool IsUnmatched => PatientIdentity.IsUnmatched();

        /// <summary>
        /// True only when the patient is unmatched and no candidate match is pending. Once a
        /// candidate is set, this turns false even though IsUnmatched stays true.
        /// </summary>
        public bool IsUnmatchedAndNoMatchCandidateSelected => IsUnmatched && !HasUnconfirmedMatch;

        public bool MobileNumberIsNotVerified
        {
            get => _mobileNumberIsNotVerified;
            private set => SetProperty(ref _mobileNumberIsNotVerified, value);
        }

        private readonly string _patientResponseWatermark;

        private readonly string _floreyAssigneeWatermark;

        public ICommand PatientIdentityVerificationHelpCommand { get; }

        public bool IsBehaviourChangePillVisible
        {
            get => _isBehaviourChangePillVisible;
            private set => SetProperty(ref _isBehaviourChangePillVisible, value);
        }

        public string? BehaviourChangePillDisplay
        {
            get => _behaviourChangePillDisplay;
            private set => SetProperty(ref _behaviourChangePillDisplay, value);
        }

        public ImageSource BehaviourChangePillIcon { get; }

        public bool IsBehaviourChangeThreadItemVisible
        {
            get => _isBehaviourChangeThreadItemVisible;
            private set => SetProperty(ref _isBehaviourChangeThreadItemVisible, value);
        }

        public ICommand ClickBehaviourChangePill { get; }

        public ICommand ClickBehaviourChangeOpenCompose { get; }

        public ICommand ClickBehaviourChangeComposeDismissThreadItem { get; }

        public PatientDetailsViewModel PatientDetails { get; }

        /// <summary>
        /// Needs both conditions. An identity that is already matched gives false even if a
        /// candidate view model is still stored.
        /// </summary>
        public bool HasUnconfirmedMatch => PatientIdentity.IsUnmatched() && _unconfirmedMatchPatientDetails != null;

        /// <summary>
        /// The pending match candidate, shown before it is confirmed.
        /// </summary>
        public PatientDetailsViewModel? UnconfirmedMatchPatientDetails
        {
            get => _unconfirmedMatchPatientDetails;
            // The action recomputes state that depends on the candidate. It marks the candidate as
            // initialised even when the value is null, raises both derived flags, and hides the
            // mark-urgent button while a candidate exists. For example, setting a candidate turns
            // HasUnconfirmedMatch on and MarkUrgentButton.Visible off.
            private set => SetPropertyWithAction(ref _unconfirmedMatchPatientDetails, value,
                _ =>
                {
                    _unconfirmedMatchPatientDetailsInitialised = true;
                    OnPropertyChanged(nameof(IsUnmatchedAndNoMatchCandidateSelected));
                    OnPropertyChanged(nameof(HasUnconfirmedMatch));
                    MarkUrgentButton.Visible = _unconfirmedMatchPatientDetails == null;
                });
        }

        public bool IsUserUnapproved { get; }

        /// <summary>
        /// Static, so its value is shared by every instance of this view model, not kept per
        /// thread.
        /// </summary>
        private static string? _conversationLabelSaveError;

        /// <summary>
        /// Receives the label code and a description, which is empty unless "Other" was chosen. A
        /// false result means the label was not added.
        /// </summary>
        private readonly Func<string, string, Task<bool>> _fnAddTicketLabel;
    }
}
