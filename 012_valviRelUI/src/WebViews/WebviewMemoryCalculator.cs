/*
 * Measures the memory of a WebView2 environment's processes. Process IDs and kinds come from the
 * environment handler and are grouped by kind. For each kind, every process's byte count from the
 * system calls is converted to megabytes and summed. Each per-kind figure is rounded to whole
 * megabytes, and the total is the sum of those rounded figures. If the measurement for any kind
 * fails, the result is null rather than a partial report.
 */
using Valvirel.Library.Extensions;
using Microsoft.Web.WebView2.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valviRel.UI.Webviews
{
    public class WebviewMemoryCalculator : IWebviewMemoryCalculator
    {
        private readonly IWebview2EnvironmentHandler _webview2EnvironmentHandler;
        private readonly ISystemCalls _systemCalls;

        public WebviewMemoryCalculator(IWebview2EnvironmentHandler webview2EnvironmentHandler, ISystemCalls systemCalls)
        {
            _webview2EnvironmentHandler = webview2EnvironmentHandler;
            _systemCalls = systemCalls;
        }

        public async Task<WebviewMemoryUsage> GetWebviewEnvironmentMemoryUsageInMb()
        {
            var webviewProcessInfos = await PerformSafe.PerformTask(_webview2EnvironmentHandler.GetWebviewProcessInfo, new List<(int, CoreWebView2ProcessKind)>(),
                "Failed to get webview process info", LogEventLevel.Error);

            // An empty process list gives null, not a zero report.
            if (webviewProcessInfos.Count == 0) return null;

            return _GetWebViewUsageReport(webviewProcessInfos);
        }

        private WebviewMemoryUsage _GetWebViewUsageReport(IReadOnlyCollection<(int processId, CoreWebView2ProcessKind kind)> processInfos)
        {
            // GroupBy keys are unique, so the Add below never meets a duplicate kind.
            var memoryTotalByProcessKind = processInfos.GroupBy(x => x.kind).Select(g => (kind: g.Key, ids: g.Select(x => x.processId)));

            var memoryUsageInMbByProcessKind = new Dictionary<CoreWebView2ProcessKind, double>();
            foreach (var (kind, ids) in memoryTotalByProcessKind)
            {
                var totalMemoryUsageForProcessWithRoundingInMb = _GetWebviewMemoryUsageInMb(ids);
                // A single failed kind discards the whole report.
                if (totalMemoryUsageForProcessWithRoundingInMb == null) return null;
                // For example, two renderers at 100.4 and 50.3 MB give 150.7, which rounds to 151,
                // and a browser at 80.2 gives 80, so the total is 231.
                memoryUsageInMbByProcessKind.Add(kind, Math.Round((double) totalMemoryUsageForProcessWithRoundingInMb));
            }

            var totalMemoryUsageInMb = memoryUsageInMbByProcessKind.Values.Sum();

            return new WebviewMemoryUsage
            {
                TotalMemoryUsageInMb = totalMemoryUsageInMb,
                MemoryUsageInMbByKind = memoryUsageInMbByProcessKind
            };
        }

        private double? _GetWebviewMemoryUsageInMb(IEnumerable<int> processIds) =>
            PerformSafe.Perform<double>(() =>
                    processIds.Aggregate(0.0, _AggregateProcessMemories),
                "Failed to get webview process memory usage",
                LogEventLevel.Error);

        private double _AggregateProcessMemories(double sum, int processId)
        {
            // Converts bytes to megabytes: 104857600 bytes gives 100.0.
            var memoryInMb = _systemCalls.GetProcessMemoryInBytes(processId) / 1024.0 / 1024.0;
            sum += memoryInMb;
            return sum;
        }
    }
}
