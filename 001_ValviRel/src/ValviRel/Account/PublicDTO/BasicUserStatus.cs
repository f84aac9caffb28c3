/*
 * Enumerates four user statuses, with Unapproved as the zero default value.
 */
namespace Valvirel.Account.PublicDto
{
    public enum BasicUserStatus
    {
        Unapproved,
        Approved,
        Archived,
        Deleted,
    }
}
