namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Timing steps are called in order: server wait, then initial data, then Completed. The middle
    /// steps may be skipped or repeated.
    /// </summary>
    public interface IAnalyticsEventTimer
    {
        /// <summary>
        /// Set the start time of server wait time.
        /// Call this just before making network call to server. Use this for data you are awaiting for the component to inform the user ready.
        /// </summary>
        /// <returns>Fluent chain property</returns>
        IAnalyticsEventTimer MarkServerWaitTimeStart();

        /// <summary>
        /// Set the end time of server wait time. Call this when the data you required from server is retrieved.
        /// </summary>
        /// <remarks>
        /// This can't be directly called after <see cref="MarkServerWaitTimeStart"/> because subsequent network call might happen.
        /// Or this can be called without <see cref="MarkServerWaitTimeStart"/> to work with async fetching data.
        /// </remarks>
        /// <returns>Fluent chain property</returns>
        IAnalyticsEventTimer MarkServerWaitTimeComplete();

        /// <summary>
        /// Set initial data can be used and the end time of initial components wait time.
        /// Call this after all the fundamental data is used to show initial page.
        /// </summary>
        /// <remarks>
        /// This can be called again at last component data has loaded if no additional fundamental data is needed.
        /// </remarks>
        /// <returns>Fluent chain property</returns>
        IAnalyticsEventTimer MarkInitialDataWaitTimeComplete();
        
        /// <summary>
        /// Stop the stopwatches and calculate the total time regardless even if <see cref="MarkServerWaitTimeComplete"/> or <see cref="MarkInitialDataWaitTimeComplete"/> hasn't been called.
        /// </summary>
        /// <param name="properties">Properties to attach to the event</param>
        /// <returns>Fluent chain property</returns>
        IAnalyticsTracker Completed(AnalyticsProperties properties = null);
    }
}
