using System.Collections.Generic;
using System.Linq;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions.Analytics;
using Xunit;

namespace valviRel.Tests
{
    // DesktopAnalytics keeps its listeners in static state, so this class runs in the collection of the other
    // test that registers listeners (ServiceLayer006Tests' own, named as xunit names a class's collection).
    [Collection("Test collection for valviRel.Tests.ServiceLayer006Tests")]
    public class AnalyticsTests
    {
        // Job 14: the email tracker the external email screens take from DesktopAnalytics.Tracker sends its
        // structured event, with the factory's context and the global properties, to every listener; its
        // legacy twin goes to Application Insights only.
        [Fact]
        public void EmailTrackerEventsReachTheListenersWithTheirPropertiesAndLegacyTwinsSkipRudderStack()
        {
            var appInsights = new RecordingListener();
            var rudderStack = new RecordingRudderStackListener();
            DesktopAnalytics.Register(appInsights);
            DesktopAnalytics.Register(rudderStack);
            try
            {
                DesktopAnalytics.Tracker.ContactBrowser().TrackAddContactFlowStarted();
                DesktopAnalytics.Tracker.Email().TrackClinicianConversationActionClick("c-17", true, "Inbox",
                    AnalyticPropertyValue.ConversationAction.Reply, AnalyticPropertyValue.ConversationAction.Archive);
            }
            finally
            {
                DesktopAnalytics.Deregister(appInsights);
                DesktopAnalytics.Deregister(rudderStack);
            }

            Assert.Equal(new[] { "ClinicianContactAdd Button Click App", "ClinicianConversationAction Button Click App" },
                rudderStack.Events.Select(x => x.Name));
            var add = rudderStack.Events[0].Properties;
            Assert.Equal("2", add["eventVersion"]);
            Assert.Equal("HealthcareProfessional", add["eventUserType"]);
            Assert.Equal("True", add["userIsLoggedIn"]);
            Assert.Equal("ContactBrowser", add["productOrigin"]);
            var action = rudderStack.Events[1].Properties;
            Assert.Equal("Archive", action["actionSelected"]);
            Assert.Equal("c-17", action["clinicianConversationId"]);

            Assert.Equal(3, appInsights.Events.Count);
            Assert.Equal("Contactbrowser - Clicked Add Contact", appInsights.Events[1].Name);
        }

        private class RecordingListener : IAnalyticsListener
        {
            public readonly List<(string Name, IDictionary<string, string> Properties)> Events = new();

            public void TrackEvent(string eventName, AnalyticsProperties properties = null)
                => Events.Add((eventName, properties?.GetPropertiesAsStrings()));
        }

        private class RecordingRudderStackListener : RecordingListener, IRudderStackAnalyticsService
        {
            public void Initialise() { }
            public void FlushLocalEvents() { }
            public void Reset() { }
        }
    }
}
