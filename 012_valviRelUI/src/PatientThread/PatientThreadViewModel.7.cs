using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Extensions;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
    {
        public async Task<bool> HandleTextBoxInputAction()
        {
            var startedActionAt = DateTimeOffset.UtcNow;

            var tagging = getTaggingViewModel().GetSegments();
            var segments = _MapSectionsToSegments(tagging);
            // An empty note returns false without redrawing, tracking or touching the draft.
            if (segments.IsEmpty)
                return false;

            // With no current user this compares tag ids with null.
            var isCurrentUserTagged = segments.OfType<NoteTagSegment>().Any(x => x.User.Id == _currentUser?.Id);
            var countUserTag = segments.Count(x => x.Type == NoteSegment.SegmentType.User);
            // Request type comes from the first patient-initiated item of the ticket, and is null
            // when there is none.
            var conversationRequestType = (_latestTicket?.Items
                .OfType<PatientThreadPatientInitiated>()
                .FirstOrDefault() as PatientThreadPatientInitiated)
                ?.Message
                .RequestType;
            var redrawMessage = new PatientThreadContentNote(
                _currentUser,
                true,
                segments,
                isCurrentUserTagged,
                ImmutableArray<NoteUserState>.Empty,
                ImmutableArray<NoteUserGroupState>.Empty);
            var note = new PatientThreadNote(Guid.NewGuid().ToString(), DateTimeOffset.Now, redrawMessage);

            // Draws the thread at once with this unsent note appended, so staff see it before the
            // server confirms. On failure, the call with null below removes it again.
            _PerformRedraw(note);

            // Captured before the box is made read-only so the exact draft can be put back if
            // sending fails or times out.
            var previousState = getTaggingViewModel().GetSegments();

            // Locks the input to the sent segments while the send is in flight, so nothing typed
            // meanwhile is lost when the draft is restored.
            setTaggingViewModel(TaggingViewModel.CreateReadonly(tagging));

            var countPatientMessageOutbound = _GetCountOutboundMessages();
            var countPatientMessageInbound = _GetCountPatientInboundMessages();

            _tracker.TrackNoteAddButtonClick(
                conversation: _latestTicket?.Identity.GetConversationIdentity(),
                threadDescription: _latestTicket?.GetDescription(),
                requestType: conversationRequestType,
                conversationStart: _latestTicket?.GetCreatedDateTime(),
                conversationMessageCount: _latestTicket?.Items.Length ?? 0,
                countPatientMessageOutbound: countPatientMessageOutbound,
                countPatientMessageInbound: countPatientMessageInbound,
                isReception: _IsReceptionFlow(),
                withCommunicationTag: countUserTag,
                messageLength: _GetLengthOfTextInNoteSegments(segments),
                context);

            // A timeout yields false, so a slow send takes the same path as a failed one: the
            // pending note is removed and the draft is restored.
            var didSend = await fnSendNote(segments).TimeoutAfter(_sendNoteTimeout, () => false);
            // The response event is deferred until the UI has rendered. Latency is measured from
            // the click, e.g. a click at 0 ms and a render at 850 ms gives latencyInMs 850.
            var analyticEvent = DeferredAnalyticEvent.Create((uiRenderedAt) =>
                    _tracker.TrackNoteAddButtonResponse(
                        conversation: _latestTicket?.Identity.GetConversationIdentity(),
                        threadDescription: _latestTicket?.GetDescription(),
                        requestType: conversationRequestType,
                        conversationStart: _latestTicket?.GetCreatedDateTime(),
                        conversationMessageCount: _latestTicket?.Items.Length ?? 0,
                        countPatientMessageOutbound: countPatientMessageOutbound,
                        countPatientMessageInbound: countPatientMessageInbound,
                        isReception: _IsReceptionFlow(),
                        countUserTag,
                        messageLength: _GetLengthOfTextInNoteSegments(segments),
                        context,
                        latencyInMs: (uiRenderedAt - startedActionAt).TotalMilliseconds,
                        isFailure: !didSend)
                );

            if (didSend)
            {
                this.subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                setTaggingViewModel(_CreateTaggingModelEmpty());
                _fnSaveDraft(ImmutableArray<NoteSegment>.Empty);
            }
            else
            {
                this.subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                // Redraws without the pending note, then restores the tagging state and the saved
                // draft from the captured segments.
                _PerformRedraw(null);
                setTaggingViewModel(_CreateTaggingModelWithState(previousState));
                _fnSaveDraft(_MapSectionsToSegments(previousState));
            }

            return didSend;
        }

        private void _PerformRedraw(PatientThreadNote noteToAdd)
        {
            var drawMsgs = TicketItemsHelpers.AssemblePatientThreadItemsForInitialDraw(this._latestTicket?.Items ?? ImmutableArray<PatientThreadItem>.Empty, noteToAdd)
                .ApplyManualMessageDisplayChanges(ManualVisibilityMap);

            // The visibility changes are applied a second time and the map is then cleared, so a
            // manual unhide takes effect for this redraw only.
            if (ManualVisibilityMap?.Any(x => x.Value == false) ?? false)
            {
                //there are some messages that need to be manually unhidden
                //refreshes the message draw with the new states
                drawMsgs = drawMsgs.ApplyManualMessageDisplayChanges(ManualVisibilityMap);
                ManualVisibilityMap = null;
            }

            // The first drawn item is kept as the oldest loaded item.
            this._oldestItemIdInLoadedThread = drawMsgs.FirstOrDefault()?.ServerId;


            var listPendingNotesGroup = new List<PatientThreadNote>();
            var items = new List<ThreadItemViewModel>();
            var mapPreviousDisplayItems = this.CollectionItems.ToImmutableDictionary(vm => vm.ThreadItemKey, vm => vm);
            // Computed once and shared by the three id sets below, and only if a patient-initiated
            // item is drawn.
            var linkedIdsForVideoNotes = new Lazy<IEnumerable<PatientThreadMessageNoteLink>>(() => drawMsgs.OfType<PatientThreadMessageNoteLink>());

            // Flushes the pending note group. The first note in a group shows its avatar and later
            // ones hide it. The group is then emptied, so calling this with nothing pending adds
            // nothing.
            void CreateNotes()
            {
                for (var i = 0; i < listPendingNotesGroup.Count; i++)
                {
                    var createdViewModel = ThreadItemViewModel.CreateNote(
                        listPendingNotesGroup[i],
                        isHiddenAvatar: i > 0);

                    items.Add(createdViewModel);

                    // once the new note is created, we want to holistically carry over the stupidly complicated state
                    // from the existing note vm, to the new one we have created
                    var oldReadReceipts = mapPreviousDisplayItems.TryGet(createdViewModel.ThreadItemKey)?.ReadReceipts;
                    var newReadReceipts = createdViewModel.ReadReceipts;
                    if (oldReadReceipts != null && newReadReceipts != null
                        && oldReadReceipts.ShowReadReceiptDetails != newReadReceipts.ShowReadReceiptDetails)
                    {
                        newReadReceipts.FlipView();
                    }
                }

                listPendingNotesGroup.Clear();
            }

            IEnumerable<PatientThreadMessageNoteLink> GetVideoCompletionNotes()
                => drawMsgs.OfType<PatientThreadMessageNoteLink>()
                .Where(x => x.LinkType == PatientThreadMessageNoteLink.MessageLinkType.VideoConsultation)
                .Where(x => !x.ShouldHideVideoConsultationNote());

            ImmutableHashSet<string> GetLinkedSmsNoteMessageIds()
                => linkedIdsForVideoNotes.Value
                        .Where(x => x.Message.LinkedMessageType == PatientThreadContentMessageNoteLink.MessageType.Sms)
                        .Select(x => x.Message.LinkedMessageId)
                        .WhereNotNull()
                        .ToImmutableHashSet();

            ImmutableHashSet<string> GetLinkedEmailNoteMessageIds()
                => linkedIdsForVideoNotes.Value
                        .Where(x => x.Message.LinkedMessageType == PatientThreadContentMessageNoteLink.MessageType.Email)
                        .Select(x => x.Message.LinkedMessageId)
                        .WhereNotNull()
                        .ToImmutableHashSet();

            ImmutableHashSet<string> GetLinkedNhsAppNoteMessageIds()
                => linkedIdsForVideoNotes.Value
                        .Where(x => x.Message.LinkedMessageType == PatientThreadContentMessageNoteLink.MessageType.NhsApp)
                        .Select(x => x.Message.LinkedMessageId)
                        .WhereNotNull()
                        .ToImmutableHashSet();

            async Task<bool?> HandleEditTicketLabel(PatientThreadLabelViewModel item) => await _EditTicketLabel(item, _fnAddTicketLabel, _dialogService).ConfigureAwait(false);

            var currentUserLatestNote = drawMsgs
                .OfType<PatientThreadNote>()
                .FirstOrDefault(x => x.Message.IsCurrentUser);

            // The new-message line is shown when any item newer than the last-seen time exists,
            // leaving out the current user's latest note so their own send does not trigger it.
            _newMessageLineData = (_lastSeenTimestamp, drawMsgs.Any(x => x != currentUserLatestNote && x.CreatedDateTimeOffset > _lastSeenTimestamp));

            void AddNewMessagesLineViewModel(DateTimeOffset date, bool showLine)
            {
                // The timestamp only moves forward, because Max keeps the later of the stored and
                // given dates.
                _newMessageLineData = (
                    _newMessageLineData.Item1.Max(date),
                    showLine);
            }

            foreach (var item in drawMsgs)
            {
                switch (item)
                {
                    case PatientThreadLabel label:
                        // A label is added only when no note group is pending. A label that
                        // arrives between grouped notes is not added.
                        if (!listPendingNotesGroup.Any() && ThreadItemViewModel.CreateTicketLabel(label, HandleEditTicketLabel)
                                is { } vmLabel)
                        {
                            items.Add(vmLabel);
                        }

                        break;

                    // Ignored or empty notes add nothing but still end the current group, so notes
                    // on either side of them are not merged.
                    case PatientThreadNote note when _ShouldIgnoreNoteOnDisplay(note) || note.Message.SegmentList.IsEmpty:
                        CreateNotes();
                        break;

                    case PatientThreadNote note:
                        // A note from someone else starts a new group. Notes from the current user
                        // join the pending group, so a group is one note followed by the current
                        // user's notes.
                        if (!note.Message.IsCurrentUser)
                        {
                            CreateNotes();
                        }

                        listPendingNotesGroup.Add(note);

                        break;

                    default:
                        // A new-message marker moves the line's timestamp and forces the line to
                        // show.
                        if (item.Type == PatientThreadContentType.NewMessage)
                        {
                            AddNewMessagesLineViewModel(item.CreatedDateTimeOffset, true);
                        }

                        // Any other item type ends the pending note group before it is added.
                        CreateNotes();

                        if (item is PatientThreadFlorey florey)
                        {
                            items.Add(ThreadItemViewModel.CreateFloreyResult(
                            florey,
                            (a, r) => _fnSoftDeleteAttachment(florey, a, r),
                            _fnOpenFloreyAttachment));
                        }
                        else if (item is PatientThreadPatientInitiated triage)
                        {
                            var (isComplete, triageMessageViewModel, vm) = ThreadItemViewModel.CreateTriageResult(
                                triage,
                                GetLinkedSmsNoteMessageIds(),
                                GetLinkedEmailNoteMessageIds(),
                                GetLinkedNhsAppNoteMessageIds(),
                                filename => _fnOpenTriageAttachment(triage, filename),
                                (filename, reason) => _fnSoftDeleteTriageAttachment(triage, filename, reason),
                                _vtlFileInfectedVm.Value,
                                _analyticsContextTracker,
                                _sessionItemsTracker.InboundChannel,
                                _applicationContext);

                            // The triage message is added only when complete, but its extra view
                            // models are added whenever they are present.
                            if (isComplete)
                            {
                                items.Add(triageMessageViewModel);
                            }

                            if (vm != null)
                            {
                                items.AddRange(vm);
                            }
                        }
                        else
                        {
                            items.Add(ThreadItemViewModel.Create(item));
                        }

                        break;
                }
            }

            // Flushes a group still pending at the end of the thread.
            CreateNotes();

            // True whenever the drawn thread holds any note by the current user.
            var isCurrentUserJustSentMessageRefresh = currentUserLatestNote != null;
            var unreadItems = items.Where(x => x.SourceNote != null && _fnIsNoteUnreadForContext(x.SourceNote)).ToImmutableArray();

            this._PerformPostUpdate(isCurrentUserJustSentMessageRefresh, unreadItems, del => del(isCurrentUserJustSentMessageRefresh, unreadItems));
        }

        private async Task _OnUserChangesAssignee(TagItem assignee, bool sendToServer)
           => await PostChangeAssigneeCollectionAction.Invoke(knownAssignees =>
           {
               var (currentAssignees, currentAssignee, assignees) = knownAssignees;
               // Acts only when the assignee id actually changes. With sendToServer false, only
               // the local lists are updated.
               if ((currentAssignee?.Id).NotEqualsSafe(assignee?.Id))
               {
                   currentAssignee = assignee;
                   if (sendToServer)
                   {
                       _fnOnChangeAssigneeWithNote(currentAssignee, null);
                       _tracker.TrackTicketAssignmentChanged(
                               role: _fnGetEmrRole(),
                               isUser: _BuildAssigneeFromTagItem(assignee) != null
                               && _BuildAssigneeFromTagItem(assignee).User != null,
                               isUserGroup: _BuildAssigneeFromTagItem(assignee) != null
                               && _BuildAssigneeFromTagItem(assignee).UserGroup != null,
                               isClassicTeam: _BuildAssigneeFromTagItem(assignee) != null
                                   && _BuildAssigneeFromTagItem(assignee).UserGroup?.GroupType == PatientThreadUserGroup.UserGroupType.Team,
                               assigneeType: _BuildAssigneeFromTagItem(assignee) != null
                               && _BuildAssigneeFromTagItem(assignee).UserGroup != null
                               ? _BuildAssigneeFromTagItem(assignee).UserGroup.GroupType.GetDescription() : null,
                               atIncorrectTeam: _BuildAssigneeFromTagItem(assignee) != null
                                && _BuildAssigneeFromTagItem(assignee).User != null
                                && _BuildAssigneeFromTagItem(assignee).User.Name.EndsWith("(Visitor)") == true,
                               ticketId: _latestTicket?.Identity.GetConversationId(), conversationName: _BuildAssigneeFromTagItem(assignee) == null ? null : (_BuildAssigneeFromTagItem(assignee).UserGroup?.Name));
                   }
               }

               // The assignee is added to each list only when its id is absent, which keeps ids
               // unique.
               var newCurrentAssignees = currentAssignee != null && currentAssignees.None(x => x.Id.EqualsSafe(currentAssignee.Id))
                    ? currentAssignees.Add(assignee)
                    : currentAssignees;

               var newAssignees = currentAssignee != null && assignees.None(x => x.Id.EqualsSafe(currentAssignee.Id))
                   ? assignees.Add(assignee)
                   : assignees;

               // When the built assignee is null, the comparison gives null, which is not false,
               // so the action is disabled. It is also disabled when the assignee equals the
               // ticket's assignee.
               this.AssignConversation.Enabled = _BuildAssigneeFromTagItem(assignee)?.Equals(_latestTicket?.Assignee) == false;

               // Positional order matters: the first element is the current-assignee list and the
               // last is the full list.
               return (
                   assignees: newCurrentAssignees,
                   currentAssignee,
                   newAssignees);
           }).ConfigureAwait(false);
    }
}
