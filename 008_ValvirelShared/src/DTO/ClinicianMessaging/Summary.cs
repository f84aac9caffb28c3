using System.Collections.Immutable;
using valviRel.Shared.DTO.ClinicianMessaging.Conversations;

namespace valviRel.Shared.DTO.ClinicianMessaging;

public class Summary
{
    /// <summary>
    /// These three have no initialiser and may be null, unlike UserGroups, which starts as Empty.
    /// </summary>
    public NotificationState NotificationState { get; set; }

    /// <summary>
    ///  Notification state which considers conversations without user groups.
    /// </summary>
    public NotificationState UnassignedNotificationState { get; set; }

    /// <summary>
    /// Notification state which considers conversations assigned to the current user.
    /// </summary>
    public NotificationState AssignedToUserNotificationState{ get; set; }

    public ImmutableArray<UserGroupSummary> UserGroups { get; set; } = ImmutableArray<UserGroupSummary>.Empty;
}

public class UserGroupSummary
{
    public string UserGroupId { get; set; }
    public bool CurrentUserIsInUserGroup { get; set; }
    /// <summary>
    /// The type is nested inside PatientThreadUserGroup.
    /// </summary>
    public PatientThreadUserGroup.UserGroupType UserGroupType { get; set; }
}
