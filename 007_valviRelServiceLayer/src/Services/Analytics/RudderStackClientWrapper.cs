/*
 * Adapts a RudderStack client to ITelemetryClientWrapper by keeping a user id and a dictionary of
 * global properties that the setter methods fill in. On each TrackEvent the globals are copied
 * into a new dictionary, the event's properties and metrics are merged in, and the result is sent
 * through Track with the stored user id. Flush and Dispose pass straight through to the underlying
 * client.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Shared.DTO;
using RudderStack;
using Serilog;

namespace valviRel.ServiceLayer.Services.Analytics;

public class RudderStackClientWrapper : ITelemetryClientWrapper, IDisposable
{
    private readonly IRudderAnalyticsClient _client;
    
    /// <summary>
    /// Stays null until a user is set, so events tracked before the first user-state emission are
    /// sent with a null user id.
    /// </summary>
    private string _userId;
    
    /// <summary>
    /// A concurrent dictionary because the setters are called from thread-pool subscriptions while
    /// TrackEvent can run on other threads.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _globalProperties = new();
    
    public RudderStackClientWrapper(IRudderAnalyticsClient client) => _client = client;

    public IRudderAnalyticsClient Client => _client;
    
    public void SetComponentVersion(string componentVersion) => 
        _globalProperties["productVersion"] = componentVersion;

    public void SetDeviceOperatingSystem(string deviceOperatingSystem) => 
        _globalProperties["clientOS"] = deviceOperatingSystem;

    /// <summary>
    /// Ignored: events sent from this wrapper carry no session id.
    /// </summary>
    public void SetSessionId(string sessionId) { }

    public void SetAuthenticatedUser(string userId, OrganisationUserRole? organisationUserRole)
    {
        _userId = userId;
        _globalProperties["userOrganisationRole"] = organisationUserRole?.GetDescription(); 
    }

    public void SetAnonymousUser(string userId) => _userId = userId;

    public void SetUserProfile(string userRole)
    {
        // Compares against the stored value's string form and skips writing the same role again.
        if (_globalProperties.TryGetValue("userMedicalRecordRole", out var storedUserRole))
        {
            if (userRole == storedUserRole?.ToString())
                return;
        }

        _globalProperties["userMedicalRecordRole"] = userRole;
    }

    /// <summary>
    /// Only the organisation id is stored; the name is not sent with RudderStack events.
    /// </summary>
    public void SetOrganisationDetails(string organisationId, string organisationName) =>
        _globalProperties["userOrganisationId"] = organisationId;

    public void SetMachineId(string machineId) => 
        _globalProperties["machineId"] = machineId;
   
    public void SetPrincipalSystemType(string principalSystemType) => 
        _globalProperties["medicalRecordSystem"] = principalSystemType;
    
    public void TrackEvent(string eventName, AnalyticsProperties properties = null)
    {
        var mergedProperties = _MergeProperties(
            eventName,
            properties?.GetProperties(),
            properties?.GetMetrics()
        );
        
        _client.Track(_userId, eventName, mergedProperties);
    }
    
    private Dictionary<string, object> _MergeProperties(string eventName, IDictionary<string, object> properties, IDictionary<string, double> metrics)
    {
        // A new dictionary is built per event, so later setter calls cannot change an event that
        // has already been built; properties are added before metrics.
        var eventCollection = new Dictionary<string, object>(_globalProperties);
        
        // Global properties should always take priority over individual event properties otherwise we end up with inconsistent data.
        eventCollection.TryAddRange(properties, key => Log.Warning("Tracking event {trackingEvent} contains multiple properties with same key {key}", eventName, key));
        eventCollection.TryAddRange(metrics,    key => Log.Warning("Tracking event {trackingEvent} contains multiple properties with same key {key}", eventName, key));
        return eventCollection;
    }

    public void Flush() => _client.Flush();
    
    public void Dispose() => _client.Dispose();
}
