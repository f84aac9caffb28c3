/*
 * Sends a note typed into a patient thread's text box and shows it optimistically. The note is
 * drawn at once and the input is made read-only, then the send delegate is awaited under a
 * timeout. Analytics are tracked at the click and again after the outcome, and the response event
 * is deferred so it can carry the UI render time. On success the input and saved draft are
 * cleared. On failure or timeout the view is redrawn with no pending note, and the earlier input
 * and draft are restored.
 */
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
        /// <summary>
        /// Returns false without drawing or tracking anything when the tagging input maps to no
        /// segments. Otherwise it returns whether the send delegate reported success before the
        /// timeout.
        /// </summary>
        public async Task<bool> HandleTextBoxInputAction(
            Func<ImmutableArray<NoteSegment>, Task<bool>> fnSendNote,
            string context,
            Func<TaggingViewModel> getTaggingViewModel,
            Action<TaggingViewModel> setTaggingViewModel)
        {
            // Captured before any work, so the response event measures the time from the click to
            // the render.
            var startedActionAt = DateTimeOffset.UtcNow;

            var tagging = getTaggingViewModel().GetSegments();
            var segments = _MapSectionsToSegments(tagging);
            if (segments.IsEmpty)
                return false;

            var isCurrentUserTagged = segments.OfType<NoteTagSegment>().Any(x => x.User.Id == _currentUser?.Id);
            var countUserTag = segments.Count(x => x.Type == NoteSegment.SegmentType.Tag);
            // Taken from the first patient-initiated item of the latest ticket. It is null when
            // there is no ticket or no such item.
            var conversationRequestType = _latestTicket?.Items
                .OfType<PatientThreadPatientInitiated>()
                .FirstOrDefault()
                ?.Message
                .RequestType;
            var redrawMessage = new PatientThreadContentNote(
                _currentUser,
                true,
                segments,
                isCurrentUserTagged,
                ImmutableArray<NoteUserState>.Empty,
                ImmutableArray<NoteUserGroupState>.Empty);
            // The placeholder note gets a new GUID and the local time.
            var note = new PatientThreadNote(Guid.NewGuid().ToString(), DateTimeOffset.Now, redrawMessage);

            _PerformRedraw(note);

            // Read before the input is replaced with a read-only copy, so the editable state can
            // be restored if the send fails.
            var previousState = getTaggingViewModel().GetSegments();

            // Keeps the submitted content visible but locked while the send is in flight.
            setTaggingViewModel(TaggingViewModel.CreateReadonly(tagging));

            var countPatientMessageOutbound = _GetCountOutboundMessages();
            var countPatientMessageInbound = _GetCountPatientInboundMessages();

            _tracker.TrackNoteAddButtonClick(
                conversationIdentity: _latestTicket?.Identity.GetConversationIdentity(),
                conversationDescription: _latestTicket?.GetDescription(),
                conversationRequestType: conversationRequestType,
                conversationStartedAt: _latestTicket?.GetCreatedDateTime(),
                countItemsInConversation: _latestTicket?.Items.Length ?? 0,
                countPatientMessageOutbound: countPatientMessageOutbound,
                countPatientMessageInbound: countPatientMessageInbound,
                isReceptionFlow: _IsReceptionFlow(),
                countUserTag: countUserTag,
                contentLength: _GetLengthOfTextInNoteSegments(segments),
                context);

            // When the send does not finish within _sendNoteTimeout, the fallback yields false, so
            // a timeout is handled the same as a failed send.
            var didSend = await fnSendNote(segments).TimeoutAfter(_sendNoteTimeout, () => false);
            // Nothing is tracked here. The factory gets the render time later, which makes
            // uiResponseTimeMs the gap from the click to that render, and hasError reflects the
            // send outcome.
            var analyticEvent = DeferredAnalyticEvent.Create((uiRenderedAt) =>
                    _tracker.TrackNoteAddButtonResponse(
                        conversationIdentity: _latestTicket?.Identity.GetConversationIdentity(),
                        conversationDescription: _latestTicket?.GetDescription(),
                        conversationRequestType: conversationRequestType,
                        conversationStartedAt: _latestTicket?.GetCreatedDateTime(),
                        countItemsInConversation: _latestTicket?.Items.Length ?? 0,
                        countPatientMessageOutbound: countPatientMessageOutbound,
                        countPatientMessageInbound: countPatientMessageInbound,
                        isReceptionFlow: _IsReceptionFlow(),
                        countUserTag,
                        contentLength: _GetLengthOfTextInNoteSegments(segments),
                        context,
                        uiResponseTimeMs: (uiRenderedAt - startedActionAt).TotalMilliseconds,
                        hasError: !didSend)
                );

            if (didSend)
            {
                this.subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                // The input and draft are cleared only after a confirmed send.
                setTaggingViewModel(_CreateTaggingModelEmpty());
                _fnSaveDraft(ImmutableArray<NoteSegment>.Empty);
            }
            else
            {
                this.subjectAnalyticsEvent.SafeOnNext(analyticEvent);

                // The view is redrawn without the optimistic note that was passed earlier.
                _PerformRedraw(null);
                setTaggingViewModel(_CreateTaggingModelWithState(previousState));
                // The draft is mapped again from the pre-send state, so the saved draft matches
                // the restored input.
                _fnSaveDraft(_MapSectionsToSegments(previousState));
            }

            return didSend;
        }
    }
}
