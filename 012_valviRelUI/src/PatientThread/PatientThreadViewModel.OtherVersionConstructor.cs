/*
 * Builds the patient thread view model. It stores the injected services, callbacks and flags in
 * fields, builds the action buttons, subscribes to the thread data sources and sets up
 * thread-change notifications. Local functions inside the constructor handle unmatching, the
 * urgent and done toggles (which return deferred analytics events), opening an SMS session,
 * building assignee selectors, refreshing display items and tag data, and behaviour-change
 * visibility. They share state through fields such as _latestTicket, _latestAssignees and
 * _tagRepo. refreshTaggingDetails writes _latestTicket, and the action handlers read it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Chain;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ContactToPractice;
using valviRel.UI.MemberChooser;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.MessagePatient.TemplateCloud;
using valviRel.UI.MessagePatient.TemplateSelector;
using valviRel.UI.PatientLink;
using valviRel.UI.PatientLink.UnmatchPatients;
using valviRel.UI.PatientSummary;
using valviRel.UI.PatientThread.TimestampLubber;
using valviRel.UI.PatientThread.UserGroups;
using valviRel.UI.Shared;
using ReactiveUI;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.EntityExtensions;
using valviRel.UI.Feature;
namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel
        : ViewModelBase,
        IPatientThreadViewModel,
        IPatientThreadItemsViewModel,
        IDisposable,
        IPatientThreadActionsViewModel
    {
        #region Constructor

        /// <summary>
        /// Several parameters are used only through the local functions below, which capture them,
        /// rather than being stored in fields.
        /// </summary>
        public PatientThreadViewModel(
            PatientSessionKey sessionKey,
            Func<Task<bool>> fnUnmatchPatient,
            IPatientThreadForceExpireRepository forceExpireRepository,
            IPractice198Service practice198Service,
            IPatientDetailsViewModelHost patientDetailsViewModelHost,
            IDesktopSchedulerProvider schedulerProvider,
            ThreadDataRepository threadDataRepository,
            Func<PatientSessionKey, Task<bool>> fnAddTicketLabel,
            Func<PatientSessionKey, Task<bool>> fnRemoveTicketLabel,
            Func<PatientSessionKey, Task<bool>> fnMarkTicketAsRead,
            Func<PatientSessionKey, Task<bool>> fnMarkTicketAsNotAttended,
            Func<PatientSessionKey, Task<bool>> fnRemovePatientConfirmation,
            Func<Task<PatientSessionKey>> fnCreateSmsSession,
            PatientThreadLabelData ticketLabelData,
            MessagePatientViewModelFactory fnCreateMessagePatientViewModel,
            IPracticeResponseOption nextAppointmentOption,
            IPracticeResponseOption prescriptionOption,
            Func<Task<PatientThreadPatient>> fnMatchPatient,
            IPatientLinkService patientLinkService,
            Func<PatientInfo, Task<bool>> fnConfirmMatchPatient,
            UnmatchPatientType unmatchedPatientBehaviour,
            Action<PatientToMatch> fnHandlePatientFromFindOrAdd,
            Func<TicketAssignee, string, Task<AssignWithNoteState>> fnOnChangeAssigneeWithNote,
            Func<bool, ConversationActionType, Task<bool>> fnChangeUrgentState,
            Func<bool, Task<WrappedResult<(bool, DateTimeOffset)>>> fnChangeDoneState,
            string initialDeepLinkConversation,
            DisposeSafeSubject<DeferredAnalyticEvent> subjectAnalyticsEvent,
            PractisePreferencesViewModel practisePreferencesViewModel,
            PatientTicketIdentity identity,
            IOpenModalDialogFeature openModalDialogFeature,
            IMessageTemplatesCloudService messageTemplatesCloudService,
            UserSessionInfo sessionInfo,
            ITouchPatientService touchPatientService,
            bool notifyOfThreadChange,
            BehaviourChangeParams behaviourChangeParams,
            IPatientThreadDelegate patientThreadDelegate,
            bool isViewedThroughSearch,
            IContactSource contactService,
            IShingleService shingleService,
            IAttachmentSender attachmentSender,
            PrincipalSystemType principalSystem,
            Action<PatientNotMatchedParams> onPatientNotMatched,
            Action<ImmutableArray<NoteSegment>> fnSaveDraft,
            DeferredAnalyticSubject analyticsSubject,
            Func<PatientThreadItem> fnGetFirstPatientInboundNewlyAwaitingInbox)
        {
            // Bundles the sent, failed and cancelled handlers with UseSensibleDefault.
            // UseSensibleDefault is a local function declared further down, so it can be
            // referenced here before its declaration.
            _installMessagePatientParams = new InstallMessagePatientParams(
                _HandleMessageSent,
                _HandleMessageSendingFailed,
                _HandleMessageCancelled,
                UseSensibleDefault);
            _fnMatchPatient = fnMatchPatient;
            _identity = identity;
            _openModalDialogFeature = openModalDialogFeature;
            // The view model starts out not loading and unable to write to the record. The data
            // subscriptions set up below can change these values later.
            IsLoading = false;
            _messageTemplatesCloudService = messageTemplatesCloudService;
            _sessionInfo = sessionInfo;
            _touchPatientService = touchPatientService;
            _notifyOfThreadChange = notifyOfThreadChange;
            _behaviourChangeParams = behaviourChangeParams;
            _patientThreadDelegate = patientThreadDelegate;
            _isViewedThroughSearch = isViewedThroughSearch;
            _assigneeSelectorSource = contactService;
            _shingleService = shingleService;
            _attachmentSender = attachmentSender;
            _principalSystem = principalSystem;
            _onPatientNotMatched = onPatientNotMatched;
            _fnSaveDraft = fnSaveDraft;
            _analyticsSubject = analyticsSubject;
            _fnGetFirstPatientInboundNewlyAwaitingInbox = fnGetFirstPatientInboundNewlyAwaitingInbox;
            // Chains disposal of the analytics subject onto this view model's own dispose event.
            OnDispose += subjectAnalyticsEvent.Dispose;
            // The thread view can be dismissed exactly when thread-change notifications are
            // enabled.
            ViewCanBeDismissed = notifyOfThreadChange;

            CanWriteToRecord = false;

            // Actions are built first, then data-source subscriptions start, then change
            // notifications are set up; this is the order the constructor runs them in.
            _BuildActions();

            SubscribeToThreadDataSources();

            _EstablishThreadChangeNotifications();

            #region UnmatchPatient

            // Shows a spinner on the unmatch button while the injected unmatch callback runs, and
            // records the unmatch for tracking first.
            async Task UnmatchPatient()
            {
                UnmatchPatientFromTicketButton.IsSpinnerActive = true;

                // This is null when no ticket has been loaded yet; the value is passed on as it is
                // to the identity extension.
                var conversationIdentity = _latestTicket?.Identity;

                _tracker.TrackPatientUnMatch(conversationIdentity.GetConversationIdentity());

                // The boolean result of the callback is ignored, and the spinner is cleared
                // whether the unmatch succeeded or not.
                await fnUnmatchPatient();

                UnmatchPatientFromTicketButton.IsSpinnerActive = false;
            }

            #endregion UnmatchPatient

            // Wraps a label in its action-button view model, using the stored add-label callback.
            PatientThreadLabelViewModel PatientThreadLabelViewModelFrom(Label x) =>
              _PatientThreadLabelActionButtons(x, _fnAddTicketLabel);

            // Creates an assignee selector. Its candidate tags come from the latest assignee data,
            // with repeated values dropped, and the selected tag is derived from obsAssignee.
            SelectAssigneeViewModel CreateSelectAssigneeViewModel(
                IObservable<Assignee> obsAssignee,
                Action<Assignee> fnApplyAssignee,
                AssigneeType assigneeType,
                string defaultAssigneeId = "")
            {
                return new SelectAssigneeViewModel(
                   schedulerProvider: schedulerProvider,
                   obsCandidateTags: _latestAssignees
                       .GetObservable()
                       .Select(x => x.mapAllTags)
                       .DistinctUntilChangedStruct(),
                   fnOnTagSelectedChanged: ti =>
                   {
                       // Turns the chosen tag back into a user or a user-group assignee through
                       // Map. If the tag cannot be resolved, null is applied.
                       fnApplyAssignee(_BuildAssigneeFromTagItem(ti)?.Map(x => Assignee.FromUser(x.Id), x => Assignee.FromUserGroup(x.Id)));
                   },
                   obsSelectedTag: obsAssignee
                       .Select(x => x.ToTagItem())
                       .DistinctUntilChangedSafe(x => x?.Id),
                   watermark:
                       assigneeType switch
                       {
                           AssigneeType.PatientResponse => _patientResponseWatermark,
                           _ => _floreyAssigneeWatermark
                       }
               );
            }

            #region Assignee

            // These accessors and the history switch expose view model state as delegates for
            // callers that take functions.
            TaggingViewModel GetCurrentTextForInternalNotes() => CurrentTextForInternalNotes;

            void SetCurrentTextForInternalNotes(TaggingViewModel x) => CurrentTextForInternalNotes = x;

            void ShowTicketHistory() => _SetViewType(ViewType.TicketHistory);

            // Resolves the tag to an assignee and hands it, together with the note, to the
            // injected callback, which returns the resulting state.
            Task<AssignWithNoteState> OnChangeAssigneeWithNote(TagItem ti, string note) =>
                fnOnChangeAssigneeWithNote(_BuildAssigneeFromTagItem(ti), note);

            #endregion Assignee

            #region Mark done/Urgent

            // Gathers a snapshot of the ticket before the change: identity, description, request
            // type and message counts. It tracks the click, applies the urgent change, and returns
            // an event that logs the outcome when it is later fired.
            async Task<DeferredAnalyticEvent> OnUrgentButtonClick()
            {
                // This timestamp is captured before the awaited call, so ToResultData can measure
                // how long the operation took.
                var startedActionAt = DateTimeOffset.UtcNow;
                var actions = _GetActionsForThreadView();
                var conversationIdentity = _latestTicket?.Identity.GetConversationIdentity();
                var description = _latestTicket?.GetDescription();
                var createdAt = _latestTicket?.GetCreatedDateTime();
                // The request type comes from the first patient-initiated item. It is null if no
                // ticket is loaded or the ticket has no such item.
                var conversationRequestType = (_latestTicket?.Items
                                                    .OfType<PatientThreadPatientInitiated>()
                                                    .FirstOrDefault() as PatientThreadPatientInitiated)
                                                    ?.Message.RequestType;
                var countItemsInConversation = _latestTicket?.Items.Length;
                var countPatientMessageOutbound = _GetCountOutboundMessages();
                var countPatientMessageInbound = _GetCountPatientInboundMessages();
                var isReceptionFlow = _IsReceptionFlow();

                _TrackUrgentButtonClick(
                    actions.CanMarkUrgent,
                    conversationIdentity,
                    description,
                    conversationRequestType,
                    createdAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow
                    );

                // CanMarkUrgent decides the direction. When it is true the ticket is marked
                // urgent; otherwise the urgent state is removed.
                var result = await fnChangeUrgentState(actions.CanMarkUrgent, _conversationViewToDisplay);

                // Tracking is deferred: the caller supplies the event time when it fires the
                // returned event, and values captured earlier are reused.
                return DeferredAnalyticEvent.Create(
                    customEventTime =>
                        {
                            var (_, operationStatus, isTimeout) = result.ToResultData(startedActionAt);
                            _tracker.TrackTicketSetUrgent(
                                conversationIdentity,
                                actions.CanMarkUrgent,
                                operationStatus,
                                description,
                                conversationRequestType,
                                createdAt ?? DateTimeOffset.Now,
                                customEventTime,
                                isTimeout,
                                countItemsInConversation ?? 0,
                                countPatientMessageOutbound,
                                countPatientMessageInbound,
                                isReceptionFlow
                                );
                        });
            }

            // Toggles the done state and builds a deferred tracking event from the outcome and
            // from message counts taken after the change.
            async Task<DeferredAnalyticEvent> OnDoneClick()
            {
                var startedActionAt = DateTimeOffset.UtcNow;
                // Requests the opposite of the current done flag. With no ticket loaded, the
                // current flag counts as false, so the request is to mark the ticket done.
                var err = await fnChangeDoneState(
                    !(_latestTicket?.IsDone ?? false));

                var operationStatus = !err.IsFailure
                        ? OperationStatus.Success
                        : OperationStatus.Failed;

                var (isDone, _) = err.Value;

                // Only a successful call can count as a timeout, which means taking at least 5000
                // ms. For example, success after 6.2 s gives true, while a failure after 8 s gives
                // false.
                var isTimeout = (!err.IsFailure)
                        ? (DateTimeOffset.UtcNow - startedActionAt >= TimeSpan.FromMilliseconds(5000))
                        : false;

                // Actions and counts are read after the awaited change, so they reflect the ticket
                // as it is once the change has been applied.
                var actions = _GetActionsForThreadView();

                var countItemsInConversation = _latestTicket?.Items.Length;
                var countPatientMessageOutbound = _GetCountOutboundMessages();
                var countPatientMessageInbound = _GetCountPatientInboundMessages();
                var countPatientMessageMigratedBeforeCutoff = _GetCountPatientMessageUnattendedSinceCutoff();

                var isReceptionFlow = _IsReceptionFlow();

                // The fixed false argument and the captured values are passed unchanged when the
                // caller fires the event.
                return DeferredAnalyticEvent.Create(
                    customEventTime =>
                        _TrackTicketStateChanged(
                            isDone,
                            operationStatus,
                            isTimeout,
                            countItemsInConversation,
                            countPatientMessageOutbound,
                            countPatientMessageInbound,
                            actions.CanComment,
                            actions.HasCommented,
                            customEventTime,
                            false,
                            isReceptionFlow,
                            countPatientMessageMigratedBeforeCutoff
                            )
                        );
            }

            #endregion Mark done/Urgent

            #region Send SMS button

            // Returns false only when session creation throws PatientAttributionException. Any
            // other exception propagates to the caller.
            async Task<bool> CreateSmsSession()
            {
                try
                {
                    OpenSmsPatientSession(await fnCreateSmsSession());
                    return true;
                }
                catch(PatientAttributionException)
                {
                    return false;
                }
            }

            void OpenSmsPatientSession(PatientSessionKey sessionKey)
            {
                // Creates the message-patient view model for the new session and makes it visible.
                // The factory receives the latest ticket, the assignee-selector builder, SMS
                // tracking, and the template browser open and close handlers.
                _SetMessagePatientState(
                   viewmodel: fnCreateMessagePatientViewModel(
                       sessionKey,
                       _latestTicket,
                       CreateSelectAssigneeViewModel,
                       _TrackSmsSent,
                       _OpenTemplateBrowser,
                       _CloseTemplateBrowser),
                   isVisible: true
                   );
            }

            #endregion Send SMS button

            // Returns a subscription that clears ThreadSelectDisplay once the notification span
            // has elapsed. Disposing the subscription before then cancels the clear.
            IDisposable CreateThreadChangeNotification()
            {
                if (!notifyOfThreadChange)
                {
                    // When notifications are disabled, an empty disposable is returned so callers
                    // can still dispose the result without checking.
                    return Disposable.Empty;
                }

                // The timer runs on the thread-pool scheduler, and the result is marshalled to the
                // dispatcher so the display property is set on the UI scheduler.
                return Observable
                    .Timer(_patientChangeNotificationSpan, ((ISchedulerProvider)schedulerProvider).ThreadPool)
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(_ => ThreadSelectDisplay = null);
            }

            #region Subscribers

            // Records the incoming ticket and write permission in shared fields, rebuilds the
            // display items, and caches the items that can be marked read, keyed by thread item
            // key.
            ImmutableArray<ThreadItemViewModel> refreshTaggingDetails(
                ((PatientThreadPatientTicket pt, int index) threadItems,
                    bool canWriteToRecord
                ) items)
            {
                // _latestTicket is the field that the urgent, done, unmatch and SMS handlers read,
                // so it has to be updated here before those handlers run.
                _latestTicket = items.threadItems.pt.Ticket;
                _canWriteToRecord = items.canWriteToRecord;

                // The second argument is true only for the element at index 0 of the incoming
                // pair.
                var displayItems = _BuildDisplayItems(
                    null,
                    items.threadItems.index == 0
                );

                _mapPreviousDisplayItems = displayItems
                    .Where(x => x.CanBeMarkedAsRead)
                    .ToImmutableDictionaryOnKey(x => x.ThreadItemKey);

                return displayItems;
            }

            // Rebuilds the user and group lookup tables and the tag repository from freshly loaded
            // statuses and groups, then refreshes the assignee lists.
            void _OnDidLoadThreadData(
               (ImmutableArray<PatientThreadUserStatus> userStatuses,
                   ImmutableArray<PatientThreadUserGroup> userGroups
               ) data
           )
            {
                var (userStatuses, userGroups) = data;

                // The current user is null if no status is flagged as belonging to the current
                // user.
                _currentUser = userStatuses.FirstOrDefault(x => x.IsCurrentUser)?.User;

                // Users and user groups are merged into one map of note segments, with keys built
                // separately by TagIdentity.User and TagIdentity.UserGroup.
                var mapAllNoteSegments = userStatuses
                    .Select(x => x.User)
                    .ToImmutableDictionaryOnKey(TagIdentity.User, x => x as NoteSegment)
                    .AddRange(
                        userGroups
                            .ToImmutableDictionaryOnKey(TagIdentity.UserGroup, x => x as NoteSegment)
                    );

                _mapAllNoteSegments = mapAllNoteSegments;

                var (users, userGroup) = _MapEntitiesToTags(userStatuses, userGroups);

                // The tag repository is updated before _latestAssignees, because the update that
                // follows reads assignees and florey tags from that repository.
                _tagRepo.UpdateFromMapped(users, userGroup);

                // Keeps the existing selected assignee and recomputes the assignee list and florey
                // response tags for it.
                _latestAssignees.UpdateFromExisting(assigneeData =>
                {
                    var assignees = _tagRepo.GetAssignees(assigneeData.selectedAssignee);
                    var floreyResponses = _tagRepo.GetTagsForFloreyResponses(assigneeData.selectedAssignee);

                    return (assignees, assigneeData.selectedAssignee, floreyResponses);
                });
            }

            // Sets behaviour-change visibility from the state and the current view type. Hidden
            // shingles hide both the pill and the thread item in every view.
            void _HandleBehaviourChange(BehaviourChangeState bc)
            {
                if (!bc.ShowShingles)
                {
                    IsBehaviourChangePillVisible = false;
                    IsBehaviourChangeThreadItemVisible = false;
                    return;
                }

                // Ticket history shows the thread item without the pill; the message-patient view
                // shows the pill with the state's display text.
                switch (_viewType)
                {
                    case ViewType.TicketHistory:
                        IsBehaviourChangePillVisible = false;
                        IsBehaviourChangeThreadItemVisible = true;
                        return;

                    case ViewType.MessagePatient:
                        IsBehaviourChangePillVisible = true;
                        IsBehaviourChangeThreadItemVisible = false;
                        BehaviourChangePillDisplay = bc.DisplayText;
                        return;

                    // Any other view type throws ArgumentOutOfRangeException when shingles are
                    // shown.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            #endregion Subscribers

            #region ShowMessagePatient

            // Applies the behaviour-change template to the open message-patient view model.
            // Nothing happens if there is no template or no open view model.
            void UseSensibleDefault()
            {
                var template = behaviourChangeParams.GetTemplate();
                if (template != null)
                    _messagePatientViewModel?.ApplyTemplate(template);
            }

            // Delegates to the compose action supplied through the behaviour-change parameters.
            async Task OpenCompose() => await behaviourChangeParams.OpenComposeAction();

            #endregion ShowMessagePatient

            #region Event handlers

            // Clicking the pill only hides the thread item; the pill's own visibility is left as
            // it is.
            void OnBehaviourChangePillClickedAction()
            {
                IsBehaviourChangeThreadItemVisible = false;
            }

            // These two wrappers differ only in the flag they pass: true for the patient-response
            // assignee and false for the default assignee.
            void SelectPatientResponseAssignee(TagItem assignee) => _SelectAssignee(assignee, true);

            void SelectDefaultAssignee(TagItem assignee) => _SelectAssignee(assignee, false);

            void UpdateOpenInPrincipalSystem(bool isCurrent)
            {
                // For example, when isCurrent is true the button is disabled and reads "This
                // patient is already open in" followed by the system description.
                var canOpen = !isCurrent;
                ((ButtonViewModel)OpenInPrincipalSystem).Enabled = canOpen;
                ((ButtonViewModel)OpenInPrincipalSystem).Text = canOpen
                    ? "Open in " + principalSystem.GetDescription()
                    : "This patient is already open in " + principalSystem.GetDescription();
            }

            #endregion Event handlers
        }

        #endregion Constructor
    }
}
