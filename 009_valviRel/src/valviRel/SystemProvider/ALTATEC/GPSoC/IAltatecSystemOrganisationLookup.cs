using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.GpClinicalSystem.PublicDto;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    /// <summary>
    /// The ALTATEC organisations (national code, CDB, GPSoC user credentials) the server holds for
    /// the current user and machine.
    /// </summary>
    public interface IAltatecSystemOrganisationLookup
    {
        Task<ImmutableArray<AltatecOrganisationDetails>> LoadAltatecOrganisationDetailsForCurrentUser();

        Task<int?> LoadCdbFromNationalCode(string nationalCode);

        void OnConnectedToPrincipalSystem(string nationalCode, string userLogOnName, string userDisplayName, bool usedServerCachedData);
    }
}
