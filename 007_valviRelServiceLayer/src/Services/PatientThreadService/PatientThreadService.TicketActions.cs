/*
 * Carries out ticket-level actions for patient threads: saving drafts, typing and thread-active
 * signals, read state, assignee, done and urgent state, patient matching and unmatching, writing
 * notes to the record, soft-deleting attachments and SMS sessions. Most server-side actions run
 * inside _PerformWithOrgIdAndThread, which hands the org ID and current patient ticket to a
 * callback and returns a tuple whose second item is the callback's result; a null result becomes
 * NoneChanged. Local-only changes go through the tickets model's PerformPatientThreadUpdate, which
 * takes a function from the existing thread to its replacement. Writing to the record first calls
 * the write-to-record orchestrator, then reports the outcome to the API with a command chosen by
 * note type.
 */
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Messages;
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Ticket.PublicDto;
using Serilog;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Domain;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using System.Reactive.Subjects;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using PatientThreadTicket = valviRel.ServiceLayer.Entities.PatientThreadTicket;
using PatientThreadItem = valviRel.ServiceLayer.Entities.PatientThreadItem;
using NoteSegment = valviRel.ServiceLayer.Entities.NoteSegment;
using NoteTextSegment = valviRel.ServiceLayer.Entities.NoteTextSegment;
using PatientThreadContentType = valviRel.ServiceLayer.Entities.PatientThreadContentType;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
  public partial class PatientThreadService : IDisposable, IPatientThreadService, IExternalEmailService
  {
    #region IPatientThreadService

    /// <summary>
    /// Returns false when there is no tickets model for the current org; otherwise returns whatever
    /// PerformPatientThreadUpdate reports for the draft change.
    /// </summary>
    public bool SaveDraft(PatientTicketIdentity identity, ImmutableArray<NoteSegment> segments)
    {
      // Text segments whose text is null or empty map to null and are then dropped by
      // FilterNotNullImmutableArray, while tag segments pass through unchanged. For example [Text
      // "", Tag A, Text "hi"] becomes [Tag A, Text "hi"]. Any other segment type throws
      // ArgumentOutOfRangeException.
      var sanitised = segments
        .Select(
          seg => seg.Type switch {
            NoteSegment.SegmentType.Text => Mapper<NoteTextSegment>.Map<NoteSegment, NoteTextSegment>(seg, t => t.Text.IsNullOrEmpty() ? null : t),
            NoteSegment.SegmentType.UserGroupTag => seg,
            NoteSegment.SegmentType.Tag => seg,
            _ => throw new ArgumentOutOfRangeException()
          }
        )
        .FilterNotNullImmutableArray();

      var ticketsModel = _dataModel.GetTicketsModelForCurrentOrg(nameof(SaveDraft));
      if (ticketsModel == null) return false;

      // Segments are compared by their serialized JSON. When they match the stored draft, the
      // existing ticket instance is returned, so an unchanged draft is not replaced.
      return ticketsModel.PerformPatientThreadUpdate(
        identity.PatientKey,
        exist =>
          exist.WithTicketUpdate(
            identity.TicketIdentity, ticket =>
              ticket.DraftSegments.SequenceEqualsByFunction(sanitised, JSONHelpers.SerializeAreSame<NoteSegment>)
                ? ticket
                : ticket.WithDraft(sanitised)
          ),
        "Safe Draft"
      );
    }

    public void SendTyping(PatientTicketIdentity identity)
    {
      var orgId = _GetValvirelOrgId();
      // When no org ID is available, no typing signal is pushed.
      if (orgId != null) _triggers.Typing.SafeOnNext((orgId, identity));
    }

    public void SendThreadActive(PatientTicketIdentity identity)
    {
      var orgId = _GetValvirelOrgId();
      // As with typing, the signal is skipped when there is no org ID.
      if (orgId != null) _triggers.ThreadActive.SafeOnNext((orgId, identity));
    }

    public async Task<PatientThreadServiceResult> MarkAsRead(PatientTicketIdentity identity)
    {
      return (await _PerformWithOrgIdAndThread(
        identity, "Marking Read", async (orgId, thread) => {
            // Marks every note on the ticket as read on the server. Its result decides both
            // tracking and the method's return value.
            var result = await _InvokeMarkNotesAsReadWithBackup(
            thread.Patient.PatientIdentity, orgId, thread.Ticket.Identity.ToTicketIdentityDto(true)
          , thread.Ticket.Notes);
          
          var conversationId = thread.Ticket.Identity.GetConversationId();
          // A read is tracked only when at least one item actually changed and the ticket has a
          // conversation ID. Re-reading an already-read thread therefore records nothing.
          if (result is {AnyChangedItems: true} && conversationId != null)
          {
            _patientThreadTracker.TrackReadConversation(conversationId);
          }
          
          return result;
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<PatientThreadServiceResult> ChangeTicketAssignee(
      PatientTicketIdentity identity, TicketAssignee assignee
    )
    {
      // A user assignee maps to ForUser(id) and a user group to ForUserGroup(id). A null assignee
      // leaves dtoAssignee null, which is logged and returns NoneChanged.
      var dtoAssignee = assignee?.Map<PatientThreadAssignee>(u => PatientThreadAssignee.ForUser(u.Id), ug => PatientThreadAssignee.ForUserGroup(ug.Id));

      if (dtoAssignee == null) {
        Log.Error($"{nameof(PatientThread)}: Could not assign ticket - null mapping");
        return PatientThreadServiceResult.NoneChanged;
      }

      return (await _PerformWithOrgIdAndThread(
        identity, "Changing Ticket Assignee", async (orgId, patientTicket) => {
          var ticketIdentityDto = patientTicket.Ticket.Identity.ToTicketIdentityDto(true);

          // Without a ticket identity DTO no request can be built, so nothing is changed.
          if (ticketIdentityDto == null) return PatientThreadServiceResult.NoneChanged;

          var externalPatientId = patientTicket.Patient.PatientIdentity?.ToPatientExternalIdentityDto();

          // The request takes LatestToken from the ticket passed into this callback rather than
          // from patientTicket. Each attempt therefore sends the token of the ticket it was given.
          return await _PerformTicketActionWithRefreshAndOptionalRetry(
            patientTicket, ticket => {
              var dto = new PatientThreadAssignTicket {
                  OrganisationId = orgId.Id,
                  TicketIdentity = ticketIdentityDto,
                  Assignee = dtoAssignee,
                  LatestToken = ticket.LatestToken
                };

                // The command changes the assignee and then fetches the ticket using the
                // GetTicketRequest built here, so the local copy reflects the server result.
                return _InvokeOnApiClientAndCommandProcess(
                () => _ApiClientChangeAssigneeAndRefresh(
                  orgId, dto
                  , _BuildGetTicketRequest(orgId, externalPatientId, ticketIdentityDto)
                )
              );
            }, false,
            "TicketChangeAssignee"
          );
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<PatientThreadServiceResult> ChangeTicketDoneState(
      PatientTicketIdentity identity, Action<PatientThreadTicket> fnTrackButtonClick
    )
    {
      return (await _PerformWithOrgIdAndThread(
        identity, "Changing Ticket Done State", async (orgId, patientTicket) => {
          var ticket = patientTicket.Ticket;

          // markDone is checked before reOpen, so if both flags were true the ticket would be
          // marked done. If neither is true, the method only logs a warning and returns
          // NoneChanged.
          var (markDone, reOpen) = ticket.GetChangeDoneOptions();

          if (markDone)
          {
            // The click is tracked before the server call, so it is recorded even if marking done
            // fails.
            fnTrackButtonClick(ticket);
            return await _MarkTicketDone(patientTicket, orgId);
          }

          if (reOpen)
          {
            fnTrackButtonClick(ticket);
            return await _ReOpenTicket(patientTicket, orgId);
          }
          
          Log.Warning(
            "Patient Thread: Cannot change Done state of ticket: {id} {isDone}",
            ticket.Identity.GetLogDisplay(), ticket.IsTicketDone
          );

          return PatientThreadServiceResult.NoneChanged;
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<PatientThreadServiceResult> ChangeTicketUrgentState(PatientTicketIdentity identity)
    {
      return (await _PerformWithOrgIdAndThread(
        identity, "Changing Ticket Urgent State", async (orgId, patientTicket) => {
          var ticket = patientTicket.Ticket;

          // Same pattern as the done state: urgent wins over non-urgent, and neither leads to a
          // warning and NoneChanged. Tracking records the chosen direction and the EMR role before
          // the call.
          var (markUrgent, markNonUrgent) = ticket.GetChangeUrgentOptions();

          if (markUrgent)
          {
            _patientThreadTracker.TrackClickedUrgentNonUrgent(true, ticket.Identity.GetConversationId(), _GetEmrRole());
            return await _MarkTicketUrgent(patientTicket, orgId);
          }

          if (markNonUrgent)
          {
            _patientThreadTracker.TrackClickedUrgentNonUrgent(false, ticket.Identity.GetConversationId(), _GetEmrRole());
            return await _MarkTicketNonUrgent(patientTicket, orgId);
          }
          
          Log.Warning(
            "Patient Thread: Cannot change Urgent state of ticket: {id} {isUrgent}",
            ticket.Identity.GetLogDisplay(), ticket.IsTicketUrgent
          );

          return PatientThreadServiceResult.NoneChanged;
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<PatientThreadServiceResult> MatchPatient(PatientTicketIdentity identity, PatientIdentity patient)
    {
      return (await _PerformWithOrgIdAndThread(
        identity, "Match Patient to Ticket", async (orgId, patientTicket) => {
          var ticket = patientTicket.Ticket;

          // Matching is only allowed on a ticket whose patient is currently unmatched. Re-matching
          // an already matched ticket is refused.
          if (!patientTicket.Patient.PatientIdentity.IsUnmatched())
          {
            Log.Warning(
              "Patient Thread: Cannot match patient to ticket which already has a patient: {id}",
              ticket.Identity.GetLogDisplay()
            );

            return PatientThreadServiceResult.NoneChanged;
          }

          // The target patient must itself be matched. Tracking below runs only after both checks
          // pass.
          if (patient.IsUnmatched())
          {
            Log.Warning("Patient Thread: Cannot match ticket to null patient: {id}", ticket.Identity.GetLogDisplay());
            return PatientThreadServiceResult.NoneChanged;
          }
          
          _patientThreadTracker.TrackMatchedPatientToTicket(ticket.Identity.GetConversationId());

          return await _MatchPatientTicket(patientTicket, patient, orgId);
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<PatientThreadServiceResult> UnmatchPatientFromTicket(PatientTicketIdentity identity)
    {
      return (await _PerformWithOrgIdAndThread(
        identity, "Unmatch Patient from Ticket", async (orgId, patientTicket) => {
          var ticket = patientTicket.Ticket;
          var patient = patientTicket.Patient.PatientIdentity;

          // Unmatching requires a currently matched patient; otherwise a warning is logged and
          // nothing changes.
          if (patient.IsUnmatched())
          {
            Log.Warning(
              "Patient Thread: Cannot unmatch patient from ticket when no patient currently matched: {id}",
              ticket.Identity.GetLogDisplay()
            );

            return PatientThreadServiceResult.NoneChanged;
          }
          
          _patientThreadTracker.TrackUnmatchedPatientFromTicket(ticket.Identity.GetLogDisplay());

          return await _UnmatchPatientTicket(patientTicket, patient, orgId);
        }
      )).Item2 ?? PatientThreadServiceResult.NoneChanged;
    }

    public async Task<bool> WriteNoteToRecord(PatientTicketIdentity identity, string uniqueId, bool createAttachments)
    {
      // Get org ID and note
      var perOrgModel = _dataModel.GetModelForCurrentOrg(false, nameof(WriteNoteToRecord));

      // Without a per-org model there is no org ID or tickets model, so the write is refused.
      if (perOrgModel == null)
      {
        Log.Error("Patient Thread: Unset OrgId when persisting write note to record");
        return false;
      }

      var orgId = perOrgModel.OrgId;

      var ticket = perOrgModel.TicketsModel.GetTicket(identity);
      var note = ticket?.GetNoteByUniqueId(uniqueId);
      // Returns false when either the ticket or the note with this unique ID cannot be found.
      if (note == null) return false;

      if (identity.PatientIdentity.IsUnmatched())
      {
        Log.Error("Patient Thread: Attempted to write note to record for unmatched patient");
        return false;
      }

      // Florey and patient-initiated notes are marked as read before being written, so writing one
      // to the record also clears its unread state.
      if (note is PatientThreadFlorey || note is PatientThreadPatientInitiated)
      {
        await _InvokeMarkNotesAsReadWithBackup(
          identity.PatientIdentity, orgId, ticket.Identity.ToTicketIdentityDto(true), new[] { note as IPatientThreadActionableNote }
        );
      }

      // Writes only this single note, passing an empty list of strings and the ticket's
      // conversation identity.
      var writeToRecordResult = await _patientThreadWriteToRecordOrchestrator.WriteItemsToRecord(orgId, identity.PatientKey, [note], createAttachments, ImmutableArray<string>.Empty, ticket.Identity.GetConversationIdentity());

      // When the note might be stale, the ticket is requested and reloaded so the user sees
      // current data, and false is returned without notifying the server.
      if (writeToRecordResult.Error is WriteToRecordError.NoteMightBeStale)
      {
        await _RequestThenLoadTicket(orgId, identity.PatientIdentity?.ToPatientExternalIdentityDto(), identity.TicketIdentity, nameof(WriteNoteToRecord));
        return false;
      }

      // Any error other than WriteFailed stops here. WriteFailed continues so the server is told
      // the write did not succeed.
      if (writeToRecordResult.Error is not null and not WriteToRecordError.WriteFailed)
      {
        return false;
      }

      var result = await _InvokeOnApiClientAndCommandProcess(
        () => _MarkWrittenToRecordCommand(note, identity.PatientIdentity, ticket, orgId, writeToRecordResult.Success)
      );

      // True only when both the record write and the server update succeeded; a WriteFailed path
      // always ends false.
      return writeToRecordResult.Success && result;
    }

    /// <summary>
    /// Picks the API command by note type. SMS, patient email and NHS App messages use a
    /// communication update. Ticket events are sent only for outcome-selected events, and any other
    /// event returns a failed result without calling the API. Every remaining type uses a generic
    /// WriteToRecordUpdate keyed by the note's server ID. Each command also carries updateReq so
    /// the ticket can be refreshed.
    /// </summary>
    Task<PatientThreadTicketCommandResult> _MarkWrittenToRecordCommand(PatientThreadItem note, PatientIdentity patientIdentity, ITicketSummary ticket, OrgId orgId, bool writtenToRecord)
    {
      var patientId = patientIdentity.ToPatientExternalIdentityDto();
      var updateReq = _BuildGetTicketRequest(orgId, patientId, ticket.Identity.ToTicketIdentityDto(true));
      switch (note.Type)
      {
        case PatientThreadContentType.SMS:
          return _CreateWriteCommunicationToRecordUpdate(note, updateReq, WriteCommunicationToRecordUpdate.CommunicationMethod.SMS, orgId, patientId, writtenToRecord);
        case PatientThreadContentType.PatientEmail:
          return _CreateWriteCommunicationToRecordUpdate(note, updateReq, WriteCommunicationToRecordUpdate.CommunicationMethod.Email, orgId, patientId, writtenToRecord);
        case PatientThreadContentType.NhsAppMessage:
          return _CreateWriteCommunicationToRecordUpdate(note, updateReq, WriteCommunicationToRecordUpdate.CommunicationMethod.NhsAppMessage, orgId, patientId, writtenToRecord);
        case PatientThreadContentType.TicketEvent:
          var message = (note as PatientThreadStateChange)?.Message;
          // Both a non-state-change note and a state change without the OutcomeSelected event fall
          // to the failed result.
          return message is { Event: PatientThreadContentStateChange.EventType.OutcomeSelected }
            ? _ApiClientMarkTicketLabelWrittenToRecord(note, orgId, writtenToRecord, patientId, updateReq)
            : Task.FromResult(PatientThreadTicketCommandResult.Failed());
        default:
          var req = new WriteToRecordUpdate
          {
            OrganisationId = orgId.Id,
            PatientExternalIdentity = patientId,
            PatientThreadItemId = note.ServerId,
            WriteToRecordSuccess = writtenToRecord,
          };
          return _ApiClientMarkNoteWrittenToRecordCommand(orgId, req, updateReq);
      }
    }

    Task<PatientThreadTicketCommandResult> _ApiClientMarkTicketLabelWrittenToRecord(PatientThreadItem note, OrgId orgId, bool writtenToRecord, PatientExternalIdentityDto patientId, GetTicketRequest updateReq)
    {
      // Builds the same WriteToRecordUpdate as the default case, then hands it to the overload
      // that takes orgId, the request and the refresh request.
      var req = new WriteToRecordUpdate
      {
        OrganisationId = orgId.Id,
        PatientExternalIdentity = patientId,
        PatientThreadItemId = note.ServerId,
        WriteToRecordSuccess = writtenToRecord,
      };
      return _ApiClientMarkTicketLabelWrittenToRecord(orgId, req, updateReq);
    }

    Task<PatientThreadTicketCommandResult> _CreateWriteCommunicationToRecordUpdate(PatientThreadItem note, GetTicketRequest getTicketRequest, WriteCommunicationToRecordUpdate.CommunicationMethod communicationMethod, OrgId orgId, PatientExternalIdentityDto patientExternalIdentity, bool writtenToRecordSuccess)
    {
      // Wraps the single note's server ID in a one-element array.
      var req = new WriteCommunicationToRecordUpdate
      {
        CommunicationItemServerIds = ImmutableArray.Create(note.ServerId),
        CommunicationType = communicationMethod,
        OrganisationId = orgId.Id,
        PatientExternalIdentity = patientExternalIdentity,
        WriteToRecordSuccess = writtenToRecordSuccess
      };
      return _ApiClientMarkCommunicationWrittenToRecordCommand(orgId, req, getTicketRequest);
    }

    public async Task<bool> SoftDeleteAttachment(PatientTicketIdentity identity, PatientThreadItem item, string attachmentId, string reason)
    {
      var orgId = _GetValvirelOrgId();

      if (orgId == null)
      {
        Log.Error("Patient Thread: Cannot soft delete attachment - unset OrgId");
        return false;
      }

      var patientKey = identity.PatientKey;

      // Patient-initiated items may have attachments deleted even when the patient is unmatched;
      // every other item type requires a matched patient.
      if (item.Type != PatientThreadContentType.PatientInitiated && patientKey.PatientIdentity.IsUnmatched())
      {
        Log.Error("Patient Thread: Cannot soft delete attachment for unmatched patient");
        return false;
      }

      var softDeleteRes = await _apiClient.SoftDeleteAttachment(new PatientUploadSoftDelete
        {
          OrganisationId = orgId.Id, PatientId = patientKey.ServerId, NoteId = item.ServerId,
          AttachmentId = attachmentId, ReasonForDeletion = reason
        }
      );

      // On API failure the ticket is not reloaded and false is returned.
      if (!softDeleteRes.Success) return false;

      // Reloads the ticket after a successful delete so the removed attachment is reflected
      // locally.
      await _RequestThenLoadTicket(orgId, patientKey.PatientIdentity?.ToPatientExternalIdentityDto(), identity.TicketIdentity, nameof(SoftDeleteAttachment));

      return true;
    }

    public async Task<PatientSessionKey> BeginSmsForPatient(PatientKey patientKey)
    {
      if (patientKey.PatientIdentity.IsUnmatched())
      {
        Log.Error("Patient Thread: Can not create SMS session for unmatched patient");
        return null;
      }
      
      var ticketsModel = _dataModel.GetTicketsModelForCurrentOrg(nameof(BeginSmsForPatient));
      var thread = ticketsModel?.GetPatientThread(patientKey);

      if (thread == null)
      {
        Log.Error("Patient Thread: Could not get patient thread to create SMS session");
        return null;
      }

      // An existing SMS session is reused, so repeated calls return the same key.
      if (thread.CurrentSmsSession != null) return thread.CurrentSmsSession;
      var context = await CreateSystemContext(thread.Patient);

      // A null system context means no session can be created, so null is returned.
      if (context == null) return null;

      ticketsModel.PerformPatientThreadUpdate(
        patientKey, exist => {
          // The thread is checked again because another call may have set a session while
          // CreateSystemContext was awaited. In that case the existing session is kept.
          if (exist.CurrentSmsSession != null) return exist;

          var session = new PatientSessionKey(
            Guid.NewGuid(), exist.Patient.PatientIdentity, exist.Patient.PatientInfo.CallingName);

          // The new session is stored only when the workflow helper produces a create-consultation
          // state. Otherwise the session is cleared from the helper and the thread stays
          // unchanged.
          if (_workflowStateHelper.GetCreateConsultationState(session, context) != null)
            return exist.WithCurrentSmsSession(session);

          Log.Error("Patient Thread: Could not create session for patient");
          _workflowStateHelper.ClearSession(session);
          return exist;
        }, "BeginSms"
      );
      
      // Reads the session back from the model rather than using the local key, so the caller gets
      // whatever the update stored, including a session set by another call.
      var sessionKey = ticketsModel.GetPatientThread(patientKey)?.CurrentSmsSession;

      if (sessionKey == null) {
        Log.Error("Patient Thread: Could not get find created SMS session");
      }

      return sessionKey;
    }

    /// <summary>
    /// True only when the identity is non-null, the patient's thread has a current SMS session,
    /// that session has a consultation state, and the state reports changes.
    /// </summary>
    public bool HasDraftSms(PatientIdentity patientIdentity) =>
      patientIdentity != null 
      && _dataModel.GetTicketsModelForCurrentOrg(nameof(HasDraftSms))?.TryGetPatientThread(patientIdentity) is { CurrentSmsSession: { } smsSession }
      && _workflowStateHelper.GetConsultationState(smsSession) is { } state
      && state.HasChanged();

    #endregion
  }
}
