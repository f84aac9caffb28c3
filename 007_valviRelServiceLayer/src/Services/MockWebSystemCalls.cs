using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// The offline mode's in-process stand-in for the web API (UseRealChainServer false). The stub
    /// models register a handler per URL pattern; each request is answered by the first handler
    /// whose pattern matches its URL, from the JSON body of the request, and what is posted is
    /// published to the observers of that URL. An unmatched URL answers 404, a conflict 409 and a
    /// handler that fails 500.
    /// </summary>
    public class MockWebSystemCalls : IWebSystemCalls
    {
        private delegate Task<HttpResponseMessage> RequestHandler(string url, Match match, string body);

        private readonly ISystemCalls _systemCalls;
        private readonly IWebSystemCallsSettings _settings;
        private ImmutableList<(Regex Pattern, RequestHandler Handler)> _handlers = ImmutableList<(Regex, RequestHandler)>.Empty;
        private readonly Subject<(string Url, string Body)> _subjectPosts = new Subject<(string Url, string Body)>();
        private readonly ConcurrentDictionary<Uri, CookieContainer> _cookies = new ConcurrentDictionary<Uri, CookieContainer>();

        public MockWebSystemCalls(ISystemCalls systemCalls, IWebSystemCallsSettings settings)
        {
            _systemCalls = systemCalls;
            _settings = settings;
        }

        public void RegisterRequestHandler<TReq, TResp>(
            Regex urlPattern,
            Func<string, Match, TReq, Task<TResp>> fnHandler,
            Func<Match, TReq, bool> fnIsConflict)
        {
            RequestHandler handler = async (url, match, body) =>
            {
                var request = string.IsNullOrEmpty(body) ? default : JSONHelpers.Deserialize<TReq>(body);
                if (fnIsConflict != null && fnIsConflict(match, request))
                {
                    return new HttpResponseMessage(HttpStatusCode.Conflict);
                }

                var response = await fnHandler(url, match, request);
                return new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent(JSONHelpers.SerializeSimple(response), Encoding.UTF8, "application/json")
                };
            };
            ImmutableInterlocked.Update(ref _handlers, x => x.Add((urlPattern, handler)));
        }

        /// <summary>The bodies posted (or put) to exactly this URL, as they arrive.</summary>
        public IObservable<string> GetObservablePost(string url)
            => _subjectPosts.Where(x => string.Equals(x.Url, url, StringComparison.OrdinalIgnoreCase)).Select(x => x.Body);

        public async Task<HttpResponseMessage> PostAsync(string url, StringContent httpContent, CancellationToken cancellationToken = default)
        {
            var body = httpContent == null ? null : await httpContent.ReadAsStringAsync();
            _subjectPosts.OnNext((url, body));
            return await _Respond(HttpMethod.Post, url, body, cancellationToken);
        }

        public async Task<HttpResponseMessage> PutAsync(string url, StringContent httpContent)
        {
            var body = httpContent == null ? null : await httpContent.ReadAsStringAsync();
            _subjectPosts.OnNext((url, body));
            return await _Respond(HttpMethod.Put, url, body, CancellationToken.None);
        }

        public Task<HttpResponseMessage> GetAsync(string url, Action<HttpHeaders> addHeaders, CancellationToken cancellationToken = default)
            => _Respond(HttpMethod.Get, url, null, cancellationToken);

        public Task<HttpResponseMessage> DeleteAsync(string url, Action<HttpHeaders> addHeaders)
            => _Respond(HttpMethod.Delete, url, null, CancellationToken.None);

        public Task<HttpResponseMessage> GetAsync(string url, HttpCompletionOption httpCompletionOption, CancellationToken token)
            => _Respond(HttpMethod.Get, url, null, token);

        public Task<HttpResponseMessage> GetHeadersAsync(string url, CancellationToken token)
            => _Respond(HttpMethod.Head, url, null, token);

        public Task<HttpResponseMessage> DownloadContent(string url, CancellationToken token)
            => _Respond(HttpMethod.Get, url, null, token);

        public Task<HttpResponseMessage> DownloadPartialContent(string url, long from, long to, CancellationToken token)
            => _Respond(HttpMethod.Get, url, null, token);

        public Task<HttpResponseMessage> PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url)
            => PostFileAsync(apiParameter, fileContents, fileName, mediaType, url, CancellationToken.None);

        public Task<HttpResponseMessage> PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url, CancellationToken cancellationToken)
        {
            _subjectPosts.OnNext((url, fileName));
            return _Respond(HttpMethod.Post, url, null, cancellationToken);
        }

        public void AddCookie(Uri cookieUri, Cookie cookie)
            => _cookies.GetOrAdd(cookieUri, _ => new CookieContainer()).Add(cookieUri, cookie);

        public IEnumerable<Cookie> GetCookies(Uri cookieUri)
            => _cookies.TryGetValue(cookieUri, out var container)
                ? container.GetCookies(cookieUri).Cast<Cookie>()
                : Enumerable.Empty<Cookie>();

        private async Task<HttpResponseMessage> _Respond(HttpMethod method, string url, string body, CancellationToken token)
        {
            if (_settings?.ArtificialRequestDelay is { } delay)
            {
                await _systemCalls.TaskDelay(delay, token);
            }

            foreach (var (pattern, handler) in _handlers)
            {
                var match = pattern.Match(url);
                if (!match.Success) continue;

                try
                {
                    var response = await handler(url, match, body);
                    response.RequestMessage = new HttpRequestMessage(method, url);
                    return response;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "MockWebSystemCalls: handler failed for {method} {url}", method, url);
                    return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                    {
                        RequestMessage = new HttpRequestMessage(method, url),
                        Content = new StringContent(ex.Message)
                    };
                }
            }

            Log.Debug("MockWebSystemCalls: no handler for {method} {url}", method, url);
            return new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = new HttpRequestMessage(method, url) };
        }
    }
}
