
/*
 * Tracks patient-thread actions; viewing a patient returns a timer, while the other two methods
 * return a tracker directly.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public interface IAnalyticsPatientThreadTracker
{
    IAnalyticsTracker TrackClickedFindPatient(string productOrigin);
    IAnalyticsEventTimer TrackViewedPatient(IStopWatch stopWatch);
    IAnalyticsTracker TrackOpenedPatientInPrincipalSystem();
}
