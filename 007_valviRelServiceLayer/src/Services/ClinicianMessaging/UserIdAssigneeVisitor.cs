/*
 * Gives the assigned user's id for user assignees, and null for group and unknown assignees.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging {
    public class UserIdAssigneeVisitor : AssigneeBase.IAssigneeVisitor<string?> {
        public string Visit(UserAssignee assignee) => assignee.User.Id;
        public string? Visit(UserGroupAssignee assignee) => null;
        public string? Visit(UnknownAssignee assignee) => null;
    }
}
