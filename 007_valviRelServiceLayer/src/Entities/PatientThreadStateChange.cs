/*
 * Represents a ticket state change, such as an assignment, done, re-open, urgency change, patient
 * match or outcome, as a note in the thread. The entry renders the same event in two ways. The
 * thread summary is built from segments, with the creator and assignee as tag segments, while the
 * notification is a flat string that uses only names. The content also carries write events, which
 * can be narrowed to those written to a given patient.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadStateChange : PatientThreadNoteBase<PatientThreadContentStateChange>
    {
        public PatientThreadStateChange(string serverId, DateTimeOffset createdAt, PatientThreadContentStateChange content)
            : base(serverId, createdAt, content)
        {
        }

        /// <summary>
        /// Falls back to the bot name both when there is no creator and when the creator's Name is
        /// null.
        /// </summary>
        public override string GetSenderDisplay() => Message.CreatedBy?.Name ?? "valviRel Bot";

        public override PatientThreadUser GetUserForReplyTag() => null;

        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => ImmutableArray<NoteSegment>.Empty;

        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary()
        {
            // Each case builds an array that may hold null for a missing creator or assignee; this
            // local helper passes it through FilterNotNullImmutableArray before returning.
            ImmutableArray<NoteSegment> ToSummary(NoteSegment[] segments) => segments.FilterNotNullImmutableArray();

            // The creator becomes a user tag segment; with no creator this stays null.
            var by = Message.CreatedBy is PatientThreadUser user ? new NoteTagSegment(user) : default;

            switch (Message.Event)
            {
                case PatientThreadContentStateChange.EventType.Assignment:
                    // Map receives one lambda that builds a user tag and one that builds a group
                    // tag, and with no assignee the last slot is null. Example result: [creator
                    // tag, " assigned the conversation to ", assignee tag].
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" assigned the conversation to "), Message.Assignee?.Map(u => (NoteSegment)new NoteTagSegment(u), ug => (NoteSegment)new NoteUserGroupTagSegment(ug))});
                case PatientThreadContentStateChange.EventType.TicketDone:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" marked the conversation Done")});
                case PatientThreadContentStateChange.EventType.TicketReOpened:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" re-opened the conversation")});
                case PatientThreadContentStateChange.EventType.TicketUrgent:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" marked the conversation as urgent")});
                case PatientThreadContentStateChange.EventType.TicketNonUrgent:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" marked the conversation as not urgent")});
                case PatientThreadContentStateChange.EventType.MatchPatient:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" matched the conversation to a patient")});
                case PatientThreadContentStateChange.EventType.UnmatchPatient:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" unmatched the conversation from a patient")});
                case PatientThreadContentStateChange.EventType.OutcomeSelected:
                    return ToSummary(new NoteSegment[] { by, new NoteTextSegment(" recorded the outcome as")});
            }
            // Reached for None or any value not listed above.
            throw new ArgumentOutOfRangeException();
        }
        
        public string GetNotificationDisplay()
        {
            // A null creator name interpolates as an empty string, giving text such as " marked a
            // conversation Done".
            var by = Message.CreatedBy?.Name;
            switch (Message.Event)
            {
                case PatientThreadContentStateChange.EventType.Assignment:
                    var ug = Message.Assignee?.UserGroup;
                    // Any assignee without a user group is shown as "you"; a group named Reception
                    // gives "... assigned a conversation to the Reception".
                    var who = ug is PatientThreadUserGroup ? $"the {ug.Name}" : "you";
                    return $"{by} assigned a conversation to {who}";
                case PatientThreadContentStateChange.EventType.TicketDone:
                    return $"{by} marked a conversation Done";
                case PatientThreadContentStateChange.EventType.TicketReOpened:
                    return $"{by} re-opened a conversation";
                case PatientThreadContentStateChange.EventType.TicketUrgent:
                    return $"{by} marked a conversation as urgent";
                case PatientThreadContentStateChange.EventType.TicketNonUrgent:
                    return $"{by} marked a conversation as not urgent";
                case PatientThreadContentStateChange.EventType.MatchPatient:
                    return $"{by} matched a conversation to a patient";
                case PatientThreadContentStateChange.EventType.UnmatchPatient:
                    return $"{by} unmatched a conversation from a patient";
                case PatientThreadContentStateChange.EventType.OutcomeSelected:
                    return $"{by} add a label from a patient";
            }
            // None and any unlisted event throw here, as in the summary method.
            throw new ArgumentOutOfRangeException();
        }
    }

    public class PatientThreadContentStateChange : PatientThreadContentNoteBase
    {
        public enum EventType
        {
            None,
            Assignment,
            TicketDone,
            TicketReOpened,
            TicketUrgent,
            TicketNonUrgent,
            MatchPatient,
            UnmatchPatient,
            OutcomeSelected,
        }

        public override PatientThreadContentType Type { get; } = PatientThreadContentType.TicketEvent;
        /// <summary>
        /// Starts empty, and the constructor replaces it with the argument or, when that is null,
        /// with Empty again, so omitting the argument yields an empty array.
        /// </summary>
        public ImmutableArray<PatientThreadWriteEvent> WriteEvents { get; } = ImmutableArray<PatientThreadWriteEvent>.Empty;

        public PatientThreadContentStateChange(
            bool isFromCurrentUser,
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            EventType eventType,
            PatientThreadUser createdBy,
            TicketAssignee assignee,
            string conversationLabel = default,
            ImmutableArray<PatientThreadWriteEvent>? writeEvents = default
        ) : base(
            isFromCurrentUser,
            noteUserStates,
            noteUserGroupStates
        )
        {
            CreatedBy = createdBy;
            Event = eventType;
            Assignee = assignee;
            ConversationLabel = conversationLabel;
            WriteEvents = writeEvents ?? ImmutableArray<PatientThreadWriteEvent>.Empty;
        }

        public EventType Event
        { get; }
        
        public PatientThreadUser CreatedBy
        { get; }
        
        public TicketAssignee Assignee
        { get; }
        
        public string ConversationLabel
        { get; }
        
        /// <summary>
        /// An unmatched patient always yields an empty array; otherwise only events whose WrittenTo
        /// identifies the same patient are kept.
        /// </summary>
        public ImmutableArray<PatientThreadWriteEvent> WriteEventsForPatient(PatientIdentity patient)
            => WriteEvents.FilterToImmutableArray(x => patient.IsUnmatched() ? false : x.WrittenTo.IdentifiesSamePatient(patient));
    }
}
