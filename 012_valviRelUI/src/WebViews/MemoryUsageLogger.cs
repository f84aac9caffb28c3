/*
 * Writes an hourly structured log entry that combines WebView2 memory usage, a machine and process
 * resource report, and the webview instances currently registered. The constructor starts the
 * timer straight away on the thread-pool scheduler. Each tick asks the calculator and system calls
 * for fresh figures and logs them together. Register and Unregister maintain the dictionary that
 * each tick reads, and Dispose ends the timer subscription.
 */
namespace valviRel.UI.Webviews
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Valvirel.Desktop.PublicDto;
    using Valvirel.Library.Extensions;
    using valviRel.ServiceLayer.Interfaces.WebView;
    using Serilog;

    public class MemoryUsageLogger : IMemoryUsageLogger, IDisposable
    {
        private readonly ISystemCalls _systemCalls;
        private readonly IWebviewMemoryCalculator _webviewMemoryCalculator;
        /// <summary>
        /// 60 * 60 = 3600 seconds, and Observable.Interval waits one full period before its first
        /// value, so the first report appears an hour after construction rather than at startup.
        /// </summary>
        private const int _memoryUsageIntervalTickSeconds = 60 * 60; // Run every hour
        /// <summary>
        /// Keyed by instance id, so each registered instance appears once in a report.
        /// </summary>
        private readonly IDictionary<Guid, WebviewInstanceInformation> _webviewViews = new Dictionary<Guid, WebviewInstanceInformation>();
        private readonly IDisposable _disposable;

        public MemoryUsageLogger(
            ISystemCalls systemCalls,
            ISchedulerProvider schedulerProvider,
            IWebviewMemoryCalculator webviewMemoryCalculator)
        {
            _systemCalls = systemCalls;
            _webviewMemoryCalculator = webviewMemoryCalculator;

            // The tick values pass through these helpers and come out as an index, which is what
            // the handler receives.
            var observable = Observable.Interval(TimeSpan.FromSeconds(_memoryUsageIntervalTickSeconds), schedulerProvider.ThreadPool).ToObsUnit().SelectWithIndex()
                .Select(x => x.Index);

            // Keeping this subscription is what keeps the timer running until Dispose.
            _disposable = observable
                .SubscribeAsync(schedulerProvider.ThreadPool, _LogMemoryUsageWithIndex);
        }

        public void Register(WebviewInstanceInformation webviewInstanceInformation)
        {
            var guid = webviewInstanceInformation.InstanceId;
            // A second registration with the same instance id is ignored, and the object
            // registered first is kept.
            if (!_webviewViews.ContainsKey(guid))
            {
                _webviewViews.Add(guid, webviewInstanceInformation);
            }
        }

        public void Unregister(WebviewInstanceInformation webviewInstanceInformation)
        {
            // An unknown id is logged as a warning instead of throwing, so unregistering twice is
            // harmless.
            if (!_webviewViews.Keys.Contains(webviewInstanceInformation.InstanceId))
            {
                Log.Warning("Attempt to unregister a guid form memory logging that was not registered");
                return;
            }

            _webviewViews.Remove(webviewInstanceInformation.InstanceId);
        }

        private Task _LogMemoryUsageWithIndex(int index)
        {
            // Each tick's report runs through PerformSafe, which is given the message and the
            // Error level to use if the report fails.
            return PerformSafe.PerformTask(() => _LogAllWebViewsMemoryUsage(index),
                "Failed to log webview memory usage", level: Serilog.Events.LogEventLevel.Error);
        }

        private async Task _LogAllWebViewsMemoryUsage(int index)
        {
            var webViewMemoryUsage = await _webviewMemoryCalculator.GetWebviewEnvironmentMemoryUsageInMb();
            var report = _systemCalls.GetMachineAndProcessResourceReportSafe();
            // The registered instances are copied into an array when the report is built, so later
            // Register or Unregister calls do not change a report that has already been built.
            var memoryReport = new MemoryReport
            {
                WebviewInstanceInformation = _webviewViews.Select(x => x.Value).ToArray(),
                WebviewMemoryUsage = webViewMemoryUsage,
                MachineReport = report,
            };

            // The @ operator makes Serilog destructure the report into its properties instead of
            // logging its ToString text.
            Log.Information("Webview Resource usage report {@MemoryReport}", memoryReport);
        }

        private sealed class MemoryReport
        {
            public MachineAndProcessResourceReport MachineReport { get; set; }
            public WebviewInstanceInformation[] WebviewInstanceInformation { get; set; }
            public WebviewMemoryUsage WebviewMemoryUsage { get; set; }
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
