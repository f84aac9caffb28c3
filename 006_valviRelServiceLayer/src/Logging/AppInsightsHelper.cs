/*
 * Builds a fresh Application Insights telemetry configuration for each call, setting the given
 * instrumentation key and a server telemetry channel, with the channel's developer mode switched
 * by whether the process runs a debug build or has a debugger attached.
 */
using Valvirel.Library.Extensions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;

namespace valviRel.ServiceLayer.Logging {
    public static class AppInsightsHelper {
        public static TelemetryConfiguration CreateConfig(
            ISystemCalls systemCalls,
            string       appInsightsKey
        ) {
            var pMonTelemetryConfiguration = new TelemetryConfiguration();
            pMonTelemetryConfiguration.InstrumentationKey = appInsightsKey;
            pMonTelemetryConfiguration.TelemetryChannel   = new ServerTelemetryChannel();
            // Developer mode makes the channel send items without batching delay, so telemetry
            // shows up immediately while debugging.
            pMonTelemetryConfiguration.TelemetryChannel.DeveloperMode = systemCalls.IsDebugConfigurationOrDebuggerAttached();

            return pMonTelemetryConfiguration;
        }
    }
}
