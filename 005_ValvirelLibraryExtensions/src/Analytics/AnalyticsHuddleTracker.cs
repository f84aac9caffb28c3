/*
 * Sends Huddle-context analytics events for message and group actions. Each event is named only by
 * a verb and a noun, with no properties, and returns the tracker the base _Track call yields.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsHuddleTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsHuddleTracker(IAnalyticsTracker tracker) : base(tracker, "Huddle") { }

        public IAnalyticsTracker TrackSentMessage() => _Track("Sent", "Message");

        public IAnalyticsTracker TrackReadMessage() => _Track("Read", "Message");

        public IAnalyticsTracker TrackCreatedGroup() => _Track("Created", "Group");

        public IAnalyticsTracker TrackEditedGroup() => _Track("Edited", "Group");

        public IAnalyticsTracker TrackArchivedGroup() => _Track("Archived", "Group");
    }
}
