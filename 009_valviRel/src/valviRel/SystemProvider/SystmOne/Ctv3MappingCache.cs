/*
 * Keeps a lazily loaded lookup from SNOMED codes to CTV3 medical codes fetched through the API
 * client. FetchMappings replaces the whole dictionary, and GetMapping starts it on first use.
 * GetMapping returns null when the load fails or a code has no mapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net.Http.Json;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.SystemProvider.SystmOne;

public class Ctv3MappingCache
{
    private readonly IApiClient _apiClient;
    private ImmutableDictionary<string, MedicalCode> _ctv3Mappings;
    
    public Ctv3MappingCache(IApiClient apiClient)
    {
        _apiClient = apiClient;
    }

    public async Task FetchMappings()
    {
        var responseMessage = await _apiClient.GetCtv3Mappings();
        var mappings = await responseMessage.Result.Content.ReadFromJsonAsync<List<CtvMapping>>();
        // If two entries share a snomedCode, ToImmutableDictionary throws, and GetMapping treats
        // that as a failed load.
        _ctv3Mappings = mappings.ToImmutableDictionary(c => c.snomedCode, c =>
            new MedicalCode(c.ctv3Code, Scheme.CTV3, string.Empty));
    }

    public MedicalCode GetMapping(string snomed)
    {
        if (_ctv3Mappings == null)
        {
            Log.Information("CTV3 mappings not cached, fetching now", snomed);
            var timeout = TimeSpan.FromSeconds(20);
            bool loaded;
            // Blocks for up to 20 seconds. A timeout or a thrown fetch returns null, and each
            // later call starts a new fetch while the field is still null.
            try { loaded = FetchMappings().Wait(timeout); }
            catch (AggregateException) { loaded = false; }
            if (!loaded)
            {
                Log.Warning("Failed to load CTV3 mappings, cannot check if remapping exists for {snomedCode}", snomed);
                return null;
            }
        }
        return _ctv3Mappings.ContainsKeySafe(snomed) ? _ctv3Mappings[snomed] : null;
    }
}

public record CtvMapping(string snomedCode, string ctv3Code);
