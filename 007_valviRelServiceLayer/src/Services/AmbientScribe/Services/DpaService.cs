/*
 * Reports whether a workspace has an accepted, unrevoked agreement of the requested type. The
 * answer comes from the API, and positive answers are kept in an in-memory cache for two hours.
 * Negative answers and failed calls are not cached, so each such check calls the API again.
 */
using Valvirel.Account.PublicDto;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using System;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Services
{
    public class DpaService : IDpaService
    {
        private IApiClient _apiClient;
        private readonly MemoryCache _dpaSignedCache;

        public DpaService(IApiClient apiClient)
        {
            _apiClient = apiClient;
            _dpaSignedCache = new MemoryCache("DpaSignedCache");
        }

        public async ValueTask<bool> IsDpaSigned(int? workspaceId)
        {
            if (!workspaceId.HasValue)
            {
                return false;
            }

            // The cache key is the workspace id as text, so 42 becomes "42". Only the key's
            // presence is tested; the stored value is never read.
            var cachedResult = _dpaSignedCache.Contains(workspaceId.ToString());

            if (cachedResult)
            {
                return true;
            }

            var response = await _apiClient.GetWorkspaceAgreementByTypeWithResponse(workspaceId.Value, "TandemDataProtectionAgreement");

            if (!response.Success || response.Result == null)
            {
                return false;
            }

            // Check that the date accepted isn't null and the date revoked is null
            if (response.Result.DateOfAcceptance == null || response.Result.DateOfRevocation != null)
            {
                return false;
            }

            // The expiry is absolute, two hours after this call. Once it passes, the next check
            // queries the API again.
            _dpaSignedCache.Add(workspaceId.ToString(), "", DateTimeOffset.Now.AddHours(2));
            return true;
        }
    }
}
