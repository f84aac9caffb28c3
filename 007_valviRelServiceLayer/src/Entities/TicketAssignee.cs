using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>Whom a conversation is assigned to: a user or a user group, never both.</summary>
    public sealed class TicketAssignee : IEquatable<TicketAssignee>
    {
        private TicketAssignee(PatientThreadUser user, PatientThreadUserGroup userGroup)
        {
            User = user;
            UserGroup = userGroup;
        }

        public static TicketAssignee FromUser(PatientThreadUser user) => new TicketAssignee(user, null);

        public static TicketAssignee FromUserGroup(PatientThreadUserGroup userGroup) => new TicketAssignee(null, userGroup);

        public PatientThreadUser User { get; }
        public PatientThreadUserGroup UserGroup { get; }

        public T Map<T>(Func<PatientThreadUser, T> fnUser, Func<PatientThreadUserGroup, T> fnUserGroup)
            => User != null ? fnUser(User) : fnUserGroup(UserGroup);

        public bool Equals(TicketAssignee other) => other is not null && Equals(User, other.User) && Equals(UserGroup, other.UserGroup);

        public override bool Equals(object obj) => obj is TicketAssignee other && Equals(other);

        public override int GetHashCode() => User?.GetHashCode() ?? UserGroup?.GetHashCode() ?? 0;
    }
}
