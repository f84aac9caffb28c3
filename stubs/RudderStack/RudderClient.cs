// Stand-in for the RudderStack .NET client (package not served here). Only the members the
// program calls: a client made from a write key and a data plane URL that queues tracked events
// and sends them as one batch to the data plane's HTTP API when flushed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Serilog;

namespace RudderStack
{
    public interface IRudderAnalyticsClient : IDisposable
    {
        void Track(string userId, string eventName, IDictionary<string, object> properties);
        void Flush();
    }

    public class RudderConfig
    {
        public RudderConfig(string dataPlaneUrl = null) => DataPlaneUrl = dataPlaneUrl;

        public string DataPlaneUrl { get; }
    }

    public class RudderClient : IRudderAnalyticsClient
    {
        private readonly string _writeKey;
        private readonly RudderConfig _config;
        private readonly ConcurrentQueue<Dictionary<string, object>> _queue = new ConcurrentQueue<Dictionary<string, object>>();
        private readonly Lazy<HttpClient> _httpClient = new Lazy<HttpClient>(() => new HttpClient());

        public RudderClient(string writeKey, RudderConfig config)
        {
            _writeKey = writeKey;
            _config = config ?? new RudderConfig();
        }

        /// <summary>Events tracked and not yet flushed.</summary>
        public int PendingCount => _queue.Count;

        public void Track(string userId, string eventName, IDictionary<string, object> properties)
        {
            _queue.Enqueue(new Dictionary<string, object>
            {
                ["type"] = "track",
                ["userId"] = userId,
                ["event"] = eventName,
                ["properties"] = properties ?? new Dictionary<string, object>(),
                ["timestamp"] = DateTimeOffset.UtcNow.ToString("o")
            });
        }

        /// <summary>
        /// Sends the queued events to {dataPlaneUrl}/v1/batch, authenticated with the write key.
        /// Without a data plane URL the events are dropped; a failed send is logged, not thrown.
        /// </summary>
        public void Flush()
        {
            var batch = new List<Dictionary<string, object>>();
            while (_queue.TryDequeue(out var item)) batch.Add(item);
            if (batch.Count == 0 || string.IsNullOrWhiteSpace(_config.DataPlaneUrl)) return;

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, _config.DataPlaneUrl.TrimEnd('/') + "/v1/batch")
                {
                    Content = new StringContent(JsonSerializer.Serialize(new { batch }), Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes((_writeKey ?? "") + ":")));
                _httpClient.Value.SendAsync(request).GetAwaiter().GetResult().Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RudderClient: sending {count} events failed", batch.Count);
            }
        }

        public void Dispose()
        {
            Flush();
            if (_httpClient.IsValueCreated) _httpClient.Value.Dispose();
        }
    }
}
