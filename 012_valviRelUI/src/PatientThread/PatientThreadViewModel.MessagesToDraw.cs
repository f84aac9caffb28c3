/*
 * Turns a ticket's thread items into the ordered row view models that the patient thread draws. It
 * also holds the helpers that work out write-to-record state, note segments, tags and assignees.
 * _BuildMessagesToDraw walks the items once in order, inserting date dividers and a new-message
 * divider, holding consecutive notes back so they are emitted as a group, and building one row per
 * other item through the ThreadItemViewModel factories. Each row's write-to-record state merges
 * the item's own write data with _writeToRecordTracker, keyed by the item's UniqueId. The rest
 * manages the message-patient view model, which is disposed whenever it is replaced, and decides
 * when to signal that messages were read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Services;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Patient;
using valviRel.UI.PatientThread.Services;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.UI.PatientThread
{
    public partial class PatientThreadViewModel : ViewModelBase, IPatientThreadViewModel, IPatientThreadItemsViewModel, IDisposable, IPatientThreadActionsViewModel
    {
        /// <summary>
        /// Output keeps the input order, with dividers inserted between items; each row depends
        /// only on its own item, the previous item's timestamp and the shared lookups below. An
        /// unknown content type or note-link type throws ArgumentOutOfRangeException instead of
        /// being skipped.
        /// </summary>
        ImmutableArray<ThreadItemViewModel> _BuildMessagesToDraw(
            ImmutableArray<PatientThreadItem> drawMsgs,
            ImmutableDictionary<string, ThreadItemViewModel> mapPreviousDisplayItems,
            Lazy<ImmutableArray<PatientThreadStateChange>> allConversationLabels)
        {
            var items = new List<ThreadItemViewModel>();
            // Consecutive notes wait here until something flushes them: a divider, a non-note
            // item, a change of sender or date, or the end of the list. A group is therefore
            // always emitted whole and ahead of whatever follows it.
            var listPendingNotesGroup = new List<PatientThreadNote>();
            // for lazy loading a video call message link object once if needed
            var linkedIdsForVideoNotes = LazyHelper.Create(() => Enumerable.Empty<PatientThreadMessageNoteLink>(), true);
            // These sets are checked by server id below to decide whether an SMS, email or NHS App
            // message row is flagged as awaiting a patient reply; the flag also controls whether a
            // video link is looked up.
            var smsIdsWithAdditionalMessages = LazyHelper.Create(() => ImmutableHashSet<string>.Empty, true);
            var emailIdsWithAdditionalMessages = LazyHelper.Create(() => ImmutableHashSet<string>.Empty, true);
            var envelopeIdsWithAdditionalMessages = LazyHelper.Create(() => ImmutableHashSet<string>.Empty, true);

            // Write events of the first patient-initiated item in the list, or an empty array when
            // there is none. Every ticket-event row built below receives this same array.
            ImmutableArray<PatientThreadWriteEvent> prevWriteOrSendEvents = drawMsgs
                    .Select(
                        msg => msg is PatientThreadPatientInitiated itemWithWriteOrSendEvents
                            ? itemWithWriteOrSendEvents.Message.WriteEvents
                            : (ImmutableArray<PatientThreadWriteEvent>?)null)
                    .WhereNotNull()
                    .FirstOrDefaultStruct()
                ?? ImmutableArray<PatientThreadWriteEvent>.Empty;
            // Timestamp of the previously drawn item. It is null only before the first item, so
            // the first item always gets a date line and never a standalone new-message line.
            DateTimeOffset? prev = default;
            foreach (var nextItem in drawMsgs)
            {
                // create new message line
                var isNewMessageLine = prev.HasValue &&
                                       _newMessageLineData.showLine &&
                                       prev.Value < _newMessageLineData.timestamp &&
                                       nextItem.CreatedAt >= _newMessageLineData.timestamp;

                // The new-message flag above is true only when the marker time lies after the
                // previous item and at or before this one. For example, previous at 10:00, marker
                // at 10:05 and this item at 10:07 gives a line; this item at 10:04 does not.
                var itemDate = nextItem.CreatedAt.LocalDateTime.Date;
                // Date lines follow the local calendar date and appear for the first item or on a
                // change of day. The new-message flag is folded into the date line so the two
                // never appear as separate rows. Held notes are flushed first so they stay above
                // the divider.
                if (!prev.HasValue || prev.Value.LocalDateTime.Date != itemDate)
                {
                    _AddPendingNoteGroup();
                    // The last argument is true only for the very first row of the list.
                    items.Add(ThreadItemViewModel.CreateInformationDateLine(
                        itemDate,
                        isNewMessageLine,
                        items.None()));
                }
                else if (isNewMessageLine)
                {
                    // Same day but crossing the marker gives a standalone new-message line, again
                    // after flushing held notes so they sit above it.
                    _AddPendingNoteGroup();
                    items.Add(ThreadItemViewModel.CreateNewMessageLine());
                }

                var uniqueId = nextItem.UniqueId;

                switch (nextItem.Type)
                {
                    case PatientThreadContentType.Note:
                        // Notes are not drawn here. A new note is compared only with the last held
                        // note, so a group is a run where each note matches its neighbour in
                        // sender and date; a mismatch flushes the run before this note starts a
                        // new one.
                        var lastPending = listPendingNotesGroup.LastOrDefault();
                        var currentNote = (PatientThreadNote)nextItem;
                        if (lastPending != null)
                        {
                            if (!CanRenderAsNoteGroup(lastPending, currentNote))
                            {
                                _AddPendingNoteGroup();
                            }
                        }

                        listPendingNotesGroup.Add(currentNote);

                        break;
                    case PatientThreadContentType.SMS:
                        {
                            // Every non-note case starts by flushing held notes so they are drawn
                            // before this item.
                            _AddPendingNoteGroup();

                            // Note there may be an SMS with no network sid if it is a failed SMS attempt
                            var sms = (PatientThreadSMS)nextItem;
                            // Server write status merged with the local tracker by
                            // _MapRecordWriteState.
                            var msgRecordWriteState = _MapRecordWriteState(sms.Message.WriteStatus, uniqueId);

                            bool isPatientAwaitingReply = smsIdsWithAdditionalMessages.Value.Contains(sms.ServerId);

                            // Single throws when the video link collection has no entry or more
                            // than one for this server id, so an awaiting-reply message needs
                            // exactly one linked video note. The null-conditional operators then
                            // allow a missing link or URL.
                            var videoConferenceLink = isPatientAwaitingReply ? linkedIdsForVideoNotes.Value.Single(x => x.Message.LinkedMessageId == sms.ServerId)?.ClinicianUrl?.ToString() : null;

                            {
                                items.Add(ThreadItemViewModel.CreateSms(
                                    sms,
                                    isPatientAwaitingReply,
                                    _CreateFnWriteToRecord(uniqueId),
                                    msgRecordWriteState,
                                    _fnOpenScheduledMessages,
                                    videoConferenceLink,
                                    _canWriteToRecord));
                            }
                        }

                        break;
                    case PatientThreadContentType.MessageNoteLink:
                        {
                            _AddPendingNoteGroup();

                            var messageNoteLink = (PatientThreadMessageNoteLink)nextItem;
                            var messageNoteLinkType = messageNoteLink.Message.LinkedMessageType;
                            ThreadItemViewModel itemVm;

                            switch (messageNoteLinkType)
                            {
                                case PatientThreadContentMessageNoteLink.MessageType.Sms:
                                    // The linked message is looked up in the latest ticket by its
                                    // server id; with no ticket loaded the lookup gives null, and
                                    // the factory receives null.
                                    var sms = _latestTicket?.TryGetSmsByServerId(messageNoteLink.Message.LinkedMessageId);
                                    itemVm = ThreadItemViewModel.CreateSmsNoteLink(messageNoteLink, sms, _fnOpenScheduledMessages);
                                    break;
                                case PatientThreadContentMessageNoteLink.MessageType.PatientEmail:
                                    var email = _latestTicket?.TryGetPatientEmailByServerId(messageNoteLink.Message.LinkedMessageId);
                                    itemVm = ThreadItemViewModel.CreatePatientEmailNoteLink(messageNoteLink, email, _fnOpenScheduledMessages);
                                    break;
                                case PatientThreadContentMessageNoteLink.MessageType.NhsAppMessage:
                                    var nhsAppMessage = _latestTicket?.TryGetNhsAppMessageByServerId(messageNoteLink.Message.LinkedMessageId);
                                    itemVm = ThreadItemViewModel.CreateNhsAppMessageNoteLink(messageNoteLink, nhsAppMessage, _fnOpenScheduledMessages);
                                    break;
                                default:
                                    // Any link type other than SMS, patient email or NHS App
                                    // message stops the whole build.
                                    throw new ArgumentOutOfRangeException(
                                        nameof(messageNoteLinkType),
                                        messageNoteLinkType,
                                        null);
                            }

                            // Only added when the factory actually returned a row.
                            if (itemVm != null)
                            {
                                items.Add(itemVm);
                            }
                        }

                        break;
                    case PatientThreadContentType.PatientEmail:
                        {
                            _AddPendingNoteGroup();

                            var email = (PatientThreadEmail)nextItem;
                            var msgRecordWriteState = _MapRecordWriteState(email.Message.WriteStatus, uniqueId);

                            bool isPatientAwaitingReply = emailIdsWithAdditionalMessages.Value.Contains(email.ServerId);

                            // Same rule as for SMS: an awaiting-reply email must have exactly one
                            // linked video note, or Single throws.
                            var videoConferenceLink = isPatientAwaitingReply
                                ? linkedIdsForVideoNotes.Value.Single(x => x.Message.LinkedMessageId == email.ServerId)?.ClinicianUrl?.ToString()
                                : null;

                            {
                                items.Add(ThreadItemViewModel.CreatePatientEmail(
                                    email,
                                    isPatientAwaitingReply,
                                    _CreateFnWriteToRecord(uniqueId),
                                    msgRecordWriteState,
                                    _fnOpenScheduledMessages,
                                    videoConferenceLink,
                                    _canWriteToRecord));
                            }
                        }

                        break;
                    case PatientThreadContentType.NhsAppMessage:
                        {
                            _AddPendingNoteGroup();

                            var nhsAppMessage = (PatientThreadNhsAppMessage)nextItem;
                            var msgRecordWriteState = _MapRecordWriteState(nhsAppMessage.Message.WriteStatus, uniqueId);

                            bool isPatientAwaitingReply = envelopeIdsWithAdditionalMessages.Value.Contains(nhsAppMessage.ServerId);

                            // Same exactly-one rule for NHS App messages.
                            var videoConferenceLink = isPatientAwaitingReply
                                ? linkedIdsForVideoNotes.Value.Single(x => x.Message.LinkedMessageId == nhsAppMessage.ServerId)?.ClinicianUrl?.ToString()
                                : null;

                            {
                                items.Add(ThreadItemViewModel.CreateNhsAppMessage(
                                    nhsAppMessage,
                                    isPatientAwaitingReply,
                                    _CreateFnWriteToRecord(uniqueId),
                                    msgRecordWriteState,
                                    _fnOpenScheduledMessages,
                                    videoConferenceLink,
                                    _canWriteToRecord));
                            }
                        }

                        break;
                    case PatientThreadContentType.Florey:
                        {
                            _AddPendingNoteGroup();

                            var florey = (PatientThreadFlorey)nextItem;
                            // Florey state: written to the record gives Success; an attempt that
                            // did not write gives Failure; with neither flag set, the local
                            // tracker decides.
                            var msgRecordWriteState = florey.Message.IsWrittenToRecord
                                ? WriteToRecordState.Success
                                : florey.Message.HasWrittenToRecordAttempt
                                    ? WriteToRecordState.Failure
                                    : _writeToRecordTracker.GetStatus(uniqueId);

                            items.Add(
                                ThreadItemViewModel.CreateFlorey(
                                    Patient.PatientInfo,
                                    florey,
                                    _allowCreateAttachments,
                                    _CreateFnWriteToRecord(uniqueId),
                                    msgRecordWriteState,
                                    _fnOpenPatientAttachment,
                                    (fileName, url) => _fnSoftDeleteAttachment(florey, fileName, url),
                                    _fnOpenScheduledMessages,
                                    _canWriteToRecord));
                        }

                        break;
                    case PatientThreadContentType.PatientInitiated:
                        {
                            _AddPendingNoteGroup();

                            var triage = (PatientThreadPatientInitiated)nextItem;
                            // For an unmatched patient the row gets attachment callbacks only,
                            // with no write-to-record callback or state.
                            if (Identity.PatientIdentity.IsUnmatched())
                            {
                                items.Add(
                                    ThreadItemViewModel.CreateUnmatchedTriage(
                                        triage,
                                        x => _fnOpenTriageAttachment(triage, x),
                                        (fileName, url) => _fnSoftDeleteTriageAttachment(triage, fileName, url)));
                            }
                            else
                            {
                                // Only write events for the current patient identity count. Any
                                // success gives Success; events that all failed give Failure; no
                                // events at all defers to the local tracker. For example, one
                                // failed and one successful event gives Success.
                                var writeEvents = triage.Message.WriteEventsForPatient(PatientIdentity);
                                var msgRecordWriteState = writeEvents.Any(x => x.WriteSuccess)
                                    ? WriteToRecordState.Success
                                    : (writeEvents.Any() ? WriteToRecordState.Failure : _writeToRecordTracker.GetStatus(uniqueId));

                                // The Triage request type builds a triage row, which also gets the
                                // dialog service. Any other request type builds an appointment
                                // request row.
                                var itemVm = triage.Message.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage
                                    ? ThreadItemViewModel.CreateTriage(
                                        Patient.PatientInfo,
                                        triage,
                                        _CreateFnWriteToRecord(uniqueId),
                                        msgRecordWriteState,
                                        _allowCreateAttachments,
                                        x => _fnOpenTriageAttachment(triage, x),
                                        (fileName, url) => _fnSoftDeleteTriageAttachment(triage, fileName, url),
                                        _canWriteToRecord,
                                        _dialogService)
                                    : ThreadItemViewModel.CreateAppointmentRequest(
                                        Patient.PatientInfo,
                                        triage,
                                        _CreateFnWriteToRecord(uniqueId),
                                        msgRecordWriteState,
                                        _allowCreateAttachments,
                                        x => _fnOpenTriageAttachment(triage, x),
                                        (fileName, url) => _fnSoftDeleteTriageAttachment(triage, fileName, url),
                                        _canWriteToRecord);

                                items.Add(itemVm);
                            }
                        }

                        break;
                    case PatientThreadContentType.TicketEvent:
                        {
                            _AddPendingNoteGroup();

                            var stateChange = (PatientThreadStateChange)nextItem;
                            // Same state rule as patient-initiated items, using this change's
                            // events for the current patient.
                            var writeEvents = stateChange.Message.WriteEventsForPatient(PatientIdentity);
                            var msgRecordWriteState = writeEvents.Any(x => x.WriteSuccess)
                                ? WriteToRecordState.Success
                                : (writeEvents.Any() ? WriteToRecordState.Failure : _writeToRecordTracker.GetStatus(uniqueId));

                            // allConversationLabels.Value is read only here, so the lazy label
                            // list is produced only if a ticket event is drawn.
                            items.Add(
                                ThreadItemViewModel.CreateTicketEventChange(
                                    stateChange,
                                    prevWriteOrSendEvents,
                                    ConversationOutcomeLabels,
                                    item => TryAddTicketLabel(item, _dialogService, _fnAddTicketLabel),
                                    _canWriteToRecord,
                                    _CreateFnWriteToRecord(uniqueId),
                                    msgRecordWriteState,
                                    Patient.PatientInfo,
                                    allConversationLabels.Value,
                                    _conversationLabelSaveError));
                        }

                        break;
                    case PatientThreadContentType.GenericNote:
                        _AddPendingNoteGroup();

                        items.Add(ThreadItemViewModel.CreateGenericNote((PatientThreadGenericNote)nextItem));

                        break;
                    default:
                        // Unknown content types fail the build rather than being left out.
                        throw new ArgumentOutOfRangeException(nameof(nextItem.Type));
                }

                // Updated after the item is handled, so the next item's divider checks compare
                // against this item's time.
                prev = nextItem.CreatedAt;
            }

            // Flushes notes that end the list; without it, a thread ending in notes would lose
            // them.
            _AddPendingNoteGroup();

            return items.ToImmutableArray();

            // Emits the held-back notes as one group: the first shows its sender, the rest are
            // drawn as part of the group. Nothing happens when no note is pending.
            void _AddPendingNoteGroup()
            {
                for (var i = 0; i < listPendingNotesGroup.Count; i++)
                {
                    items.Add(ThreadItemViewModel.CreateNote(listPendingNotesGroup[i], showNoteInGroup: i > 0));
                }

                // Clearing stops the same notes from being emitted again on the next flush.
                listPendingNotesGroup.Clear();
            }

            // Groups need the same sender and the same calendar date. DateTimeOffset.Date is taken
            // in each value's own offset, unlike the local date used for date lines. For example,
            // two notes from one sender at 09:00 and 17:00 on one day group; the same notes on
            // consecutive days do not.
            bool CanRenderAsNoteGroup(PatientThreadNote previous, PatientThreadNote current)
            {
                if (previous.Message.Sender != current.Message.Sender)
                {
                    return false;
                }

                return previous.CreatedAt.Date == current.CreatedAt.Date;
            }
        }

        /// <summary>
        /// Merges the server write status with the local tracker. A local write in progress always
        /// shows as InProgress. A server Success or Failed then wins. When the server says
        /// Unknown, a settled local result is used, or None if there is none. Any other status
        /// also gives None so the user can try again.
        /// </summary>
        ServiceLayer.Services.WriteToRecordState _MapRecordWriteState(PatientThreadContentMessage.MedicalRecordWriteStatus medicalRecordWriteStatus, string uniqueId)
        {
            // The tracker is read first because a local write in progress overrides any server
            // status.
            var currentState = _writeToRecordTracker.GetStatus(uniqueId);

            if (currentState == WriteToRecordState.InProgress)
            {
                return WriteToRecordState.InProgress;
            }

            switch (medicalRecordWriteStatus)
            {
                case PatientThreadContentMessage.MedicalRecordWriteStatus.Success:
                    return WriteToRecordState.Success;
                case PatientThreadContentMessage.MedicalRecordWriteStatus.Failed:
                    return WriteToRecordState.Failure;
                case PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown:
                    // For example, server Unknown with tracker Failure gives Failure, while server
                    // Unknown with an idle tracker gives None.
                    switch (currentState)
                    {
                        case WriteToRecordState.Success:
                            return WriteToRecordState.Success;
                        case WriteToRecordState.Failure:
                            return WriteToRecordState.Failure;
                        default:
                            return WriteToRecordState.None;
                    }
                default:
                    return WriteToRecordState.None;
            }
        }

        /// <summary>
        /// Maps each note section to a display segment in order. Text becomes a text segment, and a
        /// tag becomes its known segment. Markdown, None or any other type throws.
        /// </summary>
        ImmutableArray<NoteSegment> _MapSectionsToSegments(ImmutableArray<ISection> sections)
        {
            return sections.ToImmutableArray(seg =>
            {
                switch (seg.Type)
                {
                    case SectionType.Text:
                        return Mapper<TextSection>.Map<ISection, NoteSegment>(seg, x => new NoteTextSegment(x.Text));

                    case SectionType.Tag:
                        return Mapper<TagSection>.Map<ISection, NoteSegment>(seg, x =>
                        {
                            var identity = x.Tag.Id;
                            // Tags resolve by id through _mapAllNoteSegments, the same map
                            // _BuildAssigneeFromTagItem reads.
                            var match = _mapAllNoteSegments.TryGet(identity);
                            if (match != null)
                            {
                                return match;
                            }

                            // fallback, can't match note segment with tag
                            Log.Error("Patient Thread Tag Mapping: Could not find tag for id: {type} {id}", identity.Type, identity.Id);
                            // An unknown tag falls back to its name as plain text, and an error is
                            // logged, so the note still renders.
                            return new NoteTextSegment(x.Tag.Name);
                        });
                    case SectionType.Markdown:
                        // Markdown sections are not accepted here and throw NotSupportedException.
                        throw new NotSupportedException("SectionType.Markdown not expected when mapping Sections to Segment - markdown currently only readonly use case");
                    case SectionType.None:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        void _AnalyseMarkMessagesRead()
        {
            // The focus flag is a nullable bool, so null counts as not focused. Both conditions
            // must hold before the read signal is sent on _subjectMarkRead.
            if (_isScrollAtBottom && _windowIsTopMostAndFocused == true)
            {
                _subjectMarkRead.TickUnit();
            }
        }

        ImmutableArray<PatientThreadItem> _LatestThreadItems()
        {
            // No loaded ticket gives an empty array instead of null, so callers can enumerate
            // without checks.
            return _latestTicket?.Items ?? ImmutableArray<PatientThreadItem>.Empty;
        }

        /// <summary>
        /// Converts an assignee into a tag identity, building either a user or a user-group
        /// identity. A null assignee or identity gives null. Otherwise _tagRepo's result is
        /// returned as is, so callers must handle null.
        /// </summary>
        TagItem _FindTagFrom(TicketAssignee assignee)
        {
            var identity = assignee?.Map(TagIdentity.User, TagIdentity.UserGroup);
            if (identity == null)
            {
                return null;
            }

            var match = _tagRepo.TryFind(identity);

            return match;
        }

        /// <summary>
        /// Inverse of _FindTagFrom: looks up the tag's segment by id. A user tag gives a user
        /// assignee, a user-group tag gives a group assignee, and a null item, missing segment or
        /// other segment type gives null.
        /// </summary>
        TicketAssignee _BuildAssigneeFromTagItem(TagItem ti)
        {
            var m = ti != null ? _mapAllNoteSegments.TryGet(ti.Id) : null;
            switch (m?.Type)
            {
                case NoteSegment.SegmentType.Tag:
                    return TicketAssignee.FromUser(((NoteTagSegment)m).User);
                case NoteSegment.SegmentType.UserGroupTag:
                    return TicketAssignee.FromUserGroup(((NoteUserGroupTagSegment)m).UserGroup);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opens the message-patient composer. When the interactions pane is hidden, it switches
        /// the view; it then creates the composer view model on first use. SMS advice is selected
        /// only when the pane is shown.
        /// </summary>
        async Task _CreateAndDisplayMessagePatientViewModel()
        {
            // Composing to an unmatched patient is refused with a warning, and no view or state
            // changes.
            if (IsUnmatched)
            {
                Log.Warning("PatientThread: Attempted to compose SMS to unmatched patient");
                return;
            }

            if (!_showInteractionsPane)
            {
                // Already on the message-patient view with the pane hidden, the method returns
                // early, so SMS advice is not selected again.
                if (_viewType == ViewType.MessagePatient)
                {
                    return;
                }

                _SetViewType(ViewType.MessagePatient);
            }

            // The view model is created through the async factory only once and reused while it
            // exists; setting it raises property changes so bindings refresh.
            if (_messagePatientViewModel == null)
            {
                _SetMessagePatientState(
                    await _fnCreateMessagePatientViewModel.Invoke(),
                    true);
            }

            if (_showInteractionsPane && _messagePatientViewModel != null)
            {
                _messagePatientViewModel.SelectSMSAdvice();
            }
        }

        void _SetMessagePatientState(
            MessagePatient.MessagePatientViewModel viewModel,
            bool notifyPropertyChange)
        {
            // When neither the old nor the new value exists, the method returns early so no change
            // notifications are raised.
            if (_messagePatientViewModel == null && viewModel == null)
            {
                return;
            }

            // The previous view model is disposed before it is replaced, so this class owns each
            // instance it stores.
            _messagePatientViewModel?.Dispose();
            _messagePatientViewModel = viewModel;

            if (notifyPropertyChange)
            {
                // Both properties are raised because each depends on the stored view model.
                OnPropertyChangedExplicit(nameof(MessagePatientViewModel));
                OnPropertyChangedExplicit(nameof(HasMessagePatientViewModelLoaded));
            }
        }
    }
}
