/*
 * Builds Application Insights telemetry clients. Each Create call makes a fresh TelemetryClient
 * from a configuration that AppInsightsHelper builds with the instrumentation key from
 * IApiConstants. It wraps that client in TelemetryClientWrapper together with the registry helper
 * and the WebView2 version source. The wrapper uses these two to report the machine OS and
 * WebView2 runtime details when a new user is authenticated.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Logging;
using Microsoft.ApplicationInsights;

namespace valviRel.ServiceLayer.Services.Analytics;

public class ApplicationInsightsLibraryWrapper : IApplicationInsightsLibraryWrapper
{
    private readonly ISystemCalls _systemCalls;
    private readonly IApiConstants _apiConstants;
    private readonly IRegistryHelper _registryHelper;
    private readonly IWebView2InstallationVersion _webView2InstallationVersion;

    public ApplicationInsightsLibraryWrapper(ISystemCalls systemCalls, IApiConstants apiConstants, IRegistryHelper registryHelper, IWebView2InstallationVersion webView2InstallationVersion)
    {
        _systemCalls = systemCalls;
        _apiConstants = apiConstants;
        _registryHelper = registryHelper;
        _webView2InstallationVersion = webView2InstallationVersion;
    }

    public ITelemetryClientWrapper Create()
    {
        var instrumentationKey = _apiConstants.ApplicationInsightsInstrumentationKey;
        return new TelemetryClientWrapper(
            new TelemetryClient(AppInsightsHelper.CreateConfig(_systemCalls, instrumentationKey)),
            _registryHelper,
            _webView2InstallationVersion
        );
    }
}
