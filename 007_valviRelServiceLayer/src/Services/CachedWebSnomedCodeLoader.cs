/*
 * Looks up a SNOMED medical code by concept id. It answers from an in-memory cache held by this
 * instance when it can. Otherwise it asks the API client and stores a successful answer as a
 * MedicalCode, so later lookups for that id skip the API.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using valviRel.Desktop.Shared.Interfaces;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public class CachedWebSnomedCodeLoader : IWebSnomedCodeLoader
    {
        private readonly IApiClient _apiClient;

        private readonly ConcurrentDictionary<string, MedicalCode> _mapCodeCache = new();

        public CachedWebSnomedCodeLoader(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<WrappedResult<MedicalCode>> GetSnomedCodeByConceptId(string conceptId)
        {
            var cachedItem = _mapCodeCache.TryGet(conceptId);
            if (cachedItem != null)
            {
                return WrappedResult.Create(cachedItem);
            }

            var result = await _apiClient.GetSnomedCodeByConceptIdWithResponse(conceptId);
            // Failures are returned without being cached, so a later call for the same id asks the
            // API again.
            if (result.Success is false)
            {
                return result.MapFail<MedicalCode>();
            }
            // If two calls fetch the same id at once, GetOrAdd keeps the value that reached the
            // cache first, and both callers get that stored instance.
            var value =  _mapCodeCache.GetOrAdd(conceptId, _ => new MedicalCode(result.Result.ConceptId, Scheme.SNOMED, result.Result.Term, result.Result.DescriptionId));

            return WrappedResult.Create(value);
        }

    }
}
