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
    /// <summary>
    /// Resolves the Vision supplier and system codes for the current environment from the cached
    /// integrations secret. Unlike SystmOne, there is no override here.
    /// </summary>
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

        public (string SupplierCode, string SystemCode)? GetVisionApiCodes()
        {
            var environment = _GetEnvironment();

            VisionEnvironmentDetails details = _TryGetCachedSecret()?.Credentials
                ?.FirstOrDefault(c => c.Environment == environment);
            
            // A missing cache, credential list or matching entry all end here, returned as null
            // rather than a failure result.
            if (details == null)
            {
                return null;
            }
            
            return ( details.SupplierCode, details.SystemCode ).AsNullable();
        }

        /// <summary>
        /// Same location-to-environment mapping as SystmOne: Development and LocalDebug use Test,
        /// and unknown locations throw.
        /// </summary>
        private VisionEnvironmentDetails.EnvironmentType _GetEnvironment()
        {
            LocationType locationType = _GetAppSettingsLocation();
            return locationType switch
            {
                LocationType.Release => VisionEnvironmentDetails.EnvironmentType.Live,
                LocationType.Preproduction => VisionEnvironmentDetails.EnvironmentType.Preproduction,
                LocationType.Test => VisionEnvironmentDetails.EnvironmentType.Test,
                LocationType.Development => VisionEnvironmentDetails.EnvironmentType.Test,
                LocationType.LocalDebug => VisionEnvironmentDetails.EnvironmentType.Test,
                _ => throw new ArgumentOutOfRangeException(nameof(locationType), locationType, "Unexpected location type")
            };
        }
    }
}
