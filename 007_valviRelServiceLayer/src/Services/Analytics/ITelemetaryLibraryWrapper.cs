/*
 * Wraps a telemetry library behind a factory that creates client wrappers. Each client takes
 * session, user, organisation and device context through its setters, records named events with
 * optional AnalyticsProperties, and exposes Flush.
 */
using Valvirel.Library.Extensions.Analytics;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services.Analytics
{
    public interface ITelemetaryLibraryWrapper
    {
        ITelemetryClientWrapper Create();
    }

    public interface ITelemetryClientWrapper
    {
        void SetComponentVersion(string componentVersion);
        void SetDeviceOperatingSystem(string deviceOperatingSystem);
        void SetSessionId(string sessionId);
        /// <summary>
        /// Authenticated users carry an optional organisation role, which SetAnonymousUser does not
        /// take.
        /// </summary>
        void SetAuthenticatedUser(string userId, OrganisationUserRole? organisationUserRole);
        void SetAnonymousUser(string userId);
        void SetUserProfile(string userRole);
        void SetOrganisationDetails(string organisationId, string organisationName);
        void SetMachineId(string machineId);
        void SetPrincipalSystemType(string principalSystemType);
        void TrackEvent(string eventName, AnalyticsProperties properties = null);
        void Flush();
    }
}
