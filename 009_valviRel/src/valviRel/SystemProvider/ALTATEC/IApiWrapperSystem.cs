using valviRel.Domain;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperSystem
    {
        /// <summary>
        /// If we have created a connection
        /// </summary>
        bool HasConnection { get; }

        /// <summary>
        /// Identifier for the connection
        /// </summary>
        int? Cdb { get; }

        /// <summary>
        /// Registers with the running session; the overload below uses explicit logon details.
        /// </summary>
        SystemProviderResult<RegistrationResult> Register();

        /// <summary>
        /// Used when stored partner credentials are available.
        /// </summary>
        SystemProviderResult<RegistrationResult> RegisterWithLogonDetails(string username, string password);

        /// <summary>
        /// Closes the connection
        /// </summary>
        SystemProviderResult<Unit> CloseConnection();
    }
}
