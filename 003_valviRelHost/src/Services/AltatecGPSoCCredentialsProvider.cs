/*
 * Supplies ALTATEC GPSoC connection details, request signatures and proxied SOAP calls, each tied
 * to the location type read from app settings. The credentials blob is fetched through the base
 * secrets provider via _LoadSecretFromWeb and read back with _TryGetCachedSecret, from which
 * GetGPSoCDetails picks the entry whose location matches. SignGetCurrentPatientRequest asks the
 * API to sign a digest and keeps the per-location signatures it gets back in a small concurrent
 * cache keyed by that digest. GetSoapResponse builds a proxy request, sends it synchronously
 * through the API client and turns the HTTP reply into a TransactionResult, with Failed as the
 * fallback.
 */
namespace valviRel.Host.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Net;
    using System.Xml;

    using Valvirel.Library.Extensions;

    using valviRel.Domain;
    using valviRel.GpClinicalSystem.PublicDto;
    using valviRel.ServiceLayer;
    using valviRel.ServiceLayer.Entities;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.SystemProvider.ALTATEC.GPSoC;

    using HttpResponseMessage = System.Net.Http.HttpResponseMessage;
    using LocationType = valviRel.Domain.LocationType;

    using GPSoCAPI = valviRel.SystemProvider.ALTATEC.GPSoC.ApiType;
    using TransactionResult = valviRel.SystemProvider.ALTATEC.GPSoC.TransactionResult;

    /// <summary>
    /// The base class is parameterised with a reference-wrapped immutable array of per-location
    /// details, which is the type _LoadSecretFromWeb produces and whose Array the lookups below
    /// search.
    /// </summary>
    public class AltatecGPSoCCredentialsProvider: IntegrationsSecretsProvider<ImmutableArrayRef<AltatecGPSoCLocationDetails>>, IAltatecGPSoCCredentialsProvider
    {
        private readonly ISystemCalls _systemCalls;
        private readonly IApplicationContextProvider _applicationContextProvider;
        /// <summary>
        /// Maps a digest to the signatures returned for it; a null value records a signing call
        /// that counted as settled but carried no signatures, so later lookups of that digest
        /// return null without calling the API again.
        /// </summary>
        private readonly ConcurrentDictionary<string, ImmutableArrayRef<AltatecGPSoCGetCurrentPatientDetails>> _signatureCache;

        public AltatecGPSoCCredentialsProvider(
            ISystemCalls systemCalls,
            IApiConstants apiConstants,
            IApiClient apiClient,
            IReadAppSettings appSettings,
            IIdentityProvider identityProvider,
            IApplicationContextProvider applicationContextProvider)
            : base(apiConstants, apiClient, appSettings, identityProvider)
        {
            _systemCalls = systemCalls;
            _applicationContextProvider = applicationContextProvider;
            _signatureCache = new ConcurrentDictionary<string, ImmutableArrayRef<AltatecGPSoCGetCurrentPatientDetails>>();
            // Used as the prefix of this class's log messages.
            LogContext = "Altatec GPSoC";
        }

        protected override string LogContext { get; }

        /// <returns>The certificateName this installation uses</returns>
        public string GetCertificateName()
        {
            // The certificate name depends only on whether the configured location is a live one.
            return _appSettings.LocationType is LocationType.EnglandAndNI or LocationType.Wales or LocationType.Jersey ? "ValviRel" : "valvirel.com";
        }

        /// <summary>
        /// Returns null when the location cannot be mapped, no secret is cached or no entry
        /// matches; otherwise the server URI and supplier id of the matching entry.
        /// </summary>
        public (string Url, string CompanyId)? GetGPSoCDetails()
        {
            var location = _TryGetDetailsForLocation();
            return location == null ? default((string Url, string CompanyId)?) : (location.ServerUri, location.SupplierId).AsNullable();
        }

        /// <summary>
        /// The digest is the cache key, so repeated calls with the same digest reuse the signatures
        /// stored for it.
        /// </summary>
        public (string SecurityToken, string Signature)? SignGetCurrentPatientRequest(string digest)
        {
            var credentials = _TryGetSignaturesForLocation(digest);

            // Null covers a failed signing call, a cached null entry and a signature list with no
            // entry for the current location.
            return credentials == null ? default((string SecurityToken, string Signature)?) : (credentials.SecurityToken, credentials.Signature);
        }

        public TransactionResult GetSoapResponse(string nationalCode, string userLogonName, GPSoCAPI type, ImmutableArray<ApiParameter> parameters)
        {
            // An exception inside the lambda is logged at Error level and yields
            // TransactionResult.Failed; the trailing ?? also turns a null result into Failed.
            return PerformSafe.PerformWithDefault(() =>
                                                  {
                                                      var context = _applicationContextProvider.GetContext();
                                                      // Each call gets a fresh GUID idempotency token and
                                                      // the current local timestamp; location, API type
                                                      // and parameter types are converted with
                                                      // CastEnumDirect, a missing machine id is sent as an
                                                      // empty string and a missing chain version as null.
                                                      var request = new AltatecGPSoCProxyRequest
                                                                    {
                                                                        LocalTimestamp = _systemCalls.DateTimeOffsetNow,
                                                                        IdempotencyToken = Guid.NewGuid().ToString(),
                                                                        Location = _appSettings.LocationType.CastEnumDirect<AltatecLocationDetails.LocationType>(),
                                                                        NationalCode = nationalCode,
                                                                        UserLogonName = userLogonName,
                                                                        Type = type.CastEnumDirect<AltatecGPSoCProxyRequest.ApiType>(),
                                                                        Parameters = parameters.ToImmutableArray(x => new AltatecGPSoCProxyRequest.ApiParameter
                                                                                                                      {
                                                                                                                          Type = x.Type.CastEnumDirect<AltatecGPSoCProxyRequest.ApiParameter.ParameterType>(),
                                                                                                                          Value = x.Value
                                                                                                                      }),
                                                                        ClientVersion = context.ChainVersion?.ToString(),
                                                                        MachineId = context.MachineId ?? "",
                                                                        ValviRelOrgId = _identityProvider.GetOrganisation().ValviRelId,
                                                                        SessionId = ApplicationContext.ProcessKey.ToString()
                                                                    };

                                                      // Blocks on the task with .Result, so this method is
                                                      // synchronous for its callers.
                                                      var res = _apiClient.GetAltatecGPSoCSoapResponse(request).Result;

                                                      if (!res.Success)
                                                      {
                                                          Serilog.Log.Error($"{LogContext} {{method}} request: Failed with: {{statusCode}}", nameof(GetSoapResponse), res.Result?.StatusCode);
                                                          // With no HTTP response there is no status to
                                                          // report, so plain Failed is returned; otherwise the
                                                          // failing status code is kept without content.
                                                          return res.Result == null ? TransactionResult.Failed : TransactionResult.FromStatusCodeNoContent(res.Result.StatusCode);
                                                      }

                                                      // Decides how the body is exposed: for raw-XML types
                                                      // the body is read eagerly as a string, for every
                                                      // other type it becomes an XmlDocument built only
                                                      // when the lazy value is first read.
                                                      var loadFromRawXml = _LoadFromRawXml(type);

                                                      HttpStatusCode status = res.Result.StatusCode;

                                                      return loadFromRawXml
                                                                 ? TransactionResult.FromRawXml(status, res.Result.Content.ReadAsStringAsync().Result, true)
                                                                 : TransactionResult.FromDocument(
                                                                                                  status,
                                                                                                  LazyHelper.Create(() => PerformSafe.PerformNoLog(() =>
                                                                                                                                                   {
                                                                                                                                                       // This runs when the lazy value is first read, which
                                                                                                                                                       // can be after GetSoapResponse has returned, so it
                                                                                                                                                       // is covered by PerformSafe.PerformNoLog rather than
                                                                                                                                                       // by the outer PerformWithDefault.
                                                                                                                                                       var document = new XmlDocument();
                                                                                                                                                       document.Load(res.Result.Content.ReadAsStreamAsync().Result);
                                                                                                                                                       return document;
                                                                                                                                                   }),
                                                                                                                    true));
                                                  },
                                                  TransactionResult.Failed,
                                                  $"{LogContext} Failed to GetSoapResponse",
                                                  Serilog.Events.LogEventLevel.Error) ?? TransactionResult.Failed;
        }

        /// <summary>
        /// The first tuple item is the success flag from _HandleResponse when no response arrived,
        /// and otherwise whatever _CacheIfNotNull returns for the deserialized credentials.
        /// </summary>
        protected override (bool, ImmutableArrayRef<AltatecGPSoCLocationDetails>) _LoadSecretFromWeb()
        {
            // _HandleResponse hands the lambda the API client and a client reference and returns a
            // success flag with a nullable response tuple.
            var (success, response) = _HandleResponse((api, clientRef) => api.GetAltatecGPSoCCredentialsBlob(clientRef));

            if (response == null)
            {
                return (success, null);
            }

            // The third item of the response tuple holds the JSON blob; a null blob or null
            // Credentials array passes null on to _CacheIfNotNull.
            var result = JSONHelpers.Deserialize<AltatecGPSoCCredentials>(response.Value.Item3);

            return _CacheIfNotNull(result?.Credentials?.ToRef());
        }

        private static bool _LoadFromRawXml(GPSoCAPI type)
        {
            switch (type)
            {
                // Only this type is returned as a raw XML string; every other type is parsed into
                // an XmlDocument.
                case GPSoCAPI.MaintainPatientRegistration:
                    return true;
                // GetCurrentPatientId is logged as an error here but still falls through to document
                // parsing.
                case GPSoCAPI.GetCurrentPatientId:
                    Serilog.Log.Error("CurrentPatient call should be made over local connection");
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks up the signatures of the digest in <see cref="_signatureCache"/> and picks the one for the current location.
        /// Inserts digest into cache if it does not exist and makes an API call to get the signature of the digest.
        /// </summary>
        /// <param name="digest">Unique value of combination of ProviderUserId - PracticeGUID - RegistrationId</param>
        private AltatecGPSoCGetCurrentPatientDetails _TryGetSignaturesForLocation(string digest)
        {
            // Read before the cache lookup because both the cached path and the freshly fetched
            // path filter the signatures by it.
            var location = _GetLocation();

            // A hit whose value is null falls through to the final return null, so that digest is
            // not sent for signing again.
            if (_signatureCache.TryGetValue(digest, out var entry))
            {
                if (entry != null)
                {
                    return entry.Array.FirstOrDefault(s => s.Location.Equals(location));
                }
            }
            else
            {
                // Only a cache miss reaches the API; the delegate returns a pair of (store result,
                // signatures), and an exception is logged and gives (false, null).
                var signatureResponse = PerformSafe.PerformWithDefault(() =>
                                                                       {
                                                                           var res = _apiClient.SignAltatecGPSoCGetCurrentPatientDigest(digest).Result;

                                                                           if (!res.Success)
                                                                           {
                                                                               Serilog.Log.Error($"{LogContext} signing Altatec GPSoC GetCurrentPatient request: Failed with: {{statusCode}}", res.Result?.StatusCode);
                                                                               // A 403 yields (true, null), so a null entry is
                                                                               // cached for the digest; any other failure yields
                                                                               // false, nothing is cached and the next call for the
                                                                               // digest retries.
                                                                               return (res.Result?.StatusCode == HttpStatusCode.Forbidden, default(ImmutableArray<AltatecGPSoCGetCurrentPatientDetails>?));
                                                                           }

                                                                           var response = JSONHelpers.Deserialize<GetCurrentPatientCredentialsResponse>(res.Result.Content.ReadAsStringAsync().Result);

                                                                           return (true, response.Signatures);
                                                                       },
                                                                       (false, default(ImmutableArray<AltatecGPSoCGetCurrentPatientDetails>?)),
                                                                       $"{LogContext} Failed to get Altatec GPSoC message signature",
                                                                       Serilog.Events.LogEventLevel.Error);

                var (success, credentials) = signatureResponse;
                

                // Unsuccessful calls leave the cache untouched.
                if (!success)
                {
                    return null;
                }

                // With two or more digests stored, every entry is dropped before the new one is
                // added; for example entries A and B plus a new digest C leave only C.
                if (_signatureCache.Count > 1)
                {
                    Serilog.Log.Warning("Altatec GPSoC signature cache size: {size} - clearing", _signatureCache.Count);
                    _signatureCache.Clear();
                }

                // If another thread stored this digest first, GetOrAdd returns that value instead,
                // so concurrent callers see one array; a missing signature array is stored as
                // null.
                ImmutableArrayRef<AltatecGPSoCGetCurrentPatientDetails> credentialDetails = _signatureCache.GetOrAdd(digest, credentials.HasValue ? credentials.Value.ToRef() : null);

                if (credentialDetails != null)
                {
                    return credentialDetails.Array.FirstOrDefault(s => s.Location == location);
                }
            }

            return null;
        }

        /// <summary>
        /// Decides which GPSoC details to use by first determining location (LIVE or TEST) from appsettings.
        /// Searches the cached secret for details that match the location.
        /// </summary>
        /// <returns>URL and SupplierId details according to the location</returns>
        private AltatecGPSoCLocationDetails _TryGetDetailsForLocation()
        {
            // Without a mappable location there is nothing to match, so the cached secret is not
            // read.
            var location = _GetLocation();

            if (location == null)
            {
                return null;
            }

            // A null cached secret yields null; otherwise the first entry whose location equals
            // the current one, or null when none does.
            var details = _TryGetCachedSecret();

            return details == null ? null : details.Array.FirstOrDefault(x => x.Location.Equals(location));
        }

        /// <returns>The location if it's valid, and null otherwise</returns>
        private AltatecLocationDetails.LocationType? _GetLocation()
        {
            return _GetAppSettingsLocation().TryCastEnumDirect<AltatecLocationDetails.LocationType>();
        }
    }
}
