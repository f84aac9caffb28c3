using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>One user's read and archive state for a note.</summary>
    public class NoteUserState
    {
        public NoteUserState(PatientThreadUser user, bool requestsAction, bool read, DateTimeOffset? readTimestamp,
            bool isArchived, DateTimeOffset? archivedAt)
        {
            User = user;
            IsCurrentUser = requestsAction;
            HasRead = read;
            ReadAt = readTimestamp;
            IsArchived = isArchived;
            ArchivedAt = archivedAt;
        }

        public PatientThreadUser User { get; }
        /// <summary>The state belongs to the signed-in user, so the note asks for their action.</summary>
        public bool IsCurrentUser { get; }
        public bool HasRead { get; }
        public DateTimeOffset? ReadAt { get; }
        public bool IsArchived { get; }
        public DateTimeOffset? ArchivedAt { get; }
    }

    /// <summary>One user group's archive state for a note.</summary>
    public class NoteUserGroupState
    {
        public NoteUserGroupState(PatientThreadUserGroup userGroup, bool isCurrentUserMember, bool isArchived, DateTimeOffset? archivedAt)
        {
            UserGroup = userGroup;
            IsCurrentUserMember = isCurrentUserMember;
            IsArchived = isArchived;
            ArchivedAt = archivedAt;
        }

        public PatientThreadUserGroup UserGroup { get; }
        public bool IsCurrentUserMember { get; }
        public bool IsArchived { get; }
        public DateTimeOffset? ArchivedAt { get; }
    }
}
