using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.Patient;
using valviRel.UI.MessagePatient;
using valviRel.UI.Pharmacy;
using valviRel.UI.Shared;
using Label = Valvirel.Ticket.PublicDto.Label;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using UseCase = valviRel.ServiceLayer.Entities.ClinicianMessaging.UseCase;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// The constructor that <see cref="Create"/> forwards to, with the state the other pieces read
    /// under the names they use (the thread's callbacks and subscriptions).
    /// </summary>
    public partial class PatientThreadViewModel
    {
        private readonly Func<bool, Task<WrappedResult<(bool isDone, DateTimeOffset timestamp)>>> fnChangeDoneState;
        private readonly Func<bool, ConversationActionType, Task<bool>> _fnChangeUrgentState;
        private readonly DisposeSafeSubject<DeferredAnalyticEvent> subjectAnalyticsEvent;
        private readonly Func<Task<PatientThreadPatient>> fnMatchPatient;
        private readonly Func<PatientInfo, Task<bool>> fnConfirmMatchPatient;
        private readonly Func<Task<bool>> _fnUnmatchPatient;
        private readonly Func<Task<PatientSessionKey>> fnCreateSmsSession;
        private readonly MessagePatientViewModelFactory fnCreateMessagePatientViewModel;
        private readonly Func<IObservable<Assignee>, Action<Assignee>, AssigneeType, string, SelectAssigneeViewModel> fnCreateSelectAssigneeViewModel;
        private readonly Action<ImmutableArray<NoteSegment>> fnSaveDraft;
        private readonly Action onDisposeHandleSmsAndClearPatientMatchedSubscription;
        private readonly PatientTicketIdentity identity;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly ItemWrapper<bool> isDisposing = ItemWrapper.Create(false);
        private readonly IDisposable subInitialMessagePatient;
        private readonly IDisposable subMessages;
        private readonly IDisposable subAllUsers;
        private readonly IDisposable subTyping;
        private readonly IDisposable subThreadActiveUsers;
        private readonly IDisposable subPatientIsCurrent;
        private readonly IDisposable subBehaviourChange;
        private readonly IDisposable subMarkRead;

        private PatientThreadViewModel(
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
            IObservable<ActiveThread> obsActiveThreads,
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
            Func<string, string, Task<bool>> fnAddTicketLabel)
        {
            _schedulerProvider = schedulerProvider;
            _principalSystem = principalSystem;
            _writeToRecordTracker = writeToRecordTracker;
            _dialogService = dialogService;
            Patient = patient;
            Identity = identity;
            this.identity = identity;
            _isTeamMessagingEnabledInCurrentView = isTeamMessagingEnabledInCurrentView;
            _isTaggingEnabled = isTaggingEnabled;
            _showInteractionsPane = showInteractionsPane;
            _showPharmacyTrialButton = showPharmacyTrialButton;
            _allowCreateAttachments = allowCreateAttachments;
            _conversationViewToDisplay = conversationViewToDisplay;
            EnableTicketActionsInCurrentView = enableTicketActionsInCurrentView;
            IsUserUnapproved = isUserUnapproved;
            _fnOpenPatientAttachment = fnOpenPatientAttachment;
            _fnSoftDeleteAttachment = fnSoftDeleteAttachment;
            _fnOpenTriageAttachment = fnOpenTriageAttachment;
            _fnSoftDeleteTriageAttachment = fnSoftDeleteTriageAttachment;
            _fnIsNoteUnreadForContext = fnIsNoteUnreadForContext;
            _onTyping = fnSendTyping;
            _fnSaveDraft = fnSaveDraft;
            this.fnSaveDraft = fnSaveDraft;
            _fnWriteToRecord = fnWriteToRecord;
            this.fnMatchPatient = fnMatchPatient;
            this.fnConfirmMatchPatient = fnConfirmMatchPatient;
            _fnUnmatchPatient = fnUnmatchPatient;
            this.fnCreateSmsSession = fnCreateSmsSession;
            this.fnCreateMessagePatientViewModel = fnCreateMessagePatientViewModel;
            this.onDisposeHandleSmsAndClearPatientMatchedSubscription = onDisposeHandleSmsAndClearPatientMatchedSubscription;
            // The pane picks tags; the server takes the assignee the tag stands for.
            _fnOnChangeAssigneeWithNote = (tag, note) => fnOnChangeAssigneeWithNote(_BuildAssigneeFromTagItem(tag), note);
            this.fnChangeDoneState = fnChangeDoneState;
            _fnChangeUrgentState = fnChangeUrgentState;
            _fnGetEmrRole = fnGetEmrRole;
            _ticketActionsStopwatch = ticketActionsStopwatch;
            _smsLimitsHeaderOpenUri = smsLimitsHeaderOpenUri;
            SmsLimitsWarningHeaderText = smsLimitsWarningHeaderText;
            _fnOpenScheduledMessages = fnOpenScheduledMessages;
            _fnOpenSolvelinWindow = fnOpenSolvelinWindow;
            this.subjectAnalyticsEvent = subjectAnalyticsEvent;
            _isOutcomeRecordingEnabled = isOutcomeRecordingEnabled;
            _fnAddTicketLabel = fnAddTicketLabel;
            _fnCreateMessagePatientViewModel = () => OpenSmsSession();
            fnCreateSelectAssigneeViewModel = _CreateSelectAssigneeViewModel;

            _patientResponseWatermark = "Type to search assignees";
            _floreyAssigneeWatermark = "Type to search assignees";
            PatientThreadDetailHeader = "Notes for " + patient.Name;
            TicketExists = !identity.IsLocal;
            _messagesToDrawCount = InitialItemRenderCount;
            _mapAllNoteSegments = ImmutableDictionary<TagIdentity, NoteSegment>.Empty;
            _preMessageUpdate = new List<Action>();
            _postMessageUpdate = new List<PostUpdateAction>();
            _subjectMarkRead = DisposeSafe.CreateSubject<Valvirel.Library.Extensions.Unit>();
            _tagRepo = new TagRepository();
            _latestAssignees = new LatestValueObservable<(ImmutableArray<TagItem> tagItems, TagItem defaultItem, ImmutableArray<TagItem> floreyAssignees)>(
                (ImmutableArray<TagItem>.Empty, null, ImmutableArray<TagItem>.Empty),
                (a, b) => a.tagItems == b.tagItems && a.defaultItem == b.defaultItem && a.floreyAssignees == b.floreyAssignees,
                Actions.Empty);
            Toast = new ToastViewModel(5000);
            CurrentTextForInternalNotes = _CreateTaggingModelEmpty();

            UnapprovedHelpCommand = new RelayCommand(fnOpenUnapprovedUserHelpPage);
            PatientIdentityVerificationHelpCommand = new RelayCommand(fnOpenPatientIdentityVerificationHelpPage);
            OpenInPrincipalSystem = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(fnOpenInPrincipalSystem, true,
                "Open in " + principalSystem.GetDescription());
            UnmatchPatientFromTicketButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(_UnmatchPatient, false, "Unmatch patient");
            MatchPatientCommand = new AsyncRelayCommand(MatchPatient);
            ConfirmMatchPatient = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(_ConfirmMatchPatient, true, "Confirm");
            GetMoreNotes = new RelayCommand(_RequestMoreNotes);
            SendInternalNote = _CreateSendNoteViewModel(fnSendNote, null, "Add note",
                () => CurrentTextForInternalNotes, x => CurrentTextForInternalNotes = x, subjectAnalyticsEvent);
            AssignedTo = _CreateAssigneeSelector(ti => _SelectAssignee(ti, true));
            AssignedToConversationPane = _CreateAssigneeSelector(ti => _SelectAssignee(ti, false));
            ChangeDone = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(MarkDoneOrReopen, false, "Done",
                postAction: subjectAnalyticsEvent.SafeOnNext);
            MarkUrgentButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(_MarkUrgentOrNotUrgent, false, "Mark urgent",
                postAction: subjectAnalyticsEvent.SafeOnNext);
            AssignConversation = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(AssignToMe, true, "Assign",
                postAction: subjectAnalyticsEvent.SafeOnNext);
            OpenTicketHistory = new RelayCommand(() => _SetViewType(ViewType.TicketHistory));
            ClickBehaviourChangePill = new RelayCommand(() => IsBehaviourChangeThreadItemVisible = false);
            ClickBehaviourChangeOpenCompose = new AsyncRelayCommand(behaviourChangeParams.OpenComposeAction);
            ClickBehaviourChangeComposeDismissThreadItem = new RelayCommand(() => IsBehaviourChangeThreadItemVisible = false);
            BehaviourChangePillIcon = SvgIconsHelper.GetIcon("Line.Calendar", BrushesHelper.Purple130);
            PatientDetails = new PatientDetailsViewModel(patient.PatientInfo, UnmatchPatientFromTicketButton, OpenInPrincipalSystem);

            (_replyToPatientButton, _addNoteButton, _assignButton, _referToPharmacyButton) = _CreateConversationPaneButtons();
            InteractionsPaneButtons = showPharmacyTrialButton
                ? ImmutableArray.Create(_replyToPatientButton, _addNoteButton, _assignButton, _referToPharmacyButton)
                : ImmutableArray.Create(_replyToPatientButton, _addNoteButton, _assignButton);
            ConversationOutcomeLabels = conversationLabels.IsDefault
                ? ImmutableArray<PatientThreadLabelViewModel>.Empty
                : conversationLabels.ToImmutableArray(x => _PatientThreadLabelActionButtons(x, fnAddTicketLabel));
            TicketLabelButton = ConversationOutcomeLabels.ToImmutableArray(x => x.MatchTicketLabelButton);

            // The "patient changed" banner shows until the window is first focused and the
            // notification span has passed.
            ThreadSelectDisplay = notifyOfThreadChange ? PatientChangeNotification : string.Empty;
            _lazySubThreadSelectDisplay = new Lazy<IDisposable?>(() => notifyOfThreadChange
                ? Observable.Timer(_patientChangeNotificationSpan, schedulerProvider.ThreadPool)
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(_ => ThreadSelectDisplay = string.Empty)
                : null);

            subMessages = obsThreadItems
                .Select((threadItems, index) => (threadItems, index))
                .CombineLatest(obsCanWriteToRecord.StartWith(false).DistinctUntilChanged(), (items, canWriteToRecord) => (items, canWriteToRecord))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(x =>
                {
                    _latestTicket = x.items.threadItems.Ticket;
                    _canWriteToRecord = x.canWriteToRecord;
                    var displayItems = _BuildDisplayItems(null, x.items.index == 0);
                    _mapPreviousDisplayItems = displayItems
                        .Where(item => item.CanBeMarkedAsRead)
                        .ToImmutableDictionaryOnKey(item => item.ThreadItemKey);
                    _OnNextNotes(displayItems);
                });
            subAllUsers = obsAllUsersStatus
                .CombineLatest(obsAllUserGroups, (userStatuses, userGroups) => (userStatuses, userGroups))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_OnDidLoadThreadData);
            subTyping = _CreateTypingObservable(schedulerProvider, obsTyping);
            subThreadActiveUsers = _CreateThreadActiveUsersObservable(schedulerProvider, obsActiveThreads);
            subPatientIsCurrent = obsPatientIsCurrent
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_UpdateOpenInPrincipalSystem);
            subBehaviourChange = behaviourChangeParams.ObsBehaviourChangeState
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_HandleBehaviourChange);
            subMarkRead = _CreateMarkReadSubscription(schedulerProvider, fnMarkAsRead);
            subInitialMessagePatient = showPatientMessagingFromViewFirst
                ? schedulerProvider.Dispatcher.Schedule(() => { _ = _CreateAndDisplayMessagePatientViewModel(); })
                : Disposable.Empty;

            _disposable = Disposable.Create(_DisposeThread);
        }

        private SelectAssigneeViewModel _CreateAssigneeSelector(Action<TagItem> fnApply) =>
            new SelectAssigneeViewModel(
                _schedulerProvider,
                _latestAssignees.GetObservable(true).Select(x => x.tagItems),
                fnApply,
                _latestAssignees.GetObservable(true).Select(x => x.defaultItem),
                _patientResponseWatermark);

        /// <summary>
        /// The assignee picker a message-patient view hands its scheduled messages: it shows the
        /// given assignee stream and applies the picked tag as that assignee.
        /// </summary>
        private SelectAssigneeViewModel _CreateSelectAssigneeViewModel(
            IObservable<Assignee> obsAssignee,
            Action<Assignee> fnApplyAssignee,
            AssigneeType assigneeType,
            string defaultAssigneeId) =>
            new SelectAssigneeViewModel(
                _schedulerProvider,
                _latestAssignees.GetObservable(true).Select(x => assigneeType == AssigneeType.PatientResponse
                    ? x.tagItems
                    : _GetFloreyAssignees(x.floreyAssignees, defaultAssigneeId)),
                ti => fnApplyAssignee(_BuildAssigneeFromTagItem(ti)?.Map(x => Assignee.FromUser(x.Id), x => Assignee.FromUserGroup(x.Id))),
                obsAssignee.Select(x => _FindAssigneeTag(x, defaultAssigneeId)),
                assigneeType == AssigneeType.PatientResponse ? _patientResponseWatermark : _floreyAssigneeWatermark);

        private TagItem _FindAssigneeTag(Assignee assignee, string defaultAssigneeId)
        {
            var tagIdentity = assignee != null ? TagIdentity.Assignee(assignee) : null;
            var tagItem = tagIdentity != null ? _tagRepo.TryFind(tagIdentity) : null;

            // A tag whose id equals defaultAssigneeId is returned as a default copy.
            return tagItem != null ? tagItem.Id.Id != defaultAssigneeId ? tagItem : tagItem.CopyAsDefault() : null;
        }

        private async Task _UnmatchPatient()
        {
            _tracker.TrackUnmatchedPatientFromTicket(_latestTicket?.Identity.GetConversationId());
            await _fnUnmatchPatient();
        }

        private async Task<DeferredAnalyticEvent> _MarkUrgentOrNotUrgent()
        {
            var startedActionAt = DateTimeOffset.UtcNow;
            var actions = _GetActionsForThreadView();
            var conversationIdentity = _latestTicket?.Identity.GetConversationIdentity();
            var description = _latestTicket?.GetDescription();
            var createdAt = _latestTicket?.GetCreatedDateTime();
            var conversationRequestType = _GetConversationRequestType();
            var countItemsInConversation = _latestTicket?.Items.Length;
            var countPatientMessageOutbound = _GetCountOutboundMessages();
            var countPatientMessageInbound = _GetCountPatientInboundMessages();
            var isReceptionFlow = _IsReceptionFlow();

            _TrackUrgentButtonClick(actions.CanMarkUrgent, conversationIdentity, description, conversationRequestType,
                createdAt, countItemsInConversation, countPatientMessageOutbound, countPatientMessageInbound, isReceptionFlow);

            // CanMarkUrgent is the requested state: an urgent thread is cleared, any other is set urgent.
            var result = await _fnChangeUrgentState(actions.CanMarkUrgent, _conversationViewToDisplay);

            return DeferredAnalyticEvent.Create(uiRenderedAt => _TrackUrgentButtonResponse(actions.CanMarkUrgent,
                conversationIdentity, description, conversationRequestType, startedActionAt, createdAt,
                countItemsInConversation, countPatientMessageOutbound, countPatientMessageInbound, isReceptionFlow,
                !result, uiRenderedAt));
        }

        /// <summary>
        /// Puts the note editor in the given state (a saved draft or pre tags) and remembers it, so
        /// closing the thread saves a draft only when the text changed.
        /// </summary>
        private void _SetInitialState(ImmutableArray<ISection> sections)
        {
            _initialSetState = sections;
            CurrentTextForInternalNotes = _CreateTaggingModelWithState(sections);
        }

        /// <summary>
        /// Places the "new messages" line: it is drawn before the first item created at or after
        /// the timestamp, and only when showLine is set.
        /// </summary>
        private void _SetNewMessageLine(DateTimeOffset timestamp, bool showLine) =>
            _newMessageLineData = (timestamp, showLine);

        private Func<bool, Task> _CreateFnWriteToRecord(string uniqueId) =>
            createAttachments => _fnWriteToRecord(uniqueId, createAttachments);

        private void _OnNextActiveThread(ActiveThread activeThread)
        {
            // Other users viewing this conversation; the current user is never listed.
            var activeUsers = activeThread != null && Equals(activeThread.Identity, Identity.TicketIdentity)
                ? activeThread.ActiveTimes.Keys.Where(x => x.Id != _currentUser?.Id).OrderBy(x => x.Name).ToImmutableArray()
                : ImmutableArray<PatientThreadUser>.Empty;
            ActiveUsers = activeUsers;
            ActiveUsersText = _GetActiveUsersText(activeUsers) ?? string.Empty;
            ActiveUsersTooltipText = _GetActiveUsersTooltipText(activeUsers) ?? string.Empty;
        }

        private void _OnDidLoadThreadData((ImmutableArray<PatientThreadUserStatus> userStatuses, ImmutableArray<PatientThreadUserGroup> userGroups) data)
        {
            var (userStatuses, userGroups) = data;
            _currentUser = userStatuses.FirstOrDefault(x => x.IsCurrentUser)?.User;

            // Users and groups share one lookup, so a picked tag maps back to its note segment.
            _mapAllNoteSegments = userStatuses
                .Select(x => x.User)
                .ToImmutableDictionaryOnKey(TagIdentity.User, x => (NoteSegment)new NoteTagSegment(x))
                .AddRange(userGroups.ToImmutableDictionaryOnKey(TagIdentity.UserGroup, x => (NoteSegment)new NoteUserGroupTagSegment(x)));

            var (users, groups) = _MapEntitiesToTags(userStatuses, userGroups);
            _tagRepo.UpdateFromMapped(users, groups);

            // Keeps the selected assignee and recomputes the lists from the refreshed tags.
            _latestAssignees.UpdateFromExisting(existing => (
                _tagRepo.GetAssignees(existing.defaultItem),
                existing.defaultItem,
                _tagRepo.GetTagsForFloreyResponses(existing.defaultItem)));
            _OnNextNoteHandleAssignee(_latestTicket?.Assignee);
        }

        private void _HandleBehaviourChange(BehaviourChangeState state)
        {
            // The pill shows over the message-patient view, the thread item over the history.
            IsBehaviourChangePillVisible = state.ShowShingles && _viewType == ViewType.MessagePatient;
            IsBehaviourChangeThreadItemVisible = state.ShowShingles && _viewType == ViewType.TicketHistory;
            BehaviourChangePillDisplay = state.DisplayText;
        }

        private void _UpdateOpenInPrincipalSystem(bool isCurrent)
        {
            // Disabled while this patient is already open in the principal system.
            OpenInPrincipalSystem.Enabled = !isCurrent;
            OpenInPrincipalSystem.Tooltip = _GetOpenInPrincipalSystemHoverText(!isCurrent, _principalSystem.GetDescription());
        }
    }
}
