namespace valviRel.Host.Services
{
    using System;
    using System.Linq;

    using Valvirel.Library.Extensions;

    using valviRel.Domain;
    using valviRel.GpClinicalSystem.PublicDto;
    using valviRel.ServiceLayer;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.SystemProvider.ALTATEC;

    using HttpResponseMessage = System.Net.Http.HttpResponseMessage;

    /// <summary>
    /// Selects the ALTATEC partner server address and supplier id for the configured location from the
    /// cached integration secret.
    /// </summary>
    public class AltatecPartnerCredentialsProvider: IntegrationsSecretsProvider<AltatecPartnerApiCredentials>, IAltatecCredentialsProvider
    {
        public AltatecPartnerCredentialsProvider(
            IApiConstants apiConstants,
            IApiClient apiClient,
            IReadAppSettings appSettings,
            IIdentityProvider identityProvider)
            : base(apiConstants, apiClient, appSettings, identityProvider)
        {}

        protected override string LogContext => "ALTATEC Secrets";

        /// <summary>
        /// Fetches the credentials blob and caches it only when it deserializes to a non-null value.
        /// </summary>
        protected override (bool ShouldCache, AltatecPartnerApiCredentials secret) _LoadSecretFromWeb()
        {
            var (success, response) = _HandleResponse((api, clientRef) => api.GetAltatecPartnerCredentialsBlob(clientRef));

            // No response means nothing to cache; the success flag is passed through unchanged.
            return response == null ? (success, null) : _CacheIfNotNull(JSONHelpers.Deserialize<AltatecPartnerApiCredentials>(response.Value.Item3));
        }

        /// <summary>
        /// Null when there is no cached secret, the location setting is not a valid location, or no
        /// entry matches that location.
        /// </summary>
        public (string Url, string SupplierId)? GetPartnerConnectionDetails()
        {
            var location = _GetCurrentLocationDetails();
            return location == null ? default((string Url, string SupplierId)?) : (location.ServerAddress, location.SupplierId).AsNullable();
        }

        private AltatecLocationPartnerDetails _GetCurrentLocationDetails()
        {
            var details = _TryGetCachedSecret()?.Credentials;
            var location = _GetLocation();

            // A null location matches no entry, so an invalid setting yields null rather than an
            // arbitrary entry.
            return details?.FirstOrDefault(x => x.Location.Equals(location));
        }

        /// <summary>
        /// Returns the location if it's valid, and null otherwise
        /// </summary>
        private AltatecLocationDetails.LocationType? _GetLocation()
        {
            return _GetAppSettingsLocation().TryCastEnumDirect<AltatecLocationDetails.LocationType>();
        }
    }
}
