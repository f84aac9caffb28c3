using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A thread item that is a note: it can be unread for users and user groups, and can be
    /// replied to.
    /// </summary>
    public abstract class PatientThreadNoteBase<T> : PatientThreadItem<T>, IPatientThreadActionableNote
        where T : PatientThreadContentNoteBase
    {
        protected PatientThreadNoteBase(string serverId, DateTimeOffset createdAt, T message)
            : base(serverId, createdAt, message, false)
        {
        }

        public abstract PatientThreadUser GetUserForReplyTag();

        public abstract ImmutableArray<NoteSegment> GetSegmentsForReplyTags();

        public bool IsUnreadByCurrentUser() => Message.IsUnreadByCurrentUser();

        public bool IsUnreadForUserGroup(string userGroupId) => Message.IsUnreadForUserGroup(userGroupId);

        /// <summary>
        /// A group folder counts the group's state, a folder of several teams any of them, and any
        /// other folder the current user's own state.
        /// </summary>
        public bool IsUnreadForFolderContext(PatientThreadFolder folder)
        {
            if (folder?.UserGroup != null) return IsUnreadForUserGroup(folder.UserGroup.Id);
            if (folder != null && !folder.ChildEntityIds.IsDefaultOrEmpty) return folder.ChildEntityIds.Any(IsUnreadForUserGroup);
            return IsUnreadByCurrentUser();
        }

        /// <summary>A pushed note that asks for the current user's (or their groups') action is loaded in full.</summary>
        public bool NotePushShouldTriggerFullTicketLoad() => IsUnreadByCurrentUser() || Message.IsUnreadForCurrentUserGroups();
    }
}
