/*
 * Builds an IAltatecGPSoCPrincipleSystem for a given IAltatecSystemOrganisation.
 */
using valviRel.Domain;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IAltatecGPSoCPrincipleSystemFixedServerOnlyFactory
    {
        IAltatecGPSoCPrincipleSystem Create(IAltatecSystemOrganisation org);
    }
}
