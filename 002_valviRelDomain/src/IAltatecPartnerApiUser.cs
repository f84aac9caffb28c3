/*
 * A principal-system user that also carries a security name.
 */
namespace valviRel.Domain
{
    public interface IAltatecPartnerApiUser : IPrincipalSystemUser
    {
        string SecurityName { get; }
    }
}
