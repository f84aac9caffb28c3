/*
 * Loads a secret for the signed-in user from the web once and caches it for later calls, with
 * subclasses supplying the load and a log context. _TryGetCachedSecret guards the load with a lock
 * and runs the subclass's _LoadSecretFromWeb. That method can use _HandleResponse to derive a key
 * from the client key reference, fetch an encrypted blob by a short key reference and decrypt it.
 * Each load reports whether its outcome should be cached, and an uncached outcome makes the next
 * call try again.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Domain;
using valviRel.Shared.Classes;
using Serilog;
using Serilog.Events;

namespace valviRel.Host.Services
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.Integrations)]
    public abstract class IntegrationsSecretsProvider<T> where T : class
    {
        private readonly IApiConstants _clientConstants;
        private const int _keyDerivationIterations = 1000;
        private const string _saltData = "ALTATEC Certificate Load failed";
        private readonly object _lock;
        protected readonly IApiClient _apiClient;
        protected readonly IReadAppSettings _appSettings;
        protected readonly IIdentityProvider _identityProvider;
        private ItemWrapper<T> _cachedSecretWrap;

        protected abstract string LogContext { get; }
        protected abstract (bool ShouldCache, T secret) _LoadSecretFromWeb();

        protected IntegrationsSecretsProvider(IApiConstants apiConstants, IApiClient apiClient,
            IReadAppSettings appSettings, IIdentityProvider identityProvider)
        {
            _clientConstants = apiConstants;
            _lock = new object();
            _apiClient = apiClient;
            _appSettings = appSettings;
            _identityProvider = identityProvider;
        }

        protected T _TryGetCachedSecret()
        {
            // The unlocked null check keeps the cached path free of locking, and the second check
            // inside the lock stops two threads that both saw null from loading twice. No load is
            // tried while the user has no Id, so the call returns null and a later call tries
            // again.
            if (_cachedSecretWrap == null)
                lock (_lock)
                    if (_cachedSecretWrap == null && _identityProvider.GetUser().Id != null)
                        PerformSafe.Action(_LoadSecret, LogContext + " parsing credentials failed", LogEventLevel.Error);

            return _cachedSecretWrap?.Item;

            void _LoadSecret()
            {
                var (shouldCache, certWrap) = _LoadSecretFromWeb();
                // An outcome not marked for caching leaves the wrapper null, so the next call
                // loads again. A cacheable null secret is still wrapped, which stops further
                // loads.
                if (!shouldCache)
                    return;

                _cachedSecretWrap = ItemWrapper.Create(certWrap);
            }
        }

        /// <summary>
        /// The key is derived from the client key reference, the hashed salt and the iteration
        /// count. The hex form of its SHA-256 hash is split: the first eight characters are sent as
        /// the reference for fetching the blob, and the rest are returned as the IV reference.
        /// </summary>
        protected (bool ShouldCache, (string KeyRef, string IV, string EncryptedSecret)? result ) _HandleResponse(
            Func<IApiClient, string, Task<WrappedResult<HttpResponseMessage>>> fnGetBlobTask)
        {
            var keyData = HashingHelpers.ComputeSha256Hash(_saltData);
            var key = CryptoHelper.DeriveKey(_clientConstants.LocalClientKeyRef, keyData, _keyDerivationIterations);
            var keyAndIvHash = HashingHelpers.ToHexString(HashingHelpers.ComputeSha256Hash(key), false);
            var keyRef = keyAndIvHash.Substring(0, 8);
            var ivRef = keyAndIvHash.Substring(8);

            var certBlobResult = fnGetBlobTask(_apiClient, keyRef).Result;
            if (!certBlobResult.Success)
            {
                Log.Error(LogContext + " client blob data: Failed with: {statusCode}", certBlobResult.Result?.StatusCode);
                // Only a Forbidden status is marked for caching, so a denied client stops asking
                // while other failures are retried on the next call.
                return (certBlobResult.Result?.StatusCode == HttpStatusCode.Forbidden,  null );
            }

            var blobContent = certBlobResult.Result?.Content;
            if (blobContent == null)
            {
                Log.Error(LogContext + " client blob data: No content: {statusCode}", certBlobResult.Result?.StatusCode);
                return (false,  null );
            }

            var decryptedCert = CryptoHelper.DecryptFromString(blobContent.ReadAsStringAsync().Result, key);
            if (decryptedCert == null)
            {
                Log.Error(LogContext + " client blob data: Unable to decrypt");
                return (false,  null );
            }

            var data = Encoding.UTF8.GetString(decryptedCert);
            return (true, (keyRef, ivRef, data));
        }

        protected LocationType _GetAppSettingsLocation()
        {
            return _appSettings.LocationType;
        }

        /// <summary>
        /// A null result is not cached, so the load is tried again on the next call.
        /// </summary>
        protected static (bool ShouldCache, TResult  result ) _CacheIfNotNull<TResult>(TResult result) where TResult : class
        {
            return (result != null, result);
        }
    }
}
