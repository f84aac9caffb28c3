using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Content of a note: who wrote it, and the read state of each tagged user and user group.
    /// </summary>
    public abstract class PatientThreadContentNoteBase : PatientThreadContent
    {
        protected PatientThreadContentNoteBase(bool isFromCurrentUser, ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates)
        {
            IsFromCurrentUser = isFromCurrentUser;
            NoteUserStates = noteUserStates.IsDefault ? ImmutableArray<NoteUserState>.Empty : noteUserStates;
            NoteUserGroupStates = noteUserGroupStates.IsDefault ? ImmutableArray<NoteUserGroupState>.Empty : noteUserGroupStates;
        }

        public bool IsFromCurrentUser { get; }
        public ImmutableArray<NoteUserState> NoteUserStates { get; }
        public ImmutableArray<NoteUserGroupState> NoteUserGroupStates { get; }

        public bool IsUnreadByCurrentUser() => NoteUserStates.Any(x => x.IsCurrentUser && !x.HasRead);

        public bool IsUnreadForUserGroup(string userGroupId)
            => NoteUserGroupStates.Any(x => x.UserGroup?.Id == userGroupId && !x.IsArchived);

        public bool IsUnreadForCurrentUserGroups() => NoteUserGroupStates.Any(x => x.IsCurrentUserMember && !x.IsArchived);
    }
}
