/*
 * Fans analytics events out to registered listeners. Tracker exposes an IAnalyticsTracker whose
 * calls pass the event name and properties to every registered IAnalyticsListener allowed by the
 * event's scope. Listeners sit in an immutable list that Register, Deregister and
 * DeRegisterAllListeners replace as a whole. A tracking call therefore iterates the list it read
 * when it started. Name-based events skip RudderStack listeners, while IAnalyticsEvent events
 * default to reaching all listeners.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public static class DesktopAnalytics
    {
        public static IAnalyticsTracker Tracker { get; } = new TrackerHelper();

        private class TrackerHelper : IAnalyticsTracker
        {
            public IAnalyticsTracker TrackEvent(string eventNameMajor, string eventNameMinor = null,
                AnalyticsProperties properties = null)
            {
                // Name-based events always use AppInsightsOnly scope, which leaves out
                // IRudderStackAnalyticsService listeners.
                _TrackEvent(AnalyticsHelpers.BuildEventName(eventNameMajor, eventNameMinor), properties, AnalyticsTrackerScope.AppInsightsOnly);
                // Returning this lets callers chain several TrackEvent calls.
                return this;
            }

            public IAnalyticsTracker TrackEvent(IAnalyticsEvent analyticsEvent,
                AnalyticsProperties properties = null, AnalyticsTrackerScope scope = AnalyticsTrackerScope.All)
            {
                // The caller chooses the scope here, and it defaults to All, unlike the name-based
                // overload.
                _TrackEvent(analyticsEvent.GetName(), properties, scope);
                return this;
            }
        }

        private static ImmutableList<IAnalyticsListener> _analyticsListeners = ImmutableList<IAnalyticsListener>.Empty;

        public static void Register(IAnalyticsListener listener)
        {
            // Add does not reject duplicates, so a listener registered twice receives each event
            // twice. Deregister's Remove takes out only the first matching entry.
            _analyticsListeners = _analyticsListeners.Add(listener);
        }

        public static void Deregister(IAnalyticsListener listener)
        {
            _analyticsListeners = _analyticsListeners.Remove(listener);
        }

        public static void DeRegisterAllListeners()
        {
            _analyticsListeners = ImmutableList<IAnalyticsListener>.Empty;
        }

        private static void _TrackEvent(string eventName, AnalyticsProperties properties,
            AnalyticsTrackerScope scope)
        {
            // The Where reads _analyticsListeners once, so listeners registered or removed during
            // delivery do not affect this event.
            _analyticsListeners.Where(tracker => _FilterTrackers(tracker, scope))
                .ForEach(listener => listener.TrackEvent(eventName, properties));
        }

        private static bool _FilterTrackers(IAnalyticsListener tracker, AnalyticsTrackerScope scope)
        {
            // All passes every listener and AppInsightsOnly drops IRudderStackAnalyticsService
            // implementations. Any other scope value matches no listener, so the event goes
            // nowhere.
            switch (scope)
            {
                case AnalyticsTrackerScope.All:
                    return true;
                case AnalyticsTrackerScope.AppInsightsOnly:
                    return !(tracker is IRudderStackAnalyticsService);
                default:
                    return false;
            }
        }
    }
}
