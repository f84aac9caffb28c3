using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.DTO.ClinicianMessaging;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging {
    /// <summary>
    /// Returns true only when the conversation is assigned to the given user group. With a null
    /// group it is always false.
    /// </summary>
    public class UnassignedVisitor : AssigneeBase.IAssigneeVisitor<bool> {
        private readonly UserGroupSummary _userGroup;

        public UnassignedVisitor(UserGroupSummary? userGroup) {
            _userGroup = userGroup;
        }

        public bool Visit(UserAssignee assignee) => false; // Someone assigned to a user can never be classed as unassigned
        public bool Visit(UserGroupAssignee assignee) => assignee.UserGroup.Id == _userGroup?.UserGroupId;
        public bool Visit(UnknownAssignee assignee) => false; // Not sure what an unknown user is not sure assigned can be defined
    }
}
