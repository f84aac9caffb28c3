/*
 * Implements the user actions on a patient conversation thread: marking it done or reopening it,
 * assigning it to the default assignee, searching for and confirming a patient match, opening an
 * SMS session, and tearing the thread down. Each action first copies details from _latestTicket
 * and then awaits an injected delegate, so tracking describes the ticket as it was when the user
 * clicked. Results come back as DeferredAnalyticEvent values, which let the caller finish tracking
 * later. _DisposeThread sets isDisposing, and the actions check it after their awaits so that late
 * results are not applied to a torn-down view.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Controllers;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.AutoComplete;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.MessagePatient.Specifics;
using valviRel.UI.Shared;
using MahApps.Metro.Controls.Dialogs;
using Serilog;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
    {
        public async Task<DeferredAnalyticEvent> MarkDoneOrReopen()
        {
            // Both urgency flags are cleared before the button state is refreshed, which disables
            // the urgent and non-urgent toggles while the done state is changing.
            PatientThreadTicketActions actions = _GetActionsForThreadView();
            actions.CanMarkUrgent = false;
            actions.CanMarkNonUrgent = false;
            _SetMarkUrgentButtonStateOnChange(actions);

            var conversationIdentity = _latestTicket?.Identity.GetConversationIdentity();
            var description = _latestTicket?.GetDescription();
            var createdAt = _latestTicket?.GetCreatedDateTime();
            var countItemsInConversation = _latestTicket?.Items.Length;
            // No item of this version's threads records an internal share: a loaded ticket was never shared.
            bool? hasEverBeenShared = _latestTicket != null ? false : (bool?)null;
            var conversationRequestType =
                _latestTicket?.Items
                    .OfType<PatientThreadPatientInitiated>()
                    .FirstOrDefault()
                    ?.Message.RequestType;
            var countPatientMessageOutbound = _GetCountOutboundMessages();
            var countPatientMessageInbound = _GetCountPatientInboundMessages();
            var isReceptionFlow = _IsReceptionFlow();

            // The click is tracked before the call. actions.CanMarkDone is true for a mark-done
            // click and false for a reopen click, and the same flag is passed to
            // fnChangeDoneState.
            _TrackDoneReopenButtonClick(actions.CanMarkDone, conversationIdentity, description,
                conversationRequestType, createdAt, countItemsInConversation, countPatientMessageOutbound,
                countPatientMessageInbound, isReceptionFlow, hasEverBeenShared);

            var result = await fnChangeDoneState(actions.CanMarkDone);

            // Actions are recomputed after the await because the done state may have changed, and
            // the urgent buttons must follow the new state.
            PatientThreadTicketActions newActions = _GetActionsForThreadView();
            _SetMarkUrgentButtonStateOnChange(newActions);

            // Only a result whose isDone flag is set yields an analytic event; otherwise Empty is
            // returned and no response is tracked. Failure is passed on as !result.Success and the
            // result's timestamp as the action's start time.
            return result.Result.isDone
                ? DeferredAnalyticEvent.Create(x => _TrackDoneReopenButtonResponse(actions.CanMarkDone,
                    conversationIdentity, description, conversationRequestType,
                    !result.Success, result.Result.timestamp, createdAt, x, countItemsInConversation,
                    countPatientMessageOutbound, countPatientMessageInbound, isReceptionFlow, hasEverBeenShared))
                : DeferredAnalyticEvent.Empty;
        }

        public async Task<DeferredAnalyticEvent> AssignToMe()
        {
            // The start time is taken before anything else so that response tracking covers the
            // whole round trip from the click.
            var startedActionAt = DateTimeOffset.UtcNow;

            // The assignee is the default item of the latest assignee list, not one the user
            // picked.
            var assignee = _latestAssignees.LatestValue.defaultItem;
            var ticketAssignee = _BuildAssigneeFromTagItem(assignee);
            // Reading the stopwatch also resets it, so each assignment reports the time since the
            // previous ticket action.
            var actionDurationMs = _ticketActionsStopwatch.GetAndResetActionDurationMs();

            AssignWithNoteState result;
            var conversationIdentity = _latestTicket?.Identity.GetConversationIdentity();
            var description = _latestTicket?.GetDescription();
            var createdAt = _latestTicket?.GetCreatedDateTime();
            var countItemsInConversation = _latestTicket?.Items.Length;
            // Text made only of whitespace counts as no note. For example, "  " sends null and no
            // note is attempted.
            var note = StringExtensions.IsNullEmptyOrWhiteSpace(ConversationPaneAssignText) ? null : ConversationPaneAssignText;
            // Counts the assignment state-change events already in the thread. The value is null
            // when no ticket is loaded.
            var numberOfAssignments = _latestTicket?.Items.OfType<PatientThreadStateChange>().Count(y => y.Message.Event == PatientThreadContentStateChange.EventType.Assignment);
            var conversationRequestType = _GetConversationRequestType();
            var countPatientMessageOutbound = _GetCountOutboundMessages();
            var countPatientMessageInbound = _GetCountPatientInboundMessages();
            // A patient assignee is recognised only by a display name ending in "(Visitor)". A
            // missing user gives false.
            var isAssigneePatient = ticketAssignee?.User?.Name.EndsWith("(Visitor)") ?? false;
            var isReceptionFlow = _IsReceptionFlow();

            _TrackAssignment(countItemsInConversation, countPatientMessageOutbound,
                countPatientMessageInbound, ticketAssignee, isAssigneePatient, actionDurationMs,
                conversationIdentity, description, conversationRequestType, note, numberOfAssignments, createdAt);

            result = await _fnOnChangeAssigneeWithNote(assignee, note);

            var analyticEvent = DeferredAnalyticEvent.Create(x => _TrackAssignButtonResponse(
                result, conversationIdentity, description, conversationRequestType, ticketAssignee, note,
                countItemsInConversation, numberOfAssignments, countPatientMessageOutbound, countPatientMessageInbound,
                startedActionAt, createdAt, x, isReceptionFlow));

            // On Failure, or when a given note could not be added, the response event is pushed to
            // subjectAnalyticsEvent at once, a dialog is shown and Empty is returned, so the
            // caller does not track it twice. In the other cases the deferred event is handed
            // back.
            switch (result)
            {
                case AssignWithNoteState.Failure:
                    subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                    await _CreateMessageDialog(
                        "Oops! We were unable to assign this conversation.");
                    return DeferredAnalyticEvent.Empty;
                // When note is null, this state cannot mean that a note was lost, so it is handled
                // like Success.
                case AssignWithNoteState.AssignedButAddNoteFailed:
                    if (note != null)
                    {
                        subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                        await _CreateMessageDialog(
                            "Oops! The conversation has been assigned but we were unable to add a note.");
                        return DeferredAnalyticEvent.Empty;
                    }

                    return analyticEvent;
                case AssignWithNoteState.Success:
                    return analyticEvent;
            }

            // Reached only for a state value other than the three handled above.
            throw new ArgumentOutOfRangeException();
        }

        public async Task MatchPatient()
        {
            TicketIdentity ticketIdentity = _latestTicket?.Identity;

            // An existing unconfirmed match makes this click a change of match rather than a fresh
            // search, and that decides which tracker event is sent.
            bool hasExistingUnconfirmedMatch = HasUnconfirmedMatch;
            if (hasExistingUnconfirmedMatch)
            {
                _tracker.TrackPatientMatchChange(ticketIdentity.GetConversationIdentity());
            }
            else
            {
                _tracker.TrackClickedPatientMatchSearch(ticketIdentity.GetConversationIdentity());
            }

            var result = await fnMatchPatient();

            // The search result is applied only while the thread is still alive. A null result
            // leaves the current unconfirmed match in place.
            if (!isDisposing.Item && result != null)
            {
                UnconfirmedMatchPatientDetails =
                    new PatientDetailsViewModel(result.PatientInfo, true, true);
            }
        }

        /// <summary>
        /// Confirms the pending match. Tracking happens first, even when nothing is pending. If
        /// there is no pending match, false is returned without calling fnConfirmMatchPatient.
        /// </summary>
        private async Task<bool> _ConfirmMatchPatient()
        {
            _tracker.TrackPatientMatchConfirm(identity.TicketIdentity.GetConversationIdentity());

            if (UnconfirmedMatchPatientDetails == null)
            {
                Log.Warning("ConfirmMatchPatient: UnconfirmedMatchPatientDetails is null");
                return false;
            }

            return await fnConfirmMatchPatient(UnconfirmedMatchPatientDetails.PatientInfo);
        }

        public async Task<MessagePatientViewModel> OpenSmsSession()
        {
            PatientSessionKey patientSessionKey;

            patientSessionKey = await fnCreateSmsSession();

            // Null is returned when the thread was disposed during the await or when no session
            // key came back. Otherwise the message view model receives the ticket along with the
            // tracking and template browser callbacks.
            return !isDisposing.Item
                   && patientSessionKey != null
                ? fnCreateMessagePatientViewModel(
                    patientSessionKey,
                    _latestTicket,
                    fnCreateSelectAssigneeViewModel,
                    _TrackSmsSent,
                    _OpenTemplateBrowser,
                    _CloseTemplateBrowser)
                : null;
        }

        private void _DisposeThread()
        {
            // Set first so that any awaited action still running sees the thread as disposing and
            // drops its result.
            isDisposing.Item = true;
            subInitialMessagePatient.Dispose();
            _SetMessagePatientState(null, false);

            // The internal-note draft is saved when it is empty, when no initial state was
            // recorded, or when it differs from the initial state. Text that is unchanged from the
            // initial state is not saved again.
            var sections = CurrentTextForInternalNotes.GetSegments();
            if (sections.IsEmpty || !_initialSetState.HasValue || !SectionExtensions.SectionsAreSame(sections, _initialSetState.Value))
            {
                fnSaveDraft(_MapSectionsToSegments(sections));
            }

            onDisposeHandleSmsAndClearPatientMatchedSubscription();
            // The lazy display subscription is disposed only if it was ever created, so disposal
            // does not force it into existence.
            LazyHelper.IfCreatedDo(_lazySubThreadSelectDisplay, x => x.Dispose());

            subMessages.Dispose();
            subAllUsers.Dispose();
            subTyping.Dispose();
            subThreadActiveUsers.Dispose();
            subPatientIsCurrent.Dispose();
            subBehaviourChange.Dispose();
            _latestAssignees.Dispose();
            AssignedTo.Dispose();
            AssignedToConversationPane.Dispose();
            _subjectMarkRead.Dispose();
            subMarkRead.Dispose();
            // The pre-message and post-message update collections are cleared rather than
            // disposed.
            _preMessageUpdate.Clear();
            _postMessageUpdate.Clear();
            Toast.Dispose();
        }

    }
}
