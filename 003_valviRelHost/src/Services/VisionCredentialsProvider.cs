/*
 * Supplies the Vision supplier and system codes from integration secrets that are loaded and
 * cached through the base class. The credentials blob is fetched from the web and deserialized
 * into VisionCredentials. Both codes come from the entry that matches the environment derived from
 * the configured location.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.SystemProvider.INPS.ApiWrapper;

namespace valviRel.Host.Services
{
    public class VisionCredentialsProvider
        : IntegrationsSecretsProvider<VisionCredentials>, IVisionApiCodesProvider
    {
        protected override string LogContext { get; } = "Vision";

        public VisionCredentialsProvider(
            IApiConstants apiConstants,
            IApiClient apiClient,
            IReadAppSettings appSettings,
            IIdentityProvider identityProvider
        )
            : base(apiConstants, apiClient, appSettings, identityProvider) { }

        /// <summary>
        /// Fetches the credentials blob and caches it only when it deserializes to a non-null value.
        /// </summary>
        protected override (bool ShouldCache, VisionCredentials secret) _LoadSecretFromWeb()
        {
            // When no response comes back, the call's success flag is returned with a null secret;
            // otherwise the third tuple item holds the JSON to deserialize.
            var (success, response) = _HandleResponse((api, clientRef) => api.GetVisionCredentialsBlob(clientRef));

            return response == null ? (success, null) : _CacheIfNotNull(JSONHelpers.Deserialize<VisionCredentials>(response.Value.Item3));
        }

        public (string SupplierCode, string SystemCode)? GetVisionApiCodes()
        {
            // This is computed before the cache lookup, so an unsupported location throws rather
            // than returning null.
            var environment = _GetEnvironment();

            VisionEnvironmentDetails details = _TryGetCachedSecret()?.Credentials
                ?.FirstOrDefault(c => c.Environment == environment);
            
            // No cached secret, no credentials list, or no entry for this environment all end
            // here; callers get null, not a failure.
            if (details == null)
            {
                return null;
            }
            
            // Both codes come from the same matching entry and are converted to the nullable
            // return type.
            return ( details.SupplierCode, details.SystemCode ).AsNullable();
        }

        /// <summary>
        /// Same location-to-environment mapping as SystmOne: Development uses Development, the live
        /// locations Production, and unknown locations throw.
        /// </summary>
        private VisionEnvironmentDetails.EnvironmentType _GetEnvironment()
        {
            LocationType locationType = _GetAppSettingsLocation();
            return locationType switch
            {
                LocationType.Development => VisionEnvironmentDetails.EnvironmentType.Development,
                LocationType.EnglandAndNI or LocationType.Wales or LocationType.Jersey => VisionEnvironmentDetails.EnvironmentType.Production,
                _ => throw new ArgumentOutOfRangeException(nameof(locationType), locationType, "Unexpected location type")
            };
        }
    }
}
