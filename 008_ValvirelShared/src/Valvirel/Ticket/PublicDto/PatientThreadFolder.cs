/*
 * Names a thread list to show: whose folder it is (a user, a user group or the practice feed) and
 * which view (inbox or archive). Each factory sets the id that matches its folder and leaves the
 * other one null.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadFolder
    {
        /// <summary>
        /// PracticeFeed has no factory here, so set FolderType directly for it.
        /// </summary>
        public enum Folder
        {
            None = 0,
            User = 1,
            UserGroup = 2,
            PracticeFeed = 3
        }

        public enum View
        {
            None = 0,
            Inbox = 1,
            Archive = 2
        }

        public Folder FolderType { get; set; }
        public View ViewType { get; set; }
        public string UserId { get; set; }
        public string UserGroupId { get; set; }

        /// <summary>
        /// The user factories set only UserId, and the group factories set only UserGroupId.
        /// </summary>
        public static PatientThreadFolder UserArchive(string userId)
        {
            return new PatientThreadFolder { FolderType = Folder.User, ViewType = View.Archive, UserId = userId };
        }

        public static PatientThreadFolder UserInbox(string userId)
        {
            return new PatientThreadFolder { FolderType = Folder.User, ViewType = View.Inbox, UserId = userId };
        }

        public static PatientThreadFolder UserGroupInbox(string userGroupId)
        {
            return new PatientThreadFolder { FolderType = Folder.UserGroup, ViewType = View.Inbox, UserGroupId = userGroupId };
        }

        public static PatientThreadFolder UserGroupArchive(string userGroupId)
        {
            return new PatientThreadFolder { FolderType = Folder.UserGroup, ViewType = View.Archive, UserGroupId = userGroupId };
        }
    }
}
