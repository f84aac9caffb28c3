namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Implementations supply the event name that trackers emit.
    /// </summary>
    public interface IAnalyticsEvent
    {
        /// <summary>
        /// Gets the event name
        /// </summary>
        string GetName();
    }
}
