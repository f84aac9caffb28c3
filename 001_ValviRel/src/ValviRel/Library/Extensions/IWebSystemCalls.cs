using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Connection failures surface as NetworkException on the members that document it. A returned
    /// response can still carry an error status code, so check it as well.
    /// </summary>
    public interface IWebSystemCalls
    {
        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> PostAsync(string url, StringContent httpContent, CancellationToken cancellationToken = default);

        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> PutAsync(string url, StringContent httpContent);

        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> GetAsync(
            string url,
            System.Action<HttpHeaders> addHeaders,
            CancellationToken cancellationToken = default);
        /// <summary>
        /// DeleteAsync and the overloads below declare no NetworkException, so do not assume the
        /// same failure contract for them.
        /// </summary>
        Task<HttpResponseMessage> DeleteAsync(string url, System.Action<HttpHeaders> addHeaders);
        /// <summary>
        /// With HttpCompletionOption.ResponseHeadersRead, the task can complete once headers arrive
        /// and before the body is read.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string url, HttpCompletionOption httpCompletionOption, CancellationToken token);
        Task<HttpResponseMessage> GetHeadersAsync(string url, CancellationToken token);
        
        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> DownloadContent(string url, CancellationToken token);
        
        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> DownloadPartialContent(string url, long from, long to, CancellationToken token);
        
        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> PostFileAsync(
            string apiParameter,
            byte[] fileContents,
            string fileName,
            MediaTypeHeaderValue mediaType,
            string url);

        /// <exception cref="NetworkException">
        /// Thrown when some kind of connection failure is encountered.
        /// </exception>
        Task<HttpResponseMessage> PostFileAsync(string apiParameter, byte[] fileContents, string fileName, MediaTypeHeaderValue mediaType, string url, CancellationToken cancellationToken);

        /// <summary>
        /// Cookies are keyed by Uri, so read them back with a Uri matching the one used when
        /// adding.
        /// </summary>
        void AddCookie(System.Uri cookieUri, Cookie cookie);
        IEnumerable<Cookie> GetCookies(System.Uri cookieUri);
    }

    public interface IWebSystemCallsSettings
    {
        /// <summary>
        /// Null means no artificial delay is configured.
        /// </summary>
        System.TimeSpan? ArtificialRequestDelay { get; }
    }
}
