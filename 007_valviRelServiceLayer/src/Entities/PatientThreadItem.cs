/*
 * Defines the thread entries for notes: a markdown generic note shown under a supplied sender
 * name, and a user note built from text and tag segments. Each entry class reads its content class
 * through Message. The segment classes are what callers get back from the reply-tag and
 * text-summary methods: a generic note yields one plain-text segment, while a user note hands back
 * its own segments unchanged. A patient-plus-ticket pair derives a combined identity, and an
 * extension orders per-user read states for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadGenericNote : PatientThreadNoteBase<PatientThreadContentGenericNote>
    {
        public PatientThreadGenericNote(string serverId, DateTimeOffset createdAt, PatientThreadContentGenericNote message)
            : base(serverId, createdAt, message)
        {
        }
        /// <summary>
        /// The sender name comes from the content, not from a user object, so there is no user to
        /// offer as a reply tag below.
        /// </summary>
        public override string GetSenderDisplay() => Message.DisplaySender;

        public override PatientThreadUser GetUserForReplyTag() => null;

        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => ImmutableArray<NoteSegment>.Empty;

        /// <summary>
        /// Markdig reduces the markdown to plain text, so formatting marks such as ** are stripped
        /// and the whole body becomes a single text segment.
        /// </summary>
        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary() => ImmutableArray.Create<NoteSegment>(new NoteTextSegment(Markdig.Markdown.ToPlainText(Message.Markdown)));
    }

    public class PatientThreadContentGenericNote : PatientThreadContentNoteBase
    {
        public enum GenericNoteTheme
        {            
            Information,
            Warning,
            Alarm
        }
        
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.GenericNote;
        
        public PatientThreadContentGenericNote(
            bool isFromCurrentUser, 
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            string markdown,
            string displaySender,
            GenericNoteTheme theme
        ) : base(isFromCurrentUser, noteUserStates, noteUserGroupStates)
        {
            Markdown = markdown;
            DisplaySender = displaySender;
            Theme = theme;
        }

        public string Markdown
        { get; }
        
        public string DisplaySender
        { get; }
        
        public GenericNoteTheme Theme
        { get; }
    }

    public class PatientThreadNote : PatientThreadNoteBase<PatientThreadContentNote>
    {
        public PatientThreadNote(string serverId, DateTimeOffset createdAt, PatientThreadContentNote message)
            : base(serverId, createdAt, message)
        {
        }

        public override string GetSenderDisplay() => Message.Sender.Name;

        public override PatientThreadUser GetUserForReplyTag() => Message.Sender;
        
        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => Message.Segments;
        
        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary() => Message.Segments;
        
        /// <summary>
        /// Reads the flag set at construction rather than scanning the segments, so it is
        /// independent of what UserWithIdIsMentioned finds for the current user's id.
        /// </summary>
        public bool CurrentUserIsMentioned() => Message.CurrentUserIsDirectlyNoteTagged;
        
        /// <summary>
        /// Only direct user tags count; group tag segments and text segments are ignored, and ids
        /// are compared with ordinal string equality. Example: segments [text, tag(user "u1"),
        /// group tag] return true for "u1".
        /// </summary>
        public bool UserWithIdIsMentioned(string userId) => Message.Segments
            .OfType<NoteTagSegment>()
            .Any(x=> x.User.Id == userId );  
    }

    public class PatientThreadContentNote : PatientThreadContentNoteBase
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.Note;
        
        public PatientThreadContentNote(
            PatientThreadUser sender,
            bool isFromCurrentUser,
            ImmutableArray<NoteSegment> segments,
            bool currentUserIsDirectlyNoteTagged,
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates
        ) 
            : base(isFromCurrentUser, noteUserStates, noteUserGroupStates)
        {
            Sender = sender;
            Segments = segments;
            CurrentUserIsDirectlyNoteTagged = currentUserIsDirectlyNoteTagged;
        }

        public PatientThreadUser Sender
        { get; }
        
        public ImmutableArray<NoteSegment> Segments
        { get; }
        
        public bool CurrentUserIsDirectlyNoteTagged
        { get; }
    }

    public class PatientThreadPatientTicket
    {
        public PatientThreadPatientTicket(
            PatientThreadPatient patient,
            PatientThreadTicket ticket
        )
        {
            Patient = patient;
            Ticket = ticket;
        }
        
        public PatientThreadPatient Patient
        { get; }
        
        public PatientThreadTicket Ticket
        { get; }
        
        /// <summary>
        /// A new identity is built on each read from Patient.Key and Ticket.Identity, so both
        /// Patient and Ticket must be non-null when this is read.
        /// </summary>
        public PatientTicketIdentity PatientTicketIdentity => new PatientTicketIdentity(
            Patient.Key,
            Ticket.Identity
           );

    }

    /// <summary>
    /// Base for the pieces a note body is split into; Type lets callers branch on the kind of
    /// segment.
    /// </summary>
    public abstract class NoteSegment
    {
        public enum SegmentType
        {
            None,
            Text,
            Tag,
            UserGroupTag
        }

        public abstract SegmentType Type { get; }
        /// <summary>
        /// Text segments return their text as the key, and tag segments return the tagged user's or
        /// group's id, or null when that user or group is missing.
        /// </summary>
        public abstract string GetKey();
    }

    public class NoteTextSegment : NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.Text;
        
        public NoteTextSegment(string text)
        {
            Text = text;
        }

        public override string GetKey()
        {
            return Text;
        }

        public string Text
        { get; }
        
    }

    public class NoteTagSegment : NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.Tag;
        
        public NoteTagSegment(PatientThreadUser user)
        {
            User = user;
        }

        public override string GetKey()
        {
            return User?.Id;
        }

        public PatientThreadUser User
        { get; }
        
    }
    public class NoteUserGroupTagSegment: NoteSegment
    {
        public override SegmentType Type { get; } = SegmentType.UserGroupTag;

        public NoteUserGroupTagSegment(PatientThreadUserGroup userGroup)
        {
            UserGroup = userGroup;
        }

        public override string GetKey()
        {
            return UserGroup?.Id;
        }

        public PatientThreadUserGroup UserGroup { get; }
    }

    public static class TaggedUserReadReceiptExtensions
    {
        public static ImmutableArray<NoteUserState> OrderByReadStatus(
            this IEnumerable<NoteUserState> items
        )
        {
            // Read entries come first, then entries ordered by read time ascending, with a missing
            // ReadAt sorted last via MaxValue, then by user name and email as tie-breakers.
            // Example: read at 09:00, read at 10:00, unread, in that order.
            return items.OrderByDescendingSafe(x => x.HasRead)
                .ThenBySafe(x => x.ReadAt ?? DateTimeOffset.MaxValue)
                .ThenBySafe(x => x.User.Name)
                .ThenBySafe(x => x.User.Email)
                .ToImmutableArray();
        }
    }
}
