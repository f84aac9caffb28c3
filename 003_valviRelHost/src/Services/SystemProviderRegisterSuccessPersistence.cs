/*
 * Remembers for each signed-in user that registration with a principal system succeeded, and
 * answers whether it ever did. Results are kept in local persistence, keyed by the user Id and a
 * system description.
 */
using valviRel.ServiceLayer.Interfaces;
using valviRel.SystemProvider;
using Serilog;

namespace valviRel.Host.Services
{
    public class SystemProviderRegisterSuccessPersistence : ISystemProviderRegisterSuccessPersistence
    {
        private readonly ILocalPersistence _localPersistence;
        private readonly IIdentityProvider _identityProvider;

        public SystemProviderRegisterSuccessPersistence(ILocalPersistence localPersistence,
            IIdentityProvider identityProvider)
        {
            _localPersistence = localPersistence;
            _identityProvider = identityProvider;
        }

        public void RegisterSuccess(string systemName, string principalSystemIdentifier)
        {
            var userId = _identityProvider.GetUser().Id;

            // Without a user Id nothing is stored, and the matching check below returns false in
            // the same case.
            if (userId == null)
            {
                Log.Warning("SystemProviderRegisterSuccessPersistence: Expected userId to be set when registering with principal system");
                return;
            }

            _localPersistence.SetRegisteredSuccessForUser(userId, _GetPrincipalSystemDetails(systemName, principalSystemIdentifier));
        }

        public bool HasEverRegisteredSuccess(string systemName, string principalSystemIdentifier)
        {
            var userId = _identityProvider.GetUser().Id;

            if (userId == null)
            {
                Log.Warning("SystemProviderRegisterSuccessPersistence: Expected userId to be set when checking for previous successful registrations with principal system");
                return false;
            }

            return _localPersistence.GetRegisteredSuccessForUser(userId, _GetPrincipalSystemDetails(systemName, principalSystemIdentifier));
        }

        /// <summary>
        /// Builds the description used as the stored key: system "Lab" with identifier "42" gives
        /// "Lab: 42". Both methods must build it the same way for a stored success to be found.
        /// </summary>
        private static string _GetPrincipalSystemDetails(string systemName, string principalSystemIdentifier)
        {
            return systemName + ": " + principalSystemIdentifier;
        }
    }
}
