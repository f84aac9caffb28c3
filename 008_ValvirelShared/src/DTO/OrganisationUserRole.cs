/*
 * Organisation roles; None is 0, so an unset role is not Member.
 */
namespace valviRel.Shared.DTO;

public enum OrganisationUserRole
{
    None,
    Member,
    Admin,
    Visitor
}
