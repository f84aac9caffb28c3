/*
 * Gives SystmOne a stable per-user id by returning the Id of the current user from the identity
 * provider.
 */
using valviRel.ServiceLayer.Interfaces;
using valviRel.SystemProvider.SystmOne;

namespace valviRel.Host.Services;

public class UserIdProvider : ISystmOneStableUserIdProvider
{
    private readonly IIdentityProvider _identityProvider;

    public UserIdProvider(IIdentityProvider identityProvider)
    {
        _identityProvider = identityProvider;
    }

    public string GetStableIdForUser() => _identityProvider.GetUser().Id;
}
