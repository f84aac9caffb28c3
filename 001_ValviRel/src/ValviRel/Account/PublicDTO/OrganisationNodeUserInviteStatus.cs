/*
 * Enumerates eight invite lifecycle states, numbered implicitly from Outstanding at zero.
 */
namespace Valvirel.Account.PublicDto
{
    public enum OrganisationNodeUserInviteStatus
    {
        Outstanding,
        Accepted,
        Declined,
        Withdrawn,
        Expired,
        Requested,
        Failed,
        AutoApproved
    }
}
