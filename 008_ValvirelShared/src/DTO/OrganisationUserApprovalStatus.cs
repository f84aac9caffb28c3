/*
 * Approval states; None is 0, distinct from Unapproved at 1.
 */
namespace valviRel.Shared.DTO;

public enum OrganisationUserApprovalStatus
{
    None,
    Unapproved,
    Approved,
    Archived
}
