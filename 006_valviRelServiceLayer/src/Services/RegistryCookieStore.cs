using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Microsoft.Win32;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Keeps cookies as a BinaryFormatter blob through IAuthHelper. An empty save clears the stored
    /// data.
    /// </summary>
    public class RegistryCookieStore : ICookieStore
    {
        private readonly IAuthHelper _authHelper;
        private readonly Uri _baseWebUri;

        public RegistryCookieStore(IAuthHelper authHelper, IApiConstants apiConstants) {
            _authHelper = authHelper;
            _baseWebUri = _BuildUri(apiConstants.WebServerUrl);
        }

        public void SaveCookies(IEnumerable<Cookie> cookies) {
            var cookiesArray = cookies.ToArray();
            // An empty set clears the stored data instead of writing an empty array.
            if (cookiesArray.Length == 0) {
                _ClearCookies();
            }
            else {
                var cookieData = _Serialize(_OrderAndDistinctByName(cookiesArray));

                _authHelper.SetChainServerCookieData(cookieData);
            }
        }

        /// <summary>
        /// Returns an empty sequence when nothing is stored, and null when the blob does not
        /// deserialize to CookieData. Other serialization failures are wrapped in
        /// RegistryCookieStoreException.
        /// </summary>
        public IEnumerable<Cookie> LoadCookies() {
            var cookieData = _authHelper.GetChainServerCookieData();

            if (cookieData == null) {
                return Enumerable.Empty<Cookie>();
            }

            try {
                var loadedCookies = _Deserialize(cookieData);
                if (loadedCookies == null) {
                    return null;
                }

                foreach (var loadedCookie in loadedCookies) {
                    var loadedDomain = loadedCookie.Domain; //note: domain is not the accessible domain until you re-assign it to a value

                    // Only domains containing "valvirel" are rewritten, so cookies for other hosts
                    // keep their own domain.
                    if (_IsValviRelDomain(loadedDomain) && loadedDomain != _baseWebUri.Host) {
                        //normalize domain as otherwise HttpWebRequests throw errors like "'localhost' is not a subdomain of 'localhost'"
                        loadedCookie.Domain = _baseWebUri.Host;
                    }
                }

                return _OrderAndDistinctByName(loadedCookies);
            } catch (SerializationException e) {
                throw new RegistryCookieStoreException("Unable to load cookies from registry due to deserialization error.", e);
            }
        }

        public void ClearCookies() {
            _ClearCookies();
        }

        /// <summary>
        /// Keeps one cookie per name. A cookie on the current host wins over other hosts, then the
        /// later expiry wins. The order of the steps decides which duplicate survives.
        /// </summary>
        private IEnumerable<Cookie> _OrderAndDistinctByName(IEnumerable<Cookie> loaded) {
            //the .DistinctBy here currently only occurs when environment (e.g local, staging or production) is switched
            return loaded
                .OrderByDescendingSafe(x => x.Domain == _baseWebUri.Host) //preference the correct valviRel baseUrl domain seen in LoadCookies
                .ThenByDescendingSafe(x => x.Expires) //preference the latest expiry time so the cookie is not client-side-expired before server-side expiry
                .DistinctByFieldSafe(x => x.Name); //this will remove all duplicates other than the one with the first outcome of the above .OrderBy statements
        }

        private bool _ClearCookies() {
            return _authHelper.ClearChainServerCookieList();
        }

        /// <summary>
        /// Case-insensitive substring match. Null never counts.
        /// </summary>
        private static bool _IsValviRelDomain(string loadedDomain) {
            return loadedDomain != null
                && loadedDomain.ToLower().Contains("valvirel");
        }

        #region Serialization

        /// <summary>
        /// A wrapper class, so the stored blob is a single object graph holding the cookie array.
        /// </summary>
        [Serializable]
        private class CookieData
        {
            public Cookie[] Cookies;
        }

        private static byte[] _Serialize(IEnumerable<Cookie> cookies) {
            return _BinaryFormatterSerialize(new CookieData {
                Cookies = cookies.ToArray()
            });
        }

        private static Cookie[] _Deserialize(byte[] cookieDataBytes) {
            return _BinaryFormatterDeserialize<CookieData>(cookieDataBytes)?.Cookies;
        }

        /// <summary>
        /// A blob of a different type gives null instead of an exception.
        /// </summary>
        private static T _BinaryFormatterDeserialize<T>(byte[] bytes) where T : class {
            var formatter = _CreateBinaryFormatter();
            return formatter.Deserialize(new MemoryStream(bytes)) as T;
        }

        private static byte[] _BinaryFormatterSerialize<T>(T existing) {
            using (var ms = new MemoryStream()) {
                var formatter = _CreateBinaryFormatter();
                formatter.Serialize(ms, existing);

                return ms.ToArray();
            }
        }

        #endregion

        private static BinaryFormatter _CreateBinaryFormatter() {
            return new BinaryFormatter {
                Binder = new CurrentAssemblyCookieBinder()
            };
        }

        /// <summary>
        /// Writes a fixed assembly name on serialize and maps it back to the running assembly on
        /// read. This way stored blobs survive changes to the executing assembly's identity.
        /// </summary>
        private sealed class CurrentAssemblyCookieBinder : SerializationBinder {
            private const string
                _fixedAssemblyName = "BinaryDeserializeMockAssembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
                //matches caught serialization input `BinaryDeserializeMockAssembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null`

            public override Type BindToType(string assemblyName, string typeName) {
                // Framework types such as Cookie and CookieCollection are resolved from the
                // assembly that defines Cookie.
                if (typeName.StartsWith("System.Net")) {
                    //bind command to runtime assembly - this matches the way core binder works
                    return typeof(Cookie).Assembly.GetType(typeName);
                }

                //additional serialization error handling:
                var executingAssemblyFullName = Assembly.GetExecutingAssembly().FullName;
                // Nested generic type names may embed the fixed name, so it is swapped inside
                // typeName as well.
                var tweakedTypeName = typeName.Replace(_fixedAssemblyName, executingAssemblyFullName);

                return Type.GetType($"{tweakedTypeName}, {executingAssemblyFullName}");
            }

            public override void BindToName(Type serializedType, out string assemblyName, out string typeName) {
                base.BindToName(serializedType, out assemblyName, out typeName);
                // Keeps the type name from the base binder and replaces only the assembly name.
                assemblyName = _fixedAssemblyName;
            }
        }

        /// <summary>
        /// Turns a bad WebServerUrl into an ArgumentException at construction, so LoadCookies never
        /// works against an invalid host.
        /// </summary>
        private static Uri _BuildUri(string url) {
            try {
                return new Uri(url);
            }
            catch (UriFormatException e) {
                throw new ArgumentException(
                    "Error constructing RegistryCookieStore. apiConstants.Url is not a valid URI. See APIClientTestBase for an example of mocking apiConstants.Url.", e);
            }
        }
    }
}
