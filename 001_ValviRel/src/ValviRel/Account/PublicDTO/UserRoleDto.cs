/*
 * Enumerates three user roles, with Member as the zero default.
 */
namespace Valvirel.Account.PublicDto
{
    public enum UserRoleDto
    {
        Member,
        Admin,
        Visitor
    }
}
