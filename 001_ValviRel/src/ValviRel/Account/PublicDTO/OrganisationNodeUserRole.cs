/*
 * Enumerates node user roles; Admin, fixed at zero, is the only member.
 */
namespace Valvirel.Account.PublicDto
{
    public enum OrganisationNodeUserRole
    {
        Admin = 0
    }
}
