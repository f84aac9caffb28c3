namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Interacts with all clients attached to the analytics service
    /// </summary>
    public interface IAnalyticsListener
    {
        /// <summary>
        /// Triggers an event
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        /// <param name="properties">Set of properties to attach to the event</param>
        void TrackEvent(string eventName, AnalyticsProperties properties = null);
    }
}
