/*
 * Applies ticket commands (assign, done, reopen, urgency, label, patient match and unmatch) to
 * patient threads held in _storePatientTickets, and exposes the _ticks subjects as subscribable
 * event channels. Each ticket command follows the same path. It reads the ticket's current
 * patient, assignee and urgency, builds a TicketSummary and a state-change note, writes that note
 * into a cloned thread through the store, and then publishes the note on _ticksThreadChange. The
 * command returns the same note inside a Success result, so callers and subscribers receive the
 * same object. The On and Notify methods only subscribe callers to those subjects.
 */
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Appointment.PublicDto;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Services.PatientThreadService;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using valviRel.Shared.DTO.DemographicsControlState;
using valviRel.Shared.DTO.ExternalEmail.Request;
using static Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Reads the ticket's patient and current urgency, then stores the new assignee and always
        /// clears the done flag. Assigning a finished ticket therefore reopens it in the stored
        /// summary.
        /// </summary>
        public PatientThreadTicketCommandResult ChangeAssignee(PatientThreadAssignTicket request)
        {
            var assignee = request.Assignee;
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            var isUrgent = _GetUrgentStateOfTicket(ticketPatientId, identity);

            // IsDone is not passed, so the summary attached to the note leaves it null, even
            // though the stored summary receives false.
            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isUrgent: isUrgent);
            var update = _CreateStateChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.Assignment, ticketSummary);

            // A ticket with no recorded urgency is stored as non-urgent. For example, a null
            // isUrgent becomes false here.
            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: false, isUrgent: isUrgent ?? false, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Keeps the current assignee and urgency, and records a Done note with the done flag set.
        /// </summary>
        public PatientThreadTicketCommandResult MarkTicketDone(PatientTicketMarkDone request)
        {
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            var isUrgent = _GetUrgentStateOfTicket(ticketPatientId, identity);
            PatientThreadAssignee assignee = _GetAssigneeForTicket(ticketPatientId, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isDone: true, isUrgent: isUrgent);
            var update = _CreateStateChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.Done, ticketSummary);

            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: true, isUrgent: isUrgent ?? false, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Mirrors MarkTicketDone, but records a ReOpened note and clears the done flag.
        /// </summary>
        public PatientThreadTicketCommandResult ReOpenTicket(PatientTicketReOpenTicket request)
        {
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            PatientThreadAssignee assignee = _GetAssigneeForTicket(ticketPatientId, identity);
            var isUrgent = _GetUrgentStateOfTicket(ticketPatientId, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isDone: false, isUrgent: isUrgent);
            var update = _CreateStateChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.ReOpened, ticketSummary);

            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: false, isUrgent: isUrgent ?? false, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// The assignee and urgency lookups receive null as the patient id. The note carries the
        /// target patient id but a null assignee, while the summary inside it keeps the looked-up
        /// assignee.
        /// </summary>
        public PatientThreadTicketCommandResult MatchTicketToPatient(PatientThreadMatchTicketWithExternalIdentity request)
        {
            var patientId = request.PatientExternalIdentity;
            var identity = request.TicketIdentity;

            PatientThreadAssignee assignee = _GetAssigneeForTicket(null, identity);
            var isUrgent = _GetUrgentStateOfTicket(null, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isDone: false, isUrgent: isUrgent);
            var update = _CreateStateChangeNote(patientId, null, PatientThreadContentTicketStateChangeNote.TicketState.PatientMatch, ticketSummary);

            // The match is stored before the optional timer is set up, so the scheduled unmatch
            // below always follows a completed match.
            _UpdateWithTicketMatchToPatient(identity, patientId, update);

            // When _enableAutoUnmatchingMatchedTickets is set, a one-shot timer unmatches the
            // ticket five seconds later. It reads assignee and urgency again when it fires, so
            // changes made during those five seconds are carried into the unmatch summary. The
            // subscription returned by Subscribe is discarded.
            if (_enableAutoUnmatchingMatchedTickets)
            {
                Observable.Timer(TimeSpan.FromSeconds(5)).Subscribe(_ =>
                {
                    PatientThreadAssignee currentAssignee = _GetAssigneeForTicket(null, identity);
                    var currentIsUrgent = _GetUrgentStateOfTicket(null, identity);

                    TicketSummary unmatchSummary = _CreateTicketSummary(identity, currentAssignee, isDone: false, isUrgent: currentIsUrgent);
                    var unmatchUpdate = _CreateStateChangeNote(null, null, PatientThreadContentTicketStateChangeNote.TicketState.UnmatchPatient, unmatchSummary);

                    _UpdateWithTicketUnmatchedFromPatient(identity, unmatchUpdate);
                });
            }

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Records an UnmatchPatient note whose patient id and assignee are both null, leaving the
        /// current assignee only inside the summary.
        /// </summary>
        public PatientThreadTicketCommandResult UnmatchTicketFromPatient(PatientThreadUnmatchTicket request)
        {
            var identity = request.TicketIdentity;

            PatientThreadAssignee assignee = _GetAssigneeForTicket(null, identity);
            var isUrgent = _GetUrgentStateOfTicket(null, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isDone: false, isUrgent: isUrgent);
            var update = _CreateStateChangeNote(null, null, PatientThreadContentTicketStateChangeNote.TicketState.UnmatchPatient, ticketSummary);

            _UpdateWithTicketUnmatchedFromPatient(identity, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Urgency is not read here but forced to true. The done flag is also stored as false, so
        /// marking a finished ticket urgent reopens it.
        /// </summary>
        public PatientThreadTicketCommandResult MarkTicketUrgent(PatientTicketMarkUrgent request)
        {
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            PatientThreadAssignee assignee = _GetAssigneeForTicket(ticketPatientId, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isUrgent: true);
            var update = _CreateStateChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.Urgent, ticketSummary);

            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: false, isUrgent: true, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Same as MarkTicketUrgent with urgency forced to false. It also stores the done flag as
        /// false.
        /// </summary>
        public PatientThreadTicketCommandResult MarkTicketNonUrgent(PatientTicketMarkNonUrgent request)
        {
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            PatientThreadAssignee assignee = _GetAssigneeForTicket(ticketPatientId, identity);

            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isUrgent: false);
            var update = _CreateStateChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.NonUrgent, ticketSummary);

            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: false, isUrgent: false, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Builds a conversation-label note carrying request.LabelCode and the Done state, and
        /// stores the ticket with its done flag set to true. Current assignee and urgency are kept.
        /// </summary>
        public PatientThreadTicketCommandResult AddLabelToTicket(AddLabelRequest request)
        {
            var identity = request.TicketIdentity;

            var ticketPatientId = _TryGetTicketPatient(identity);
            var isUrgent = _GetUrgentStateOfTicket(ticketPatientId, identity);
            PatientThreadAssignee assignee = _GetAssigneeForTicket(ticketPatientId, identity);
            TicketSummary ticketSummary = _CreateTicketSummary(identity, assignee, isDone: true, isUrgent: isUrgent);
            var update = _CreateConversationLabelChangeNote(ticketPatientId, assignee, PatientThreadContentTicketStateChangeNote.TicketState.Done, ticketSummary, request.LabelCode);

            _UpdateWithTicketAssignmentAndItem(identity, ticketPatientId, assignee, isDone: true, isUrgent: isUrgent ?? false, update);

            return PatientThreadTicketCommandResult.Success(update);
        }

        /// <summary>
        /// Shared write path for commands that leave the ticket under its current patient. It maps
        /// the patient id, clones the existing thread, edits the matching ticket on the copy and
        /// returns the copy to the store. It then publishes the note.
        /// </summary>
        private void _UpdateWithTicketAssignmentAndItem(TicketIdentity identity, PatientExternalIdentityDto patientId, PatientThreadAssignee assignee, bool isDone, bool isUrgent, PatientThreadItemUpdate update)
        {
            _storePatientTickets.UpdateThreadForPatient(PatientIdentityMapper.MapToPatientId(patientId), existing =>
            {
                var copy = existing.Clone();
                copy.Update(identity, ticket =>
                {
                    var ticketSummary = ticket.TicketSummary;
                    // UpdateSummaryWith runs first, so the three explicit assignments below take
                    // precedence for assignee, done and urgent, whatever the note set for them.
                    ticketSummary.UpdateSummaryWith(update);
                    ticketSummary.Assignee = assignee;
                    ticketSummary.IsDone = isDone;
                    ticketSummary.IsUrgent = isUrgent;
                    // Add's result is assigned back, so the note is appended as the ticket's
                    // newest item.
                    ticket.Items = ticket.Items.Value.Add(update);
                });

                return copy;
            });

            // Publishing after the store call means subscribers are notified only once the thread
            // already contains the note.
            _ticksThreadChange.SafeOnNext(update);
        }

        /// <summary>
        /// The store supplies both the existing thread and the patient record. Detach yields the
        /// ticket to move, which then gets the matched patient and has the note appended to its
        /// items.
        /// </summary>
        private void _UpdateWithTicketMatchToPatient(TicketIdentity identity, PatientExternalIdentityDto patientId, PatientThreadItemUpdate update)
        {
            _storePatientTickets.MatchTicketToPatient(PatientIdentityMapper.MapToPatientId(patientId), (existing, patient) =>
            {
                var copy = existing.Detach(identity);
                copy.TicketSummary.UpdateSummaryWith(update);
                copy.Patient = patient;
                copy.Items = copy.Items.Value.Add(update);

                return copy;
            });

            _ticksThreadChange.SafeOnNext(update);
        }

        /// <summary>
        /// Unlike matching, the store is keyed by the ticket identity alone. The patient value the
        /// store passes in is assigned to the detached ticket.
        /// </summary>
        private void _UpdateWithTicketUnmatchedFromPatient(TicketIdentity identity, PatientThreadItemUpdate update)
        {
            _storePatientTickets.UnmatchTicketFromPatient(identity, (existing, patient) =>
            {
                var copy = existing.Detach(identity);
                copy.TicketSummary.UpdateSummaryWith(update);
                copy.Patient = patient;
                copy.Items = copy.Items.Value.Add(update);

                return copy;
            });

            _ticksThreadChange.SafeOnNext(update);
        }

        /// <summary>
        /// patientThreadItemIds must hold a value, because .Value on an empty nullable throws
        /// InvalidOperationException. Each id goes through the selector from _ChangeItemUserState,
        /// and null results are dropped. For example, three ids where two change gives Success with
        /// two messages; zero changes gives Failed.
        /// </summary>
        private PatientThreadTicketCommandResult _ProcessNoteTagsRequest(ImmutableArray<string>? patientThreadItemIds, Func<NoteUserState, NoteUserState> fnUpdateExisting, Func<PatientThreadUser, NoteUserState> fnCreate)
        {
            var changedMessages = patientThreadItemIds.Value.Select(_ChangeItemUserState(fnUpdateExisting, fnCreate)).FilterNotNullImmutableArray();

            if (!changedMessages.Any())
            {
                return PatientThreadTicketCommandResult.Failed();
            }

            return PatientThreadTicketCommandResult.Success(changedMessages);
        }

        /// <summary>
        /// The action is never stored or invoked, and the empty disposable makes unsubscribing a
        /// no-op.
        /// </summary>
        public IDisposable OnDisconnected(Action action)
        {
            return Disposable.Empty;
        }

        /// <summary>
        /// Each On and Notify method subscribes the action to one subject through SafeObservable
        /// and returns that subscription. Disposing the returned value detaches the action.
        /// </summary>
        public IDisposable OnMachineChangeStatus(Action<MachineConnectedStatus> action)
        {
            return _ticksMachineStatusChanged.SafeObservable().Subscribe(action);
        }

        public IDisposable OnPatientThreadNoteTyping(Action<NoteTypingReceive> action)
        {
            return _ticksTyping.SafeObservable().Subscribe(action);
        }

        public IDisposable OnThreadActive(Action<ThreadActiveReceive> action)
        {
            return _ticksThreadActive.SafeObservable().Subscribe(action);
        }

        public IDisposable OnUserGroupChanged(Action<PatientThreadUserGroupChanged> action)
        {
            return _ticksUserGroupChanged.SafeObservable().Subscribe(action);
        }

        /// <summary>
        /// This channel receives every note published by the ticket commands and by
        /// _PerformChangeOnItem.
        /// </summary>
        public IDisposable OnPatientThreadItemChanged(Action<PatientThreadItemTransport> action)
        {
            return _ticksThreadChange.SafeObservable().Subscribe(action);
        }

        public IDisposable OnEmailConversationChanged(Action<ConversationUpdate> action)
        {
            return _ticksConversationChange.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyFeatureUsageRemainingCount(Action<FeatureUsageRemaining> action)
        {
            return _ticksFeatureUsageRemaining.SafeObservable().Subscribe(action);
        }

        /// <summary>
        /// The remaining methods follow the same one-subject-per-method pattern, each for a
        /// different kind of work notification.
        /// </summary>
        public IDisposable PatientDemographicWorkRequested(Action<PatientDemographicsSyncWork> action)
        {
            return _ticksDemographicWorkRequest.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyRecordAccessWorkAvailable(Action<PatientRecordViewWorkAvailable> action)
        {
            return _ticksRecordViewWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyWriteToRecordWorkAvailable(Action<WriteToRecordWorkAvailable> action)
        {
            return _ticksWriteToRecordWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyFetchDemographicsWorkAvailable(Action<FetchDemographicsWorkAvailable> action)
        {
            return _ticksFetchDemographicsWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyAppointmentBookWorkAvailable(Action<AppointmentBookWorkAvailable> action)
        {
            return _ticksAppointmentBookWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyAppointmentCancelWorkAvailable(Action<AppointmentCancelWorkAvailable> action)
        {
            return _ticksAppointmentCancelWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyBookableAppointmentBookWorkAvailable(Action<SelfBookScrapeWorkAvailable> action)
        {
            return _ticksBookableAppointmentBookWorkNotify.SafeObservable().Subscribe(action);
        }

        public IDisposable NotifyAppointmentPatientBookingWorkAvailable(Action<SelfBookPatientBookingWorkAvailable> action)
        {
            return _ticksAppointmentPatientBookingWorkNotify.SafeObservable().Subscribe(action);
        }

        /// <summary>
        /// Optional parameters left out stay null in the summary. For example, ChangeAssignee
        /// passes only isUrgent, so IsDone and LastUpdated are null.
        /// </summary>
        private TicketSummary _CreateTicketSummary(TicketIdentity identity, PatientThreadAssignee assignee = null, bool? isDone = null, bool? isUrgent = null, DateTimeOffset? lastUpdated = null) => new TicketSummary
        {
            Identity = identity,
            Assignee = assignee,
            IsDone = isDone,
            IsUrgent = isUrgent,
            LastUpdated = lastUpdated
        };

        /// <summary>
        /// Locates the ticket holding itemId and lets fnModifyCopy edit the cloned thread.
        /// fnModifyCopy receives the copy together with the ticket and item read from the
        /// unmodified model. The returned update is captured from inside the store callback; if the
        /// callback never runs, null is returned.
        /// </summary>
        private PatientThreadItemUpdate _PerformChangeOnItem(string itemId, Func<PatientThreadTicketModel, PatientThreadTicketDetails, PatientThreadItem, PatientThreadItemUpdate> fnModifyCopy)
        {
            PatientThreadItemUpdate update = null;
            _storePatientTickets.UpdateThreadForItemId(itemId, model =>
            {
                var copy = model.Clone();

                // Items are converted with GetPatientThreadItemFromType, and OfType skips any that
                // are not PatientThreadItem. Single requires exactly one ticket to contain the id,
                // and SingleOrDefault requires at most one match per ticket. Otherwise LINQ throws
                // InvalidOperationException.
                var ticketWithItem = model.Tickets.Select(x => (x, x.Items.Value.Select(ti => ti.GetPatientThreadItemFromType()).OfType<PatientThreadItem>().SingleOrDefault(i => i.Id == itemId))).Single(x => x.Item2 != null);
                update = fnModifyCopy(copy, ticketWithItem.Item1, ticketWithItem.Item2);
                // Unlike the other update helpers, this publishes inside the store callback,
                // before the copy is handed back to the store.
                _ticksThreadChange.SafeOnNext(update);

                return copy;
            });

            return update;
        }
    }
}
