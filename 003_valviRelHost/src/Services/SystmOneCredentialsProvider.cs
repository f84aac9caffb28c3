/*
 * Supplies the SystmOne API key from integration secrets that this provider loads and caches
 * through its base class. The credentials blob is fetched from the web and deserialized into
 * SystmOneCredentials. The key is taken from the entry whose environment matches the configured
 * location. When internal tools are enabled, a non-blank S1_API_KEY environment variable replaces
 * the stored key.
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
using valviRel.SystemProvider.SystmOne;

namespace valviRel.Host.Services
{
    public class SystmOneCredentialsProvider
        : IntegrationsSecretsProvider<SystmOneCredentials>, ISystmOneApiKeyProvider
    {
        public SystmOneCredentialsProvider(
            IApiConstants apiConstants,
            IApiClient apiClient,
            IReadAppSettings appSettings,
            IIdentityProvider identityProvider
        )
            : base(apiConstants, apiClient, appSettings, identityProvider) { }

        public WrappedResult<string> GetSystmOneApiKey()
        {
            // This runs first, so an unsupported location throws before any cached secret is read.
            var environment = _GetEnvironment();
            
            // This is null when there is no cached secret, no credentials list, or no entry for
            // this environment.
            var secretFromStorage = _TryGetCachedSecret()?.Credentials
                ?.FirstOrDefault(c => c.Environment == environment)?.ApiKey;

            var secret = secretFromStorage;

            // The override applies only with internal tools on; otherwise the stored key stands
            // even if S1_API_KEY is set.
            if (_appSettings.ValviRelInternalToolsEnabled)
            {
                var apiKeyOverride = Environment.GetEnvironmentVariable("S1_API_KEY");
                if (apiKeyOverride != null && !apiKeyOverride.IsNullEmptyOrWhiteSpace())
                {
                    secret = apiKeyOverride;
                }
            }

            // Null means neither the store nor the override gave a key, for example no Production
            // entry and no override.
            return secret == null
                ? WrappedResult.Fail<string>("Unable to get SystmOne credentials")
                : WrappedResult.Create(secret);
        }

        protected override string LogContext => "SystmOne";

        /// <summary>
        /// Fetches the credentials blob and caches it only when it deserializes to a non-null value.
        /// </summary>
        protected override (bool ShouldCache, SystmOneCredentials secret) _LoadSecretFromWeb()
        {
            // If the call yields no response, its success flag is returned with no secret;
            // otherwise the third tuple item is deserialized.
            var (success, response) = _HandleResponse((api, clientRef) => api.GetSystmOneCredentialsBlob(clientRef));

            return response == null ? (success, null) : _CacheIfNotNull(JSONHelpers.Deserialize<SystmOneCredentials>(response.Value.Item3));
        }

        /// <summary>
        /// Development uses the Development environment and the live locations Production; any location
        /// not listed throws instead of guessing.
        /// </summary>
        protected SystmOneEnvironmentDetails.EnvironmentType _GetEnvironment()
        {
            LocationType locationType = _GetAppSettingsLocation();
            return locationType switch
            {
                LocationType.Development => SystmOneEnvironmentDetails.EnvironmentType.Development,
                LocationType.EnglandAndNI or LocationType.Wales or LocationType.Jersey => SystmOneEnvironmentDetails.EnvironmentType.Production,
                _ => throw new ArgumentOutOfRangeException(nameof(locationType), locationType, "Unexpected location type")
            };
        }
    }
}
