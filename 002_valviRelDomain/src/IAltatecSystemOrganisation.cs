/*
 * A principal-system organisation extended with an integer CDB property.
 */
namespace valviRel.Domain
{
    public interface IAltatecSystemOrganisation : IPrincipalSystemOrganisation
    {
        int CDB { get; }
    }
}
