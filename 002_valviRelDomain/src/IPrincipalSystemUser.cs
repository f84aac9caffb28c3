/*
 * Read-only view of a principal-system user, where Id is nullable and UniqueId is a string.
 */
namespace valviRel.Domain
{
    public interface IPrincipalSystemUser
    {
        PrincipalSystemConnectionType ConnectionType { get; }

        int? Id { get; }

        string DisplayName { get; }

        string UniqueId { get; }

        UserRole Role { get; }
    }
}
