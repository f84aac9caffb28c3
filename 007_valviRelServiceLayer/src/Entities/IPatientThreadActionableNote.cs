/*
 * A note in a patient thread, with its server and unique ids, creation time and content type. It
 * has unread checks for the current user, a user group or a folder context, and sender display
 * text. It also gives the user and segments used for reply tags and for a text summary, and a flag
 * for when a pushed note should trigger a full ticket load.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public interface IPatientThreadActionableNote
    {
        string ServerId { get; }
        string UniqueId { get; }
        DateTimeOffset CreatedAt { get; }
        PatientThreadContentType Type { get; }
        bool IsUnreadByCurrentUser();
        bool IsUnreadForUserGroup(string userGroupId);
        bool IsUnreadForFolderContext(PatientThreadFolder folder);
        string GetSenderDisplay();
        bool NotePushShouldTriggerFullTicketLoad();
        PatientThreadUser GetUserForReplyTag();
        ImmutableArray<NoteSegment> GetSegmentsForReplyTags();
        ImmutableArray<NoteSegment> GetSegmentsForTextSummary();
    }
}
