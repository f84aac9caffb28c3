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
    /// <summary>
    /// Resolves SystmOne credentials for the current environment from the cached integrations
    /// secret, with an environment-variable key override when internal tools are enabled.
    /// </summary>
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
            var environment = _GetEnvironment();
            
            // Picks the first credential entry whose environment matches; a missing cache, list or
            // matching entry all yield null here.
            var secretFromStorage = _TryGetCachedSecret()?.Credentials
                ?.FirstOrDefault(c => c.Environment == environment)?.ApiKey;

            var secret = secretFromStorage;

            // The override applies only with internal tools enabled, and a null, empty or
            // whitespace variable leaves the stored key in place.
            if (_appSettings.ValviRelInternalToolsEnabled)
            {
                var apiKeyOverride = Environment.GetEnvironmentVariable("S1_API_KEY");
                if (apiKeyOverride != null && !apiKeyOverride.IsNullEmptyOrWhiteSpace())
                {
                    secret = apiKeyOverride;
                }
            }

            // A null key, from no stored entry and no usable override, becomes a failed result
            // rather than an exception.
            return secret == null
                ? WrappedResult.Fail<string>("Unable to get SystmOne credentials")
                : WrappedResult.Create(secret);
        }

        protected override string LogContext => "SystmOne";

        /// <summary>
        /// Development and LocalDebug share the Test environment with Test; any location not listed
        /// throws instead of guessing.
        /// </summary>
        protected SystmOneEnvironmentDetails.EnvironmentType _GetEnvironment()
        {
            LocationType locationType = _GetAppSettingsLocation();
            return locationType switch
            {
                LocationType.Release => SystmOneEnvironmentDetails.EnvironmentType.Live,
                LocationType.Preproduction => SystmOneEnvironmentDetails.EnvironmentType.Preproduction,
                LocationType.Test => SystmOneEnvironmentDetails.EnvironmentType.Test,
                LocationType.Development => SystmOneEnvironmentDetails.EnvironmentType.Test,
                LocationType.LocalDebug => SystmOneEnvironmentDetails.EnvironmentType.Test,
                _ => throw new ArgumentOutOfRangeException(nameof(locationType), locationType, "Unexpected location type")
            };
        }
    }
}
