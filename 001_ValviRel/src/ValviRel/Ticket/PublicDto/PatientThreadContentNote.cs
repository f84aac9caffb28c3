/*
 * Describes a staff note in a patient thread and the string keys that tag thread entries by kind.
 * A note's body is a NoteSegments, which keeps text, user tags and user-group tags in three
 * separate arrays. Each segment carries an Order and a fixed SegmentType. Per-user and per-group
 * state arrays are omitted from JSON output when they are null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Valvirel.Ticket.PublicDto.Conversations;
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Ticket.PublicDto
{
    public static class PatientThreadExtendedType
    {
        /// <summary>
        /// CallerMemberName makes the compiler pass the name of the member whose initializer makes
        /// the call, so each field below holds its own name (UserCreated holds "UserCreated").
        /// Renaming a field therefore changes the string it stores.
        /// </summary>
        static string _Caller([System.Runtime.CompilerServices.CallerMemberName] string caller = null)
            => caller;

        public static readonly string UserCreated = _Caller();
        public static readonly string FailedDeliveryReceipt = _Caller();
        public static readonly string FloreyCondition = _Caller();
        public static readonly string PatientSingleResponse = _Caller();
        public static readonly string VideoConsult = _Caller();
        public static readonly string Assignment = _Caller();
        public static readonly string TicketDone = _Caller();
        public static readonly string TicketReOpen = _Caller();
        public static readonly string PatientTriageRequest = _Caller();
        public static readonly string TicketUrgent = _Caller();
        public static readonly string TicketNonUrgent = _Caller();
        public static readonly string MatchPatient = _Caller();
        public static readonly string UnmatchPatient = _Caller();
        public static readonly string UserToPatientSms = _Caller();
        public static readonly string UserToPatientEmail = _Caller();
        public static readonly string GenericNote = _Caller();
        public static readonly string PatientAppointmentRequest = _Caller();
        public static readonly string UserToPatientNhsAppMessage = _Caller();
    }

    public class PatientThreadContentNote : PatientThreadContent
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.Note;
        public string CreatedByUserId { get; set; }
        public NoteSegments Segments { get; set; }

        /// <summary>
        /// With System.Text.Json, a null array here leaves the property out of the output entirely,
        /// while an empty array is written as [].
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<NoteUserState>? UserStates { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }
    }

    public class NoteSegments
    {
        /// <summary>
        /// Builds a new instance on every read with all three arrays set to empty rather than null,
        /// so code reading an Empty note need not check for null.
        /// </summary>
        public static NoteSegments Empty
        {
            get
            {
                return new NoteSegments()
                {
                    Texts = ImmutableArray<NoteTextSegment>.Empty,
                    Tags = ImmutableArray<NoteTagSegment>.Empty,
                    UserGroupTags = ImmutableArray<NoteUserGroupTagSegment>.Empty
                };
            }
        }

        /// <summary>
        /// Nullable wrappers let null (not supplied) stay distinct from an empty array; only Empty
        /// guarantees non-null values.
        /// </summary>
        public ImmutableArray<NoteTextSegment>? Texts { get; set; }

        public ImmutableArray<NoteTagSegment>? Tags { get; set; }

        public ImmutableArray<NoteUserGroupTagSegment>? UserGroupTags { get; set; }
    }

    public abstract class NoteSegment
    {
        /// <summary>
        /// Segments are split by kind into separate arrays, so Order is the only shown field that
        /// places a segment relative to segments of the other kinds.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Each subclass fixes this through a property initializer, so the value cannot be changed
        /// after construction.
        /// </summary>
        public abstract SegmentType Type { get; }

        public enum SegmentType
        {
            None = 0,
            Text = 1,
            Tag = 2,
            UserGroupTag = 3
        }
    }

    public class NoteTextSegment : NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.Text;

        public string Text { get; set; }
    }

    public class NoteTagSegment : NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.Tag;

        public string UserId { get; set; }
    }

    public class NoteUserGroupTagSegment : NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.UserGroupTag;

        public string UserGroupId { get; set; }
    }
}
