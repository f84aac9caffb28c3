/*
 * Sends HTTP requests through one shared HttpClient that is built on first use over a handler that
 * decompresses gzip and deflate, allows at most 6 connections per server, keeps cookies and logs
 * each new server certificate. Every public request method builds its request or body and passes a
 * send delegate to _PerformOnClient. _PerformOnClient first waits out any configured artificial
 * delay and then runs the delegate on the client. AddCookie and GetCookies work on the handler's
 * cookie container directly, so cookies set there travel with later requests.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    public class WebSystemCalls : IWebSystemCalls, IDisposable
    {
        private readonly IWebSystemCallsSettings _settings;
        private readonly HttpClientHandler _handler;
        private readonly Lazy<HttpClient> _lazyClient;
        /// <summary>
        /// Maps certificate thumbprint to issuer; it only serves to log each distinct certificate
        /// once for the life of this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _thumbPrints = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The handler is built at once, but the client and its User-Agent wait until the first
        /// request, so the application context is read then rather than here.
        /// </summary>
        public WebSystemCalls(IApplicationContextProvider applicationContextProvider, IWebSystemCallsSettings settings)
        {
            _settings = settings;

            _handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ServerCertificateCustomValidationCallback = (message, certificate2, arg3, sslPolicyErrors ) =>
                {
                    // TryAdd returns false for a thumbprint already present, so repeated or
                    // concurrent handshakes with the same certificate log only once.
                    if (_thumbPrints.TryAdd(certificate2.Thumbprint, certificate2.Issuer))
                    {
                        Log.Information("SSL Certificate for {subject} from {issuer} with thumbprint {thumbprint}", certificate2.Subject, certificate2.Issuer, certificate2.Thumbprint);
                    }
                    
                    // The callback logs but does not relax validation: any policy error, such as a
                    // name mismatch or an untrusted chain, fails the connection.
                    return sslPolicyErrors == SslPolicyErrors.None;
                },
                MaxConnectionsPerServer = 6
            };

            _lazyClient = LazyHelper.Create(() =>
            {
                var client = new HttpClient(_handler);

                var context = applicationContextProvider.GetContext();

                // Both name and version must be present; if either is null, requests go out with
                // no User-Agent.
                if (context?.ApplicationName != null && context.ApplicationVersion != null)
                {
                    PerformSafe.Action(() =>
                    {
                        // A product token may not contain spaces, so "My App" becomes "My-App".
                        // Other invalid characters still make the constructor throw, and
                        // PerformSafe.Action is handed such failures with Error level.
                        var userAgentHeader = new ProductInfoHeaderValue(context.ApplicationName.Replace(" ", "-"), context.ApplicationVersion?.ToString());
                        client.DefaultRequestHeaders.UserAgent.Add(userAgentHeader);
                    }, "Adding User-Agent header to Application Name and Version", LogEventLevel.Error);
                }

                return client;
            }, true);
        }

        public Task<HttpResponseMessage> PostAsync(string url, StringContent httpContent, CancellationToken cancellationToken = default)
        {
            return _PostAsync(url, httpContent, cancellationToken);
        }

        public Task<HttpResponseMessage> PutAsync(string url, StringContent httpContent)
        {
            return _PutAsync(url, httpContent);
        }

        public async Task<HttpResponseMessage> GetAsync(string url, Action<HttpHeaders> addHeaders, CancellationToken cancellationToken = default)
        {
            // Disposing the request after the await ends only the request; the caller owns and
            // must dispose the returned response.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            addHeaders(request.Headers);
            return await _SendAsync(request, cancellationToken);
        }

        public async Task<HttpResponseMessage> DeleteAsync(string url, Action<HttpHeaders> addHeaders)
        {
            using var request = new HttpRequestMessage(HttpMethod.Delete, url);
            addHeaders(request.Headers);
            return await _SendAsync(request);
        }

        /// <summary>
        /// The completion option lets callers pass ResponseHeadersRead to stream large bodies
        /// instead of buffering them.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(string url, HttpCompletionOption httpCompletionOption, CancellationToken token)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            return await _SendAsync(request, httpCompletionOption, token);
        }

        public Task<HttpResponseMessage> GetHeadersAsync(string url, CancellationToken token)
        {
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Head, url);
            return _SendAsync(httpRequestMessage, token);
        }

        public async Task<HttpResponseMessage> DownloadContent(string url, CancellationToken token)
        {
            using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
            var httpResponseMessage = await _SendAsync(httpRequestMessage, token);

            return httpResponseMessage;
        }

        public async Task<HttpResponseMessage> DownloadPartialContent(string url, long @from, long to, CancellationToken token)
        {
            using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
            // Range positions are inclusive, so from 0 to 99 asks for the first 100 bytes. A
            // server may answer 206 with that slice, or ignore the header and send the full body
            // with 200.
            httpRequestMessage.Headers.Range = new RangeHeaderValue(from, to);
            var httpResponseMessage = await _SendAsync(httpRequestMessage, token);

            return httpResponseMessage;
        }

        public Task<HttpResponseMessage> PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url)
        {
            // Same as the overload below, with no way to cancel.
            return _PostFileAsync(apiParameter, fileContents, fileName, mediaType, url, CancellationToken.None);
        }

        public Task<HttpResponseMessage> PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url, CancellationToken cancellationToken)
        {
            return _PostFileAsync(apiParameter, fileContents, fileName, mediaType, url, cancellationToken);
        }

        private async Task<HttpResponseMessage> _PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url, CancellationToken cancellationToken)
        {
            // Both contents are disposed once the awaited post returns, so callers cannot reuse
            // them.
            using (var httpContent = new MultipartFormDataContent())
            using (var fileByteArrayContent = new ByteArrayContent(fileContents))
            {
                fileByteArrayContent.Headers.ContentType = mediaType;
                // The part is sent as form-data named apiParameter with filename fileName,
                // carrying mediaType as its content type.
                httpContent.Add(fileByteArrayContent, apiParameter, fileName);
                return await _PostAsync(url, httpContent, cancellationToken);
            }
        }

        public void AddCookie(System.Uri cookieUri, System.Net.Cookie cookie)
        {
            // The container belongs to the shared handler, so a cookie added here applies to every
            // later matching request from this instance.
            _handler.CookieContainer.Add(cookieUri, cookie);
        }

        public System.Collections.Generic.IEnumerable<System.Net.Cookie> GetCookies(System.Uri cookieUri)
        {
            // CookieContainer.GetCookies returns a non-generic CookieCollection; OfType turns it
            // into a typed sequence.
            return System.Linq.Enumerable.OfType<System.Net.Cookie>(_handler.CookieContainer.GetCookies(cookieUri));
        }

        public void Dispose()
        {
            LazyHelper.IfCreatedDo(_lazyClient, x => x.Dispose());
        }

        private Task<HttpResponseMessage> _SendAsync(HttpRequestMessage request)
        {
            return _PerformOnClient(x => x.SendAsync(request));
        }

        private Task<HttpResponseMessage> _SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return _PerformOnClient(x => x.SendAsync(request, cancellationToken), cancellationToken);
        }

        private Task<HttpResponseMessage> _SendAsync(HttpRequestMessage request, HttpCompletionOption httpCompletionOption, CancellationToken cancellationToken)
        {
            return _PerformOnClient(x => x.SendAsync(request, httpCompletionOption, cancellationToken), cancellationToken);
        }

        private Task<HttpResponseMessage> _PostAsync(string url, StringContent httpContent, CancellationToken cancellationToken)
        {
            return _PerformOnClient(x => x.PostAsync(url, httpContent, cancellationToken), cancellationToken);
        }

        private Task<HttpResponseMessage> _PostAsync(string url, MultipartFormDataContent httpContent, CancellationToken cancellationToken)
        {
            return _PerformOnClient(x => x.PostAsync(url, httpContent, cancellationToken), cancellationToken);
        }

        private Task<HttpResponseMessage> _PutAsync(string url, StringContent httpContent)
        {
            return _PerformOnClient(x => x.PutAsync(url, httpContent));
        }

        private async Task<HttpResponseMessage> _PerformOnClient(Func<HttpClient, Task<HttpResponseMessage>> fnPerform, CancellationToken cancellationToken = default)
        {
            // A null, zero or negative delay skips the wait. The wait honours the token, so
            // cancelling during it throws before any request is sent.
            if (_settings.ArtificialRequestDelay is TimeSpan artificialRequestDelay && artificialRequestDelay > TimeSpan.Zero)
            {
                await Task.Delay(artificialRequestDelay, cancellationToken);
            }

            // The first call creates the client through _lazyClient.Value. ConfigureAwait(false)
            // lets the continuation run without the captured synchronization context.
            return await fnPerform(_lazyClient.Value).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
