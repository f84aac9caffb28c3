using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Serilog;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    /// <summary>
    /// Asks the server for the ALTATEC organisations of the current user on this machine; a failed
    /// call gives none.
    /// </summary>
    public class AltatecSystemOrganisationLookup : IAltatecSystemOrganisationLookup
    {
        private readonly IApiClient _apiClient;
        private readonly IApplicationContextProvider _applicationContextProvider;

        public AltatecSystemOrganisationLookup(IApiClient apiClient, IApplicationContextProvider applicationContextProvider)
        {
            _apiClient = apiClient;
            _applicationContextProvider = applicationContextProvider;
        }

        public async Task<ImmutableArray<AltatecOrganisationDetails>> LoadAltatecOrganisationDetailsForCurrentUser()
        {
            var result = await _apiClient.GetAltatecOrganisationUserDetailsWithResponse(_applicationContextProvider.GetContext().MachineId ?? "");
            if (!result.Success)
                Log.Warning("Altatec GPSoC: could not load the organisation details: {error}", result.ToStatusCodeError());

            return result.Success ? result.Result?.Organisations ?? ImmutableArray<AltatecOrganisationDetails>.Empty : ImmutableArray<AltatecOrganisationDetails>.Empty;
        }

        public async Task<int?> LoadCdbFromNationalCode(string nationalCode) =>
            (await LoadAltatecOrganisationDetailsForCurrentUser()).FirstOrDefault(x => x.NationalCode == nationalCode && x.CDB.HasValue)?.CDB;

        public void OnConnectedToPrincipalSystem(string nationalCode, string userLogOnName, string userDisplayName, bool usedServerCachedData) =>
            Log.Information("Altatec GPSoC: connected to {nationalCode} (server details used: {usedServerCachedData})", nationalCode, usedServerCachedData);
    }
}
