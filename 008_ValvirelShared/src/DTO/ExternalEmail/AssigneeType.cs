/*
 * Assignee kinds, a user or a user group; None is 0.
 */
namespace valviRel.Shared.DTO.ExternalEmail;

public enum AssigneeType
{
    None,
    User,
    UserGroup
}
