namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Whom a clinician email conversation is assigned to; callers branch on the kind through a
    /// visitor.
    /// </summary>
    public abstract class AssigneeBase
    {
        public interface IAssigneeVisitor<out T>
        {
            T Visit(UserAssignee assignee);
            T Visit(UserGroupAssignee assignee);
            T Visit(UnknownAssignee assignee);
        }

        public abstract string Name { get; }

        public abstract T Accept<T>(IAssigneeVisitor<T> visitor);
    }

    public class UserAssignee : AssigneeBase
    {
        public UserAssignee(PatientThreadUser user) => User = user;

        public PatientThreadUser User { get; }
        public override string Name => User?.Name ?? string.Empty;
        public override T Accept<T>(IAssigneeVisitor<T> visitor) => visitor.Visit(this);
    }

    public class UserGroupAssignee : AssigneeBase
    {
        public UserGroupAssignee(PatientThreadUserGroup userGroup) => UserGroup = userGroup;

        public PatientThreadUserGroup UserGroup { get; }
        public override string Name => UserGroup?.Name ?? string.Empty;
        public override T Accept<T>(IAssigneeVisitor<T> visitor) => visitor.Visit(this);
    }

    public class UnknownAssignee : AssigneeBase
    {
        public override string Name => "Unknown";
        public override T Accept<T>(IAssigneeVisitor<T> visitor) => visitor.Visit(this);
    }
}
