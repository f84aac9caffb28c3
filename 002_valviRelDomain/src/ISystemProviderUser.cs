/*
 * Fetches the principal-system user and organisation, each through a plain and a Cached variant,
 * wrapped in WrappedResult.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public interface ISystemProviderUser
    {
        WrappedResult<IPrincipalSystemUser> GetUser();

        WrappedResult<IPrincipalSystemUser> GetCachedUser();

        WrappedResult<IPrincipalSystemOrganisation> GetOrganisation();

        WrappedResult<IPrincipalSystemOrganisation> GetCachedOrganisation();
    }
}
