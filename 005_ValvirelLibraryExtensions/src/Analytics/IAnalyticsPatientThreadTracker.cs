namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Tracks finding, viewing and opening a patient. The methods return a tracker or timer instead
    /// of sending a finished event.
    /// </summary>
    public interface IAnalyticsPatientThreadTracker
    {
        IAnalyticsTracker TrackClickedFindPatient(string productOrigin);

        /// <summary>
        /// Track viewed patient.
        /// </summary>
        /// <param name="stopWatch">An analytics stopwatch that keeps track of the time that the patient was viewed</param>
        IAnalyticsEventTimer TrackViewedPatient(IStopWatch stopWatch);
        /// <summary>
        /// Returns the tracker, so the caller decides what further tracking to do with it.
        /// </summary>
        IAnalyticsTracker TrackOpenedPatientInPrincipalSystem();
    }
}
