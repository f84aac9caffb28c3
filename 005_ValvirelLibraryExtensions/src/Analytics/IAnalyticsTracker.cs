namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Each overload returns the tracker itself, so calls can be chained.
    /// </summary>
    public interface IAnalyticsTracker
    {
        /// <summary>
        /// Tracks an event using a Majour and Minor category.
        /// </summary>
        /// <param name="eventNameMajor">The Major to benefit creating Categories from</param>
        /// <param name="eventNameMinor">The Minor to benefit creating Actions from, could be a verb</param>
        /// <param name="properties">Extra properties to attach to the event</param>
        /// <returns>Fluent chain property</returns>
        IAnalyticsTracker TrackEvent(
            string eventNameMajor,
            string eventNameMinor = null,
            AnalyticsProperties properties = null);

        /// <summary>
        /// Tracks an event using a IAnalyticsEvent and preferred AnalyticsScope
        /// </summary>
        /// <param name="analyticsEvent">The IAnalyticsEvent to track</param>
        /// <param name="properties">Extra properties to attach to the event</param>
        /// <param name="scope">The preferred listeners to pass this event to</param>
        /// <returns>Fluent chain property</returns>
        IAnalyticsTracker TrackEvent(
            IAnalyticsEvent analyticsEvent,
            AnalyticsProperties properties = null,
            AnalyticsTrackerScope scope = AnalyticsTrackerScope.All);
    }
}
