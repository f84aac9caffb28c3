/*
 * Adapts an Application Insights TelemetryClient to ITelemetryClientWrapper by writing identity,
 * session and tagging values into the client's Context, so every event tracked afterwards carries
 * them. Organisation, role, machine and principal system values go into Context.GlobalProperties
 * under fixed keys. When an authenticated user id differs from the current one, it tracks
 * session-start events enriched with WebView2 runtime details and the machine OS, read through the
 * injected helpers. Errors while tracking an event are logged as warnings rather than thrown.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Interfaces;
using Microsoft.ApplicationInsights;
using valviRel.Shared.DTO;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.ServiceLayer.Interfaces.Webview;
using Serilog;
using System;

namespace valviRel.ServiceLayer.Services.Analytics;

public class TelemetryClientWrapper : ITelemetryClientWrapper
{
    private readonly TelemetryClient _telemetryClient;
    private readonly IRegistryHelper _registryHelper;
    private readonly IWebView2InstallationVersion _webView2InstallationVersion;

    public TelemetryClientWrapper(TelemetryClient telemetryClient, IRegistryHelper registryHelper, IWebView2InstallationVersion webView2InstallationVersion)
    {
        _telemetryClient = telemetryClient;
        _registryHelper = registryHelper;
        _webView2InstallationVersion = webView2InstallationVersion;
    }

    public void SetComponentVersion(string componentVersion) => _telemetryClient.Context.Component.Version = componentVersion?.ToString();

    public void SetDeviceOperatingSystem(string deviceOperatingSystem) => _telemetryClient.Context.Device.OperatingSystem = deviceOperatingSystem;

    public void SetSessionId(string sessionId) => _telemetryClient.Context.Session.Id = sessionId;

    public void SetAuthenticatedUser(string userId, OrganisationUserRole? organisationUserRole)
    {
        // Compared before overwriting, so switching from an anonymous machine-based id, or between
        // users, counts as new; setting the same id again, e.g. after a role change, tracks
        // nothing.
        var isNewUser = _telemetryClient.Context.User.Id != userId;
        _telemetryClient.Context.User.Id = userId;
        _telemetryClient.Context.User.AuthenticatedUserId = userId;
        // A null role is stored as a null value under the key rather than removing the key.
        _telemetryClient.Context.GlobalProperties["userOrganisationRole"] = organisationUserRole?.GetDescription();

        if (isNewUser)
        {
            var webview2VersionDetails = _webView2InstallationVersion.GetInstalledWebView2VersionSafe();
            var machineOs = _registryHelper.GetMachineOs();

            var trackingProperties = AnalyticsProperties.Empty
                                        .AddProperty("WebView2RuntimeVersion", webview2VersionDetails.InstalledVersionFromRuntime)
                                        .AddProperty("IsMachineWebView2RuntimeInstall", webview2VersionDetails.RuntimeInstallationType == Webview2InstallationType.Machine)
                                        .AddProperty("WebView2RuntimeVersionFromLibrary", webview2VersionDetails.InstalledVersionFromLibrary)
                                        .AddProperty("MachineOs", machineOs);

            // Tracked after the context is updated, so these events already carry the new user id.
            _TrackStartedChainSessionAsIdentityUser(trackingProperties);
        }
    }

    public void SetAnonymousUser(string userId)
    {
        _telemetryClient.Context.User.Id = userId;
        // Clearing AuthenticatedUserId stops later events from being attributed to the previous
        // authenticated user.
        _telemetryClient.Context.User.AuthenticatedUserId = null;
    }

    public void SetUserProfile(string userRole) => _telemetryClient.Context.GlobalProperties["userMedicalRecordRole"] = userRole;

    public void SetOrganisationDetails(string organisationId, string organisationName)
    {
        _telemetryClient.Context.GlobalProperties["CurrentOrganisationId"] = organisationId;
        _telemetryClient.Context.GlobalProperties["CurrentOrganisationName"] = organisationName;
    }

    public void SetMachineId(string machineId) => _telemetryClient.Context.GlobalProperties["Desktop.MachineId"] = machineId;

    public void SetPrincipalSystemType(string principalSystemType) => 
        _telemetryClient.Context.GlobalProperties["PrincipalSystemType"] = principalSystemType;

    public void TrackEvent(string eventName, AnalyticsProperties properties = null)
    {
        try
        {
            // Application Insights takes string properties and double metrics, so the properties
            // are converted with GetPropertiesAsStrings.
            _telemetryClient.TrackEvent(eventName, properties?.GetPropertiesAsStrings(), properties?.GetMetrics());
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to track event {eventName}", eventName);
        }
    }

    public void Flush() => _telemetryClient.Flush();

    private void _TrackStartedChainSessionAsIdentityUser(AnalyticsProperties props)
    {
        TrackEvent("Started Chain Session", props);
        // The second event carries no properties; its name is built by
        // AnalyticsHelpers.BuildEventName from the base name and Identity.
        TrackEvent(AnalyticsHelpers.BuildEventName("Started Chain Session", "Identity"), null);
    }
}
