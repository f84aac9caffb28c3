/*
 * Drives the patient thread's conversation pane and its analytics. One
 * `_conversationViewToDisplay` value records the selected pane action.
 * `_SetSelectedConversationPaneButton` is the single place that changes it: it raises the derived
 * button properties, restyles the reply, note and assign buttons, and on user clicks starts an
 * action timer and sends a tracker event. `_SelectConversationPane` re-applies the selection
 * without tracking when the available actions change. The remaining methods turn ticket data and
 * timestamps into calls on the shared static `_tracker`, build viewer and typing texts, and raise
 * property changes for dependent bindings, including those that follow a view type switch.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using valviRel.Desktop.Shared;
using valviRel.Desktop.UI.Shared;
using valviRel.EndToEnd.Guards;
using valviRel.Infrastructure.Extensions;
using valviRel.Infrastructure.LoggingAndMetrics;
using valviRel.Infrastructure.Threading.Tasks;
using valviRel.Infrastructure.Threading.Tasks.Messaging;
using valviRel.ServiceLayer.Chain.Entities;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Entities.Communication;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.SharedView;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.MessagePatient.Wrappers;
using valviRel.UI.Pharmacy;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
    {
        /// <summary>
        /// The field is assigned before the notifications are raised, so every binding that
        /// re-reads these layout properties sees the new view type.
        /// </summary>
        private void _SetViewType(ViewType viewType)
        {
            _viewType = viewType;
            OnPropertyChangedExplicit(nameof(TeamMessagesHeight));
            OnPropertyChangedExplicit(nameof(PatientMessagesHeight));
            OnPropertyChangedExplicit(nameof(ShowMessagePatientViewModel));
            OnPropertyChangedExplicit(nameof(PatientDemographicsBorderThickness));
            OnPropertyChangedExplicit(nameof(ShowTicketHistoryItems));
            OnPropertyChangedExplicit(nameof(ShowHeaderButtons));

            // Whole view re-checks the read state because some paths into this view skip the
            // usual ticket handling.
            if (_viewType == ViewType.TicketHistory)
            {
                // Some situations (e.g. switching back from search view) may skip the usual ticket handling, so we should
                // double-check here to be sure that messages are marked as read.
                _AnalyseMarkMessagesRead();
            }
        }

        private static readonly TimeSpan _sendNoteTimeout = TimeSpan.FromSeconds(10.0);
        /// <summary>
        /// Static, so every instance of this view model reports through one tracker built once from
        /// `DesktopAnalytics.Tracker`.
        /// </summary>
        private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread();

        #region IMessagePatientStateCallbacks

        private void _OpenTemplateBrowser(IMessageTemplateSelectorComposeViewModel templateBrowser)
        {
            TemplateBrowser = templateBrowser;
        }

        private void _CloseTemplateBrowser()
        {
            TemplateBrowser = null;
        }

        #endregion
        /// <summary>
        /// Builds the four pane buttons, all given the same `_showInteractionsPane` value. The
        /// reply, note and assign commands go through `_SetSelectedConversationPaneButton` with
        /// `userAction` true, so each click restyles the pane and starts that action's timer.
        /// </summary>
        private (ButtonWithHighlightViewModel replyToPatientButton, ButtonWithHighlightViewModel addNoteButton, ButtonWithHighlightViewModel assignButton, ButtonWithHighlightViewModel referToPharmacyButton)
            _CreateConversationPaneButtons()
        {
            const string replyToPatientText = "Reply to patient";
            var replyToPatientButton = new ButtonWithHighlightViewModel(
                new AsyncRelayCommand(
                    () =>
                    {
                        // The pane is selected before the message view model is created, so the
                        // highlight and the timer change at once, even while the returned task is
                        // still running.
                        _SetSelectedConversationPaneButton(ConversationActionType.ReplyToPatient, true);
                        return _CreateAndDisplayMessagePatientViewModel();
                    }),
                _showInteractionsPane,
                replyToPatientText
            )
            {
                // These starting colours match the active reply styling set in
                // `_SetSelectedConversationPaneButton` (Blue 5 background, Blue 50 border). The
                // note and assign buttons start with the inactive White and Silver styling.
                Background = BrushesHelper.Blue.Intensity5,
                HighlightedBackground = BrushesHelper.Blue.Intensity10,
                Border = BrushesHelper.Blue.Intensity50,
                MouseOverBorder = BrushesHelper.Blue.Intensity50,
                Foreground = BrushesHelper.GreyScale.Night,
                ImageSource = ReplyIcon,
                IsNewBadgeVisible = false
            };

            const string addNoteText = "Add note";
            var addNoteButton = new ButtonWithHighlightViewModel(
                new RelayCommand(
                    () =>
                    {
                        _SetSelectedConversationPaneButton(ConversationActionType.AddNote, true);
                    }),
                _showInteractionsPane,
                addNoteText
            )
            {
                Background = BrushesHelper.GreyScale.White,
                HighlightedBackground = BrushesHelper.Orange.Intensity10,
                Border = BrushesHelper.GreyScale.Silver,
                MouseOverBorder = BrushesHelper.Orange.Intensity50,
                Foreground = BrushesHelper.GreyScale.Night,
                ImageSource = AddNoteIcon
            };

            const string assignText = "Assign";
            var assignButton = new ButtonWithHighlightViewModel(
                new RelayCommand(
                    () =>
                    {
                        _SetSelectedConversationPaneButton(ConversationActionType.Assign, true);
                    }),
                _showInteractionsPane,
                assignText
            )
            {
                Background = BrushesHelper.GreyScale.White,
                HighlightedBackground = BrushesHelper.Orange.Intensity10,
                Border = BrushesHelper.GreyScale.Silver,
                MouseOverBorder = BrushesHelper.Orange.Intensity50,
                Foreground = BrushesHelper.GreyScale.Night,
                ImageSource = AssignIcon
            };
            // This is the only button whose command never calls
            // `_SetSelectedConversationPaneButton`, so it leaves the pane selection and the action
            // timers untouched.
            const string referToPharmacyText = "Refer to Pharmacy";
            var referToPharmacyBotton = new ButtonWithHighlightViewModel(
                new RelayCommand(
                    () =>
                    {
                        _OpenSolvelinWindow();
                    }),
                _showInteractionsPane,
                referToPharmacyText,
                null,
                referToPharmacyText
            )
            {
                Background = BrushesHelper.GreyScale.White,
                HighlightedBackground = BrushesHelper.Blue.Intensity10,
                Border = BrushesHelper.GreyScale.Silver,
                MouseOverBorder = BrushesHelper.Blue.Intensity50,
                Foreground = BrushesHelper.GreyScale.Night,
                ImageSource = ShareIcon,
                IsNewBadgeVisible = false,
            };

            return (replyToPatientButton, addNoteButton, assignButton, referToPharmacyBotton);
        }

        /// <summary>
        /// Records the click, then tries to pull triage answers from the latest ticket's first
        /// patient-initiated item. Exactly one of the two `_fnOpenSolvelinWindow` arguments is
        /// non-null: either the details with no use case, or `UseCase.LaunchFromMessaging` with no
        /// details.
        /// </summary>
        private void _OpenSolvelinWindow()
        {
            // The tracking call and the triage lookup below both tolerate a null latest ticket.
            _tracker.TrackClickedReferToPharmacyButton(_latestTicket?.Identity.GetConversationIdentity());

            // The filter is fixed to request types starting with "Medical" and to section 0. For
            // example, a "Medical…" message with answers in sections 0 and 1 passes on only the
            // section 0 answers. A message of another type, or no message at all, gives null and
            // takes the fallback branch.
            var triageDetails = _FilterAndMapTriageDetails(
                _latestTicket?.Items.OfType<PatientThreadPatientInitiated>().FirstOrDefault()
                ?.Message,
                "Medical",
                0);
            // A matching message with no section 0 answers still produces a wrapper with an empty
            // `Details` array, so it lands in this branch rather than the fallback.
            if (triageDetails != null)
            {
                _fnOpenSolvelinWindow.Invoke(null, triageDetails);
            }
            else
            {
                _fnOpenSolvelinWindow.Invoke(UseCase.LaunchFromMessaging, null);
            }
        }
        /// <summary>
        /// Returns null when there is no message or its `RequestType` doesn't start with the
        /// prefix. Otherwise it maps each response's display question and answer in their original
        /// order. A null `section` keeps every response.
        /// </summary>
        private static PatientTriageRequestDetailsWrapper? _FilterAndMapTriageDetails(
            PatientThreadContentPatientInitiated? message,
            string? requestTypePrefix = null,
            int? section = null)
        {
            if (
                message == null
                || !message.RequestType.StartsWith(requestTypePrefix)
            )
            {
                return null;
            }
            return new PatientTriageRequestDetailsWrapper
            {
                Details = message.Responses
                    .Where(r =>
                        section.HasValue ? r.Display.Section == section : true)
                    .Select(r =>
                        new PatientTriageRequestDetails(r.Display.Question, r.Display.Answer))
                    .ToImmutableArray(),
            };
        }

        #region ConversationPane

        /// <summary>
        /// Re-applies the current selection against the actions now allowed, with `userAction`
        /// false so no timer or event fires. A selected reply that is no longer allowed falls back
        /// to note when notes are allowed. Any other disallowed selection collapses: for example,
        /// Assign selected with `(true, true, false)` ends as Collapsed.
        /// </summary>
        private void _SelectConversationPane((bool reply, bool note, bool assign) conversationActions)
        {
            if (IsReplyToPatientButtonClicked && conversationActions.reply)
            {
                _SetSelectedConversationPaneButton(ConversationActionType.ReplyToPatient, false);
            }
            else if (IsReplyToPatientButtonClicked && !conversationActions.reply && conversationActions.note)
            {
                _SetSelectedConversationPaneButton(ConversationActionType.AddNote, false);
            }
            else if (IsAddNoteButtonClicked && conversationActions.note)
            {
                _SetSelectedConversationPaneButton(ConversationActionType.AddNote, false);
            }
            else if (IsAssignButtonClicked && conversationActions.assign)
            {
                _SetSelectedConversationPaneButton(ConversationActionType.Assign, false);
            }
            else
            {
                _SetSelectedConversationPaneButton(ConversationActionType.Collapsed, false);
            }
        }

        /// <summary>
        /// One enum field is the source of truth. The four `Is...Clicked` properties and
        /// `ConversationPaneButtonsMargin` are re-raised so bindings recompute from it, and each
        /// button is painted active or inactive to match.
        /// </summary>
        private void _SetSelectedConversationPaneButton(ConversationActionType conversationActionType, bool userAction)
        {
            _conversationViewToDisplay = conversationActionType;

            OnPropertyChanged(nameof(IsReplyToPatientButtonClicked));
            OnPropertyChanged(nameof(IsAddNoteButtonClicked));
            OnPropertyChanged(nameof(IsAssignButtonClicked));
            OnPropertyChanged(nameof(IsReplyToPatientOrSendBookingButtonClicked));
            // The active reply button uses blue, while active note and assign use orange. Every
            // inactive button goes back to White with a Silver border.
            var isActive = conversationActionType == ConversationActionType.ReplyToPatient;
            _replyToPatientButton.Background = isActive ? BrushesHelper.Blue.Intensity5 : BrushesHelper.GreyScale.White;
            _replyToPatientButton.Border = isActive ? BrushesHelper.Blue.Intensity50 : BrushesHelper.GreyScale.Silver;

            isActive = conversationActionType == ConversationActionType.AddNote;
            _addNoteButton.Background = isActive ? BrushesHelper.Orange.Intensity5 : BrushesHelper.GreyScale.White;
            _addNoteButton.Border = isActive ? BrushesHelper.Orange.Intensity50 : BrushesHelper.GreyScale.Silver;

            isActive = conversationActionType == ConversationActionType.Assign;
            _assignButton.Background = isActive ? BrushesHelper.Orange.Intensity5 : BrushesHelper.GreyScale.White;
            _assignButton.Border = isActive ? BrushesHelper.Orange.Intensity50 : BrushesHelper.GreyScale.Silver;

            OnPropertyChanged(nameof(ConversationPaneButtonsMargin));

            // Programmatic selections skip this step, so only real clicks start a timer or count
            // as a click event.
            if (userAction)
            {
                _TrackConversationPaneButtonClick(conversationActionType);
            }
        }

        /// <summary>
        /// Starts the timer for the chosen action and sends its click event. Only the reply event
        /// carries the conversation identity; note and assign send just the EMR role.
        /// </summary>
        private void _TrackConversationPaneButtonClick(ConversationActionType conversationActionType)
        {
            switch (conversationActionType)
            {
                case ConversationActionType.ReplyToPatient:
                    _ticketActionsStopwatch.StartActionTimer(ConversationActionType.ReplyToPatient);
                    _tracker.TrackClickedConversationPaneReplyToPatient(_latestTicket?.Identity.GetConversationIdentity(), _fnGetEmrRole());
                    break;
                case ConversationActionType.AddNote:
                    _ticketActionsStopwatch.StartActionTimer(ConversationActionType.AddNote);
                    _tracker.TrackClickedConversationPaneAddNote(_fnGetEmrRole());
                    break;
                case ConversationActionType.Assign:
                    _ticketActionsStopwatch.StartActionTimer(ConversationActionType.Assign);
                    _tracker.TrackClickedConversationPaneAssign(_fnGetEmrRole());
                    break;
                // Collapsing the pane is neither timed nor tracked.
                case ConversationActionType.Collapsed:
                    break;
                default:
                    // Any enum value not listed above throws rather than being silently ignored.
                    throw new ArgumentOutOfRangeException(nameof(conversationActionType), conversationActionType, null);
            }
        }

        #endregion

        /// <summary>
        /// Shows an affirmative-only dialog with the given title and a fixed retry message. A
        /// callback returns Canceled for any exception, so the caller gets that result in place of
        /// the error.
        /// </summary>
        private Task<MessageDialogResult> _CreateMessageDialog(string title)
        {
            return _dialogService.CreateMessageDialog(
                title,
                "Please try again in a few minutes.",
                style: MessageDialogStyle.Affirmative,
                onExceptionDefaultResult: (ex) =>
                {
                    return MessageDialogResult.Canceled;
                },
                dialogSettings: new MahApps.Metro.Controls.Dialogs.MetroDialogSettings
                {
                    DialogMessageFontSize = 12,
                });
        }

        /// <summary>
        /// Pairs with the ReplyToPatient timer started in `_TrackConversationPaneButtonClick`. The
        /// duration is read through `GetAndResetActionDurationMs`, and a null result skips the
        /// event entirely.
        /// </summary>
        private void _TrackSmsSent()
        {
            var actionDurationMs = _ticketActionsStopwatch.GetAndResetActionDurationMs();
            if (actionDurationMs != null)
            {
                var conversationId = _latestTicket?.Identity.GetConversationId();
                _tracker.TrackAddedReplyToPatient(_fnGetEmrRole(), actionDurationMs.Value, conversationId);
            }
        }

        /// <summary>
        /// Routes to the done or reopen click event with the same ticket data. Only the done event
        /// receives `hasEverBeenShared`.
        /// </summary>
        private void _TrackDoneReopenButtonClick(
            bool isMarkingDone,
            ConversationIdentity identity,
            string? ticketDescription,
            string? conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool? hasEverBeenShared)
        {
            if (isMarkingDone)
            {
                _tracker.TrackDoneButtonClick(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow,
                    hasEverBeenShared);
            }
            else
            {
                _tracker.TrackReopenButtonClick(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow);
            }
        }

        /// <summary>
        /// Sends the done or reopen response event. The latency is `uiRenderedAt - startedActionAt`
        /// in milliseconds: for example, 1.25 s between action and render reports 1250.
        /// </summary>
        private void _TrackDoneReopenButtonResponse(
            bool isMarkingDone,
            ConversationIdentity identity,
            string? ticketDescription,
            string? conversationRequestType,
            bool hasError,
            DateTimeOffset startedActionAt,
            DateTimeOffset? conversationStartedAt,
            DateTimeOffset uiRenderedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool? hasEverBeenShared)
        {
            // Whole minutes from conversation start to the action, or null when the start is
            // unknown. The cast truncates, so 10:00 to 11:30:55 gives 90, and a start later than
            // the action gives a negative number.
            var timeConversationToCloseMinutes = conversationStartedAt != null
                ? (int?)(startedActionAt - conversationStartedAt)?.TotalMinutes
                : null;

            if (isMarkingDone)
            {
                _tracker.TrackDoneButtonResponse(
                    identity,
                    ticketDescription,
                    conversationRequestType,
                    hasError,
                    conversationStartedAt,
                    (uiRenderedAt - startedActionAt).TotalMilliseconds,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow,
                    hasEverBeenShared,
                    timeConversationToCloseMinutes,
                    AnalyticPropertyValue.AppOrigin.AppUi);
            }
            else
            {
                _tracker.TrackReopenButtonResponse(
                    identity,
                    ticketDescription,
                    conversationRequestType,
                    hasError,
                    conversationStartedAt,
                    (uiRenderedAt - startedActionAt).TotalMilliseconds,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow,
                    timeConversationToCloseMinutes,
                    AnalyticPropertyValue.AppOrigin.AppUi);
            }
        }

        /// <summary>
        /// Chooses the urgent or non-urgent click event. Both receive identical arguments.
        /// </summary>
        private void _TrackUrgentButtonClick(
            bool isMarkingUrgent,
            ConversationIdentity identity,
            string? ticketDescription,
            string? conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
        {
            if (isMarkingUrgent)
            {
                _tracker.TrackUrgentButtonClick(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound, isReceptionFlow);
            }
            else
            {
                _tracker.TrackNonUrgentButtonClick(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow);
            }
        }

        /// <summary>
        /// Like the done/reopen response, but without a minutes-to-close value. Latency is again
        /// the render time minus the action start, in milliseconds.
        /// </summary>
        private void _TrackUrgentButtonResponse(
            bool isMarkingUrgent,
            ConversationIdentity identity,
            string? ticketDescription,
            string? conversationRequestType,
            DateTimeOffset startedActionAt,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool hasError,
            DateTimeOffset uiRenderedAt)
        {
            if (isMarkingUrgent)
            {
                _tracker.TrackUrgentButtonResponse(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow,
                    hasError,
                    (uiRenderedAt - startedActionAt).TotalMilliseconds);
            }
            else
            {
                _tracker.TrackNonUrgentButtonResponse(identity,
                    ticketDescription,
                    conversationRequestType,
                    conversationStartedAt,
                    countItemsInConversation,
                    countPatientMessageOutbound,
                    countPatientMessageInbound,
                    isReceptionFlow,
                    hasError,
                    (uiRenderedAt - startedActionAt).TotalMilliseconds);
            }
        }

        private void _TrackAssignButtonClick(
            ConversationIdentity identity,
            string? ticketDescription,
            TicketAssignee? assignee,
            string? note,
            int? countItemsInConversation,
            int? numberOfAssignments,
            DateTimeOffset? conversationStartedAt)
        {
        }

        /// <summary>
        /// Flattens the assignment result and assignee into analytics fields. User details go out
        /// only when a user was chosen, and group details only when a group was chosen.
        /// </summary>
        private void _TrackAssignButtonResponse(AssignWithNoteState result, ConversationIdentity identity, string? ticketDescription, string? conversationRequestType, TicketAssignee? assignee, string? note, int? countItemsInConversation, int? numberOfAssignments, int? countPatientMessageOutbound, int? countPatientMessageInbound, DateTimeOffset startedActionAt, DateTimeOffset? conversationStartedAt, DateTimeOffset uiRenderedAt, bool? isReceptionFlow)
        {
            // Null when no user was assigned. Otherwise the user's name decides it: "Visitor" when
            // the name ends with "Visitor", and "Resident" for any other name.
            var isUserReceptionist = assignee?.User == null
                ? (string?) null
                : assignee.User.Name.EndsWith("Visitor")
                    ? "Visitor"
                    : "Resident";
            // A user takes precedence over a group. "Unknown" covers a null assignee and an
            // assignee with neither a user nor a group set.
            var assigneeType = assignee?.User != null ? "User" : assignee?.UserGroup != null ? "UserGroup" : "Unknown";
            // `&&` binds tighter than `||`, so Failure always counts as failed, while
            // AssignedButAddNoteFailed counts only when a note was supplied. For example, that
            // state with note "hi" is true, and with a null note it is false.
            var failedToAssign = result == AssignWithNoteState.Failure || note != null && result == AssignWithNoteState.AssignedButAddNoteFailed;
            // Null on success. "AssignFailed" for Failure, and "AddNoteFailed" for the only other
            // failing case, the note step failing after the assignment went through.
            var assignErrorProperty = !failedToAssign
                ? null
                : result == AssignWithNoteState.Failure
                    ? "AssignFailed"
                    : "AddNoteFailed";

            _tracker.TrackAssignButtonResponse(
                identity,
                ticketDescription,
                conversationRequestType,
                failedToAssign,
                assignErrorProperty,
                note != null,
                conversationStartedAt,
                (uiRenderedAt - startedActionAt).TotalMilliseconds,
                assigneeType,
                assignee?.User?.Id,
                isUserReceptionist,
                assignee?.UserGroup?.GroupType.GetDescription(),
                assignee?.UserGroup?.Name.ToTitleCase().RemoveAllWhitespace(),
                assignee?.UserGroup?.Id.ToTitleCase().RemoveAllWhitespace(),
                numberOfAssignments,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                note?.Length,
                countItemsInConversation,
                isReceptionFlow);
        }

        /// <summary>
        /// Every ticket-derived value is null-propagated, so a null ticket still sends the event
        /// with null ticket fields. The counts and reception-flow flag come from the helper methods
        /// either way.
        /// </summary>
        private void _TrackAddTicketLabelButtonClick(
            PatientThreadTicket? latestTicket,
            string? outcome,
            string? otherOutcomeDescription)
        {
            _tracker.TrackAddTicketLabelButtonClick(
                latestTicket != null
                    ? latestTicket.Identity.GetConversationIdentity()
                    : null,
                latestTicket?.GetDescription(),
                latestTicket?.Items.OfType<PatientThreadPatientInitiated>().FirstOrDefault()?.Message.RequestType,
                latestTicket?.GetCreatedDateTime(),
                latestTicket?.Items.Length,
                _GetCountOutboundMessages(),
                _GetCountPatientInboundMessages(),
                _IsReceptionFlow(),
                outcome,
                otherOutcomeDescription);
        }

        /// <summary>
        /// Same payload as the add-label event, plus the outcome that was in place before the edit.
        /// </summary>
        private void _TrackEditTicketLabelButtonClick(
            PatientThreadTicket? latestTicket,
            string? outcome,
            string? otherOutcomeDescription,
            string? previousOutcome)
        {
            _tracker.TrackEditTicketLabelButtonClick(
                latestTicket != null
                    ? latestTicket.Identity.GetConversationIdentity()
                    : null,
                latestTicket?.GetDescription(),
                latestTicket?.Items.OfType<PatientThreadPatientInitiated>().FirstOrDefault()?.Message.RequestType,
                latestTicket?.GetCreatedDateTime(),
                latestTicket?.Items.Length,
                _GetCountOutboundMessages(),
                _GetCountPatientInboundMessages(),
                _IsReceptionFlow(),
                outcome,
                otherOutcomeDescription,
                previousOutcome);
        }

        private static readonly TimeSpan _typingClearSpan = TimeSpan.FromSeconds(2.0);
        private static readonly TimeSpan _patientChangeNotificationSpan = TimeSpan.FromSeconds(6.0);

        #region Active Users

        /// <summary>
        /// Zero viewers gives null, one gives "1 person is viewing", and three give "3 people are
        /// viewing". When `ConversationTypingText` is not empty, the count text is passed through
        /// `_FinishWithFullStop` instead of being returned as is.
        /// </summary>
        private string? _GetActiveUsersText(ImmutableArray<PatientThreadUser> activeUsers)
        {
            var activeUsersText = activeUsers.Length == 0
                ? null
                : activeUsers.Length == 1
                ? $"{activeUsers.Length} person is viewing"
                : $"{activeUsers.Length} people are viewing";

            return ConversationTypingText == ""
                ? activeUsersText
                : _FinishWithFullStop(activeUsersText!);
        }

        /// <summary>
        /// Zero viewers gives null. Otherwise names are joined with ", ", as in "People viewing: A,
        /// B", or "Person viewing: A" for a single user.
        /// </summary>
        private string? _GetActiveUsersTooltipText(ImmutableArray<PatientThreadUser> activeUsers)
        {
            var peopleText = activeUsers.Length == 1 ? "Person" : "People";

            return activeUsers.Length == 0
                ? null
                : $"{peopleText} viewing: {string.Join(", ", activeUsers.Select(user => user.Name))}";
        }
        #endregion

        /// <summary>
        /// The argument is not read. Only `IsTemplateBrowserOpen` is re-raised, so its binding
        /// re-evaluates.
        /// </summary>
        private void _OnTemplateBrowserOpenChanged(IMessageTemplateSelectorComposeViewModel? templateBrowser)
        {
            OnPropertyChangedExplicit(nameof(IsTemplateBrowserOpen));
        }

        private void _OnUnconfirmedMatchPatientDetailsChanged(PatientDetailsViewModel? newDetails)
        {
            // Flag so that UiRule will recalculate the IsUnmatchedAndNoMatchCandidateSelected when the this initialises.
            _unconfirmedMatchPatientDetailsInitialised = true;
            OnPropertyChanged(nameof(IsUnmatchedAndNoMatchCandidateSelected));
            OnPropertyChanged(nameof(HasUnconfirmedMatch));
            // Reads the field, not `newDetails`: Mark Urgent is hidden whenever unconfirmed match
            // details are held.
            MarkUrgentButton.Visible = _unconfirmedMatchPatientDetails == null;
        }

        /// <summary>
        /// The new value is not read. The dependent property is re-raised so its binding
        /// recalculates from current state.
        /// </summary>
        private void _OnChainEclipseModeChanged(bool chainEclipseMode)
        {
            OnPropertyChanged(nameof(CanUseTeamMessagingOrInteractionsPane));
        }
    }
}
