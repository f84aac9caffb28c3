/*
 * Records and queries successful registration for each pair of system name and principal system
 * identifier.
 */
namespace valviRel.SystemProvider
{
    public interface ISystemProviderRegisterSuccessPersistence
    {
        void RegisterSuccess(string systemName, string principalSystemIdentifier);
        bool HasEverRegisteredSuccess(string systemName, string principalSystemIdentifier);
    }
}
