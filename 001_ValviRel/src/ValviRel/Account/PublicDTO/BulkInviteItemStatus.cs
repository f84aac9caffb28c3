/*
 * Enumerates nine per-item outcomes of a bulk invite, numbered implicitly from Invited at zero
 * through ServerError.
 */
namespace Valvirel.Account.PublicDto
{
    public enum BulkInviteItemStatus
    {
        Invited,
        InvitedArchivedUser,
        AutoApproval,
        AlreadyAMember,
        ExistingInvite,
        DuplicateEmailAddress,
        InvalidEmailFormat,
        EmailDomainNotAllowed,
        ServerError
    }
}
