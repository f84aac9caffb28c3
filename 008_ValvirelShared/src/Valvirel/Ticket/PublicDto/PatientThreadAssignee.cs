/*
 * Says who a patient thread is assigned to, a user or a user group, with Type telling which of the
 * two id fields holds the value.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadAssignee
    {
        /// <summary>
        /// None is 0, the value a new instance gets when it is built without a factory.
        /// </summary>
        public enum AssigneeType
        {
            None = 0,
            User = 1,
            UserGroup = 2
        }

        public AssigneeType Type { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string UserId { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string UserGroupId { get; set; }

        /// <summary>
        /// Sets only UserId, so UserGroupId stays null and is left out of the JSON.
        /// </summary>
        public static PatientThreadAssignee ForUser(string userId)
        {
            return new PatientThreadAssignee { Type = AssigneeType.User, UserId = userId };
        }

        public static PatientThreadAssignee ForUserGroup(string groupId)
        {
            return new PatientThreadAssignee { Type = AssigneeType.UserGroup, UserGroupId = groupId };
        }
    }
}
