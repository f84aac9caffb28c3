/*
 * Reads the current user and organisation as partner API types, each wrapped in
 * SystemProviderResult.
 */
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperUser
    {
        SystemProviderResult<PartnerApiUser> GetUser();

        SystemProviderResult<PartnerApiOrganisation> GetOrganisation();
    }
}
