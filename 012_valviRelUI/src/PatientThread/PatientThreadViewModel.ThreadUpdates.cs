/*
 * Turns thread items and ticket state into what the patient thread view shows. _BuildDisplayItems
 * joins the latest thread items with an optional shadow note and keeps only the newest ones,
 * reaching back far enough to include the first unread note. It maps them to item view models and
 * decides whether the outcome picker appears. _OnNextNotes publishes those items to Items and
 * recomputes the ticket-dependent buttons, the assignee and the "get more" flag, running the
 * _preMessageUpdate callbacks before the assignment and the _postMessageUpdate callbacks after it.
 * Active-thread updates are handled on the Dispatcher scheduler, and mark-read requests run on the
 * ThreadPool scheduler.
 */
using valviRel.ServiceLayer.ConversationPatient;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Repository;
using valviRel.UI.Shared;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Extensions;
using valviRel.Shared.Communications;
using valviRel.UI.Chain;
using valviRel.UI.Chain.PatientThread;
using valviRel.UI.ConversationPatient;
using valviRel.UI.Extensions;
using valviRel.UI.Security;
using valviRel.UI.Shared.Factories;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IPatientThreadActionsViewModel
    {
        #region  Thread Observables
        /// <summary>
        /// If either argument is null, returns EmptyDisposable.Instance and nothing is observed;
        /// otherwise _OnNextActiveThread runs for each ActiveThread on the provider's Dispatcher
        /// scheduler.
        /// </summary>
        private IDisposable _CreateThreadActiveUsersObservable(IDesktopSchedulerProvider schedulerProvider, IObservable<ActiveThread> obsActiveThreads)
        {
            if (schedulerProvider == null || obsActiveThreads == null)
            {
                return EmptyDisposable.Instance;
            }
            return obsActiveThreads.ObserveOn(schedulerProvider.Dispatcher)
                                   .Subscribe(_OnNextActiveThread);
        }

        #endregion

        #region Mark As Read

        /// <summary>
        /// Strips one trailing full stop: "Sent." becomes "Sent", "Sent.." becomes "Sent.", and an
        /// empty string comes back unchanged because LastOrDefault gives '\0'.
        /// </summary>
        private string _RemoveFinalFullStop(string text) => text == null ? null : text.LastOrDefault() == '.' ? text.Remove(text.Length - 1, 1) : text;

        /// <summary>
        /// Adds a full stop unless one is already last: "Sent" becomes "Sent.", while an empty
        /// string becomes "." because '\0' is not '.'.
        /// </summary>
        private string _FinishWithFullStop(string text) => text == null ? null : text.LastOrDefault() != '.' ? $"{text}." : text;

        /// <summary>
        /// Each emission of _subjectMarkRead runs the body on the ThreadPool scheduler; with no
        /// fnMarkAsRead, nothing is subscribed.
        /// </summary>
        private IDisposable _CreateMarkReadSubscription(ISchedulerProvider schedulerProvider,
                                                        Func<ImmutableArray<IPatientThreadActionableNote>, Task> fnMarkAsRead) =>
            fnMarkAsRead == null
                ? Disposable.Empty
                : _subjectMarkRead.SafeObservable().SubscribeAsync(schedulerProvider.ThreadPool, async _ =>
                {
                    // Nothing is marked read while the patient-message view is showing.
                    if (ShowMessagePatientViewModel)
                        return;

                    // State changes are included even when they cannot be marked read; items with
                    // no SourceNote are dropped.
                    var unreadItems = _items.Where(x => x.CanBeMarkedAsRead || x.IsStateChange)
                        .Select(x => x.SourceNote).FilterNotNullImmutableArray();

                    // fnMarkAsRead is never called with an empty array.
                    if (unreadItems.IsEmpty) return;

                    await fnMarkAsRead(unreadItems);
                });
        #endregion

        #region Build Display Items

        private ImmutableArray<ThreadItemViewModel> _BuildDisplayItems(PatientThreadNote shadowItem,
                                                                       bool isFirstYield)
        {
            var threadItems = _LatestThreadItems();
            // The shadow note, when given, is appended after every real item.
            var actualItems = shadowItem == null ? threadItems : threadItems.Add(shadowItem);

            // The new-message line is judged on the full list including the shadow note, before
            // _GetLimitedMessagesToDraw cuts it down.
            _EvaluateNewMessageLine(actualItems, isFirstYield);

            var messagesToDraw = _GetLimitedMessagesToDraw(actualItems);

            // Built lazily and thread-safely, so the TicketDone scan runs only if
            // _BuildMessagesToDraw or the outcome check reads Value.
            var finishedStateChanges = LazyHelper.Create(() =>
                actualItems.Where(x => x.Type == PatientThreadContentType.TicketEvent)
                    .OfType<PatientThreadStateChange>()
                    .FilterToImmutableArray(x => x.Message.Event == PatientThreadContentStateChange.EventType.TicketDone),
                isThreadSafe: true);

            var messagesToDrawAsThreadItemViewModel = _BuildMessagesToDraw(messagesToDraw, _mapPreviousDisplayItems,
                finishedStateChanges);

            
            // The outcome picker shows only when recording is enabled, the ticket is done and no
            // TicketDone state change is among the items; a null ticket gives false.
            var showOutcomeTemplates =
                _isOutcomeRecordingEnabled && _latestTicket?.IsTicketDone == true &&
                finishedStateChanges.Value.IsEmpty;

            ShowSelectOutcomeTemplate = showOutcomeTemplates;

            // With a shadow note pending, the spinner goes on the last drawn item, but only if
            // that item can be marked read.
            if (shadowItem != null
                && messagesToDrawAsThreadItemViewModel.Any()
                && messagesToDrawAsThreadItemViewModel.Last().CanBeMarkedAsRead)
            {
                messagesToDrawAsThreadItemViewModel.Last().ShowNoteSpinner = true;
            }

            return messagesToDrawAsThreadItemViewModel;
        }
        #endregion

        #region On Next
        private void _OnNextNotes(ImmutableArray<ThreadItemViewModel> items)
        {
            // A null ticket counts as closed, which turns off team messaging and assignment
            // changes.
            var ticketOpenForModifications = _latestTicket?.ConsiderOpenForModifications() ?? false;
            CanUseTeamMessaging = _isTeamMessagingEnabledInCurrentView && ticketOpenForModifications;
            CanChangeAssignment = ticketOpenForModifications && !_showInteractionsPane;
            ShowViewSwitcherPatientMessagingOpen = (_isTeamMessagingEnabledInCurrentView || !Identity.IsLocal) && !_showInteractionsPane;
            ConversationTypingText = "";

            // A null ticket gives false here, since null == false is false, so nothing shows as
            // loading.
            AreItemsLoading = _latestTicket?.IsTicketFullyLoaded == false;
            var ticketActions = _GetActionsForThreadView();
            
            ChangeDone.Visible = true;
            ChangeDone.Enabled = ticketActions.CanMarkDone || ticketActions.CanReOpen;
            // The same button reads "Re-open" whenever re-opening is allowed, otherwise "Done".
            ChangeDone.Text = ticketActions.CanReOpen ? "Re-open" : "Done";
            if (_latestTicket?.IsTicketDone == true)
            {
                UnconfirmedMatchPatientDetails = null;
            }

            var matchableMobileNumberByPractice = _latestTicket?.GetSuggestedMatch();
            // A suggested (not yet verified) match comes from the patient's mobile number.
            MobileNumberIsNotVerified = matchableMobileNumberByPractice?.Matched ?? false;
            
            if (!_unconfirmedMatchPatientDetailsInitialised && 
                PatientIdentity.IsUnmatched() && 
                matchableMobileNumberByPractice != null)
            {
                UnconfirmedMatchPatientDetails = new PatientDetailsViewModel(
                    matchableMobileNumberByPractice.Value.Patient,
                    true, true);
            }
           
            _SetMarkUrgentButtonStateOnChange(ticketActions);
            var actions = _latestTicket?.TicketMatchingActions(PatientIdentity)
                              ?? (addPatient: false, changePatient: false);
            // The unmatch button is visible when adding or changing the patient is allowed, but
            // enabled only for changing, so an add-only case shows it disabled.
            UnmatchPatientFromTicketButton.Visible = (EnableTicketActionsInCurrentView && (actions.changePatient || actions.addPatient));
            UnmatchPatientFromTicketButton.Enabled = (EnableTicketActionsInCurrentView && (actions.changePatient));

            // Without a ticket, replying and assignment are off and adding a note follows only the
            // team-messaging setting.
            var conversationActions = _latestTicket?.ConversationActions(PatientIdentity) is { } ticketActionsForPatient
                ? (canReplyToPatient: ticketActionsForPatient.reactionsEnabled, canAddNote: ticketActionsForPatient.preTagUrgentNormalEnabled,
                    canChangeAssignment: ticketActionsForPatient.preTagSpecialtiesEnabled)
                : (canReplyToPatient: false, canAddNote: _isTeamMessagingEnabledInCurrentView,
                    canChangeAssignment: false);
            _replyToPatientButton.Enabled = conversationActions.canReplyToPatient;
            _addNoteButton.Enabled = conversationActions.canAddNote;
            _assignButton.Enabled = conversationActions.canChangeAssignment;
            
                _SelectConversationPane(conversationActions);

            // A null ticket leaves both IsDone and IsUrgent false.
            IsDone = _latestTicket?.IsTicketDone ?? default;
            IsUrgent = _latestTicket?.IsTicketUrgent ?? default;

            _OnNextNoteHandleAssignee(_latestTicket?.Assignee);

            _AnalyseShowGetMoreMessages();

            // Pre-update callbacks run before Items changes and post-update callbacks after it, so
            // they see the old and the new list respectively.
            _preMessageUpdate.ForEach(act => act.Invoke());
            ShowNoNotesWatermark = !_areItemsLoading && items.Length == 0;
            Items = items;

            var lastItem = _LatestThreadItems().LastOrDefault()?.UniqueId;
            // True once the newest thread item is no longer the note this user just sent; the
            // stored id is then cleared, so the flag is raised once per sent note.
            var isCurrentUserJustSentMessageRefresh = _justSentLastNoteId != null && _justSentLastNoteId != lastItem;
            if (isCurrentUserJustSentMessageRefresh) _justSentLastNoteId = null;

            // Unread is judged per source note by _fnIsNoteUnreadForContext; items without a
            // SourceNote never count.
            var unreadItems = items.FilterToImmutableArray(x => x.SourceNote != null && _fnIsNoteUnreadForContext(x.SourceNote));
            
            _postMessageUpdate.ForEach(del => del.Invoke(isCurrentUserJustSentMessageRefresh, unreadItems));

            _AnalyseMarkMessagesRead();
        }

        /// <summary>
        /// This method modifies the following view properties:
        /// 1. Mark Urgent/Mark Not Urgent button
        /// <seealso cref="MarkUrgentButton"/>
        /// </summary>
        /// <param name="actions"></param>
        private void _SetMarkUrgentButtonStateOnChange(PatientThreadTicketActions actions)
        {
            // Visible also needs Mark Done to be possible and no unconfirmed patient match, while
            // Enabled only needs either urgency change.
            MarkUrgentButton.Visible = EnableTicketActionsInCurrentView &&
                                       (actions.CanMarkUrgent || actions.CanMarkNonUrgent) && actions.CanMarkDone &&
                                       !HasUnconfirmedMatch;
            MarkUrgentButton.Enabled = actions.CanMarkUrgent || actions.CanMarkNonUrgent;
            // The text says "Mark urgent" when CanMarkUrgent holds, otherwise "Mark not urgent".
            MarkUrgentButton.Text = actions.CanMarkUrgent ? "Mark urgent" : "Mark not urgent";
        }

        private void _OnNextNoteHandleAssignee(TicketAssignee latest)
        {
            var tag = _FindTagFrom(latest);
            // Passing false only updates the local selection, so syncing from the ticket sends
            // nothing to the server.
            _SelectAssignee(tag, false);
        }

        private void _SelectAssignee(TagItem assignee, bool sendToServer)
        {
            // Only the assignee in the stored tuple is replaced; tag items and florey assignees
            // are kept.
            _latestAssignees.UpdateFromExisting(existing => (existing.tagItems, assignee, existing.floreyAssignees));
            if (sendToServer && assignee != null)
            {
                // The assignee change is sent with a null note.
                _fnOnChangeAssigneeWithNote(assignee, null);
            }
        }
        #endregion

        #region Analyse Show Get 
        private ImmutableArray<PatientThreadItem> _GetLimitedMessagesToDraw(ImmutableArray<PatientThreadItem> allItems)
        {
            var firstMessageNotRead = allItems.SelectWithIndexes().FirstOrDefault(
                x => x.Item is IPatientThreadActionableNote note && _fnIsNoteUnreadForContext(note));
            // Widens the window to reach the first unread note: 100 items, first unread at index
            // 30 and a count of 50 gives max(50, 70) = 70. This method only ever grows the count.
            if (firstMessageNotRead != null)
                _messagesToDrawCount = _messagesToDrawCount.Max(allItems.Length - firstMessageNotRead.Index);

            // Keeps only the newest _messagesToDrawCount items. Example: 120 items with _messagesToDrawCount 50
            // gives the range starting at index 70, so items 70 to 119 are drawn.
            return allItems.Length <= _messagesToDrawCount ? allItems : allItems.GetRange(allItems.Length - _messagesToDrawCount, _messagesToDrawCount).ToImmutableArray();
        }

        private void _AnalyseShowGetMoreMessages()
        {
            var moreMessages = _LatestThreadItems().Length > _messagesToDrawCount;
            // Something is hidden when the view is not scrolled to the bottom or is scrolled to
            // the top.
            var notShowingSome = !_isScrollAtBottom || _isScrollAtTop;

            // The "get more" control shows only when the thread has more items than are drawn and
            // the scroll position leaves some out of view.
            ShowGetMoreNotes = moreMessages && notShowingSome;
        }
        #endregion
    }
}
