/*
 * Holds identifying data for one webview instance and turns it into Serilog enrichers, so log
 * events carry its component name, runtime version, session id and instance id. The defaults give
 * a new object a unique instance id and placeholder text before anything is set.
 */
namespace valviRel.UI.Webviews
{
    using System;
    using Serilog.Core;
    using Serilog.Core.Enrichers;

    public class WebviewInstanceInformation
    {
        public string ComponentName { get; set; } = "Unknown";
        public Guid InstanceId { get; set; } = Guid.NewGuid();
        public string WebviewVersion { get; set; } = "Not set";
        public Guid? SessionId { get; set; }

        public ILogEventEnricher[] CreateLogEventEnrichers()
        {
            return new ILogEventEnricher[]
            {
                new PropertyEnricher(name: "WebviewContext", value: ComponentName, destructureObjects: false),
                new PropertyEnricher(name: "WebView2Version", value: WebviewVersion, destructureObjects: false),
                new PropertyEnricher(name: "WebviewSessionId", value: SessionId, destructureObjects: false),
                new PropertyEnricher(name: "WebviewInstanceId", value: InstanceId, destructureObjects: false),
            };
        }
    }
}
