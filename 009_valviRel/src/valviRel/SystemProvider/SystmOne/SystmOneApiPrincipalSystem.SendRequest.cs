using System.IO;

using valviRel.Shared.Xml;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem
    {
        /// <summary>
        /// Sends one request on the registration stream (before the connection data is cached) and
        /// reads its one-line reply; the request is handed back so the reply can be checked against it.
        /// </summary>
        private (string text, bool isTimeout, TRequest request) _SendRequest<TRequest>(TRequest request, string deviceId, string apiKey, Stream stream)
            where TRequest : ClientIntegrationRequest
        {
            var (raw, timedOut) = _GetRawResponse(request, stream, apiKey, deviceId, _ReadResponse<TRequest>);
            return (raw, timedOut, request);
        }
    }
}
