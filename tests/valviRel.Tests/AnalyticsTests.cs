using System.Collections.Generic;
using System.Linq;
using RudderStack;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.Analytics;
using Valvirel.Library.Extensions.Analytics;
using Xunit;

namespace valviRel.Tests
{
    public class AnalyticsTests
    {
        // Events the screens send through DesktopAnalytics.Tracker reach the RudderStack client with their
        // properties merged under the session's global ones (which win a clash) and its user id; legacy named twins
        // go to the Application Insights listener only.
        [Fact]
        public void TrackerEventsReachTheRudderStackClientWithTheSessionPropertiesAndLegacyTwinsSkipIt()
        {
            var appInsights = new RecordingListener();
            var client = new RecordingRudderClient();
            var rudderStack = new RudderStackListener(new RudderStackClientWrapper(client));
            rudderStack.Client.SetAuthenticatedUser("user-7", null);
            rudderStack.Client.SetOrganisationDetails("12", "Riverside Surgery");
            DesktopAnalytics.Register(appInsights);
            DesktopAnalytics.Register(rudderStack);
            try
            {
                DesktopAnalytics.Tracker.ContactBrowser().TrackAddContactFlowStarted();
                DesktopAnalytics.Tracker.Email().TrackClinicianConversationActionClick("c-17", true, "Inbox",
                    AnalyticPropertyValue.ConversationAction.Reply, AnalyticPropertyValue.ConversationAction.Archive);
                DesktopAnalytics.Tracker.TrackPatientConversationUpdate(null, 99, AnalyticPropertyValue.PatientConversationUpdateType.Done, null);
            }
            finally
            {
                DesktopAnalytics.Deregister(appInsights);
                DesktopAnalytics.Deregister(rudderStack);
            }

            Assert.Equal(new[] { "ClinicianContactAdd Button Click App", "ClinicianConversationAction Button Click App", "PatientConversation Update Server" },
                client.Tracked.Select(x => x.Event));
            Assert.All(client.Tracked, x => Assert.Equal("user-7", x.UserId));
            var add = client.Tracked[0].Properties;
            Assert.Equal(2, add["eventVersion"]);
            Assert.Equal("HealthcareProfessional", add["eventUserType"]);
            Assert.Equal(true, add["userIsLoggedIn"]);
            Assert.Equal("ContactBrowser", add["productOrigin"]);
            Assert.Equal("12", add["userOrganisationId"]);
            Assert.Equal("Archive", client.Tracked[1].Properties["actionSelected"]);
            Assert.Equal("12", client.Tracked[2].Properties["userOrganisationId"]);

            Assert.Equal(4, appInsights.Events.Count);
            Assert.Equal("Contactbrowser - Clicked Add Contact", appInsights.Events[1]);
        }

        private class RecordingListener : IAnalyticsListener
        {
            public readonly List<string> Events = new();

            public void TrackEvent(string eventName, AnalyticsProperties properties = null) => Events.Add(eventName);
        }

        // Hands events to the client as RudderStackAnalyticsService does.
        private class RudderStackListener : IRudderStackAnalyticsService
        {
            public RudderStackListener(RudderStackClientWrapper client) => Client = client;
            public RudderStackClientWrapper Client { get; }
            public void TrackEvent(string eventName, AnalyticsProperties properties = null) => Client.TrackEvent(eventName, properties);
            public void Initialise() { }
            public void FlushLocalEvents() => Client.Flush();
            public void Reset() { }
        }

        private class RecordingRudderClient : IRudderAnalyticsClient
        {
            public readonly List<(string UserId, string Event, IDictionary<string, object> Properties)> Tracked = new();
            public void Track(string userId, string eventName, IDictionary<string, object> properties) => Tracked.Add((userId, eventName, properties));
            public void Flush() { }
            public void Dispose() { }
        }
    }
}
