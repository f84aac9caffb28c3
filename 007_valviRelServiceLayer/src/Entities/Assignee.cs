namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Whom a message's replies (or a Florey's answers) go to: a user or a user group, by id.
    /// </summary>
    public class Assignee
    {
        private Assignee(string userId, string userGroupId)
        {
            UserId = userId;
            UserGroupId = userGroupId;
        }

        public static Assignee FromUser(string userId) => new Assignee(userId, null);

        public static Assignee FromUserGroup(string userGroupId) => new Assignee(null, userGroupId);

        public string UserId { get; }
        public string UserGroupId { get; }

        public Domain.Assignee ToDomain() => new Domain.Assignee(UserId, UserGroupId);
    }
}
