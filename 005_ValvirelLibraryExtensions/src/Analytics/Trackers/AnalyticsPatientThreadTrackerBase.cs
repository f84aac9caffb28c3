/*
 * Adds patient-thread events to the context-scoped tracker base: viewing a patient (timed through
 * the given stopwatch), clicking find patient, and opening a patient in the principal system.
 * Subclasses such as the SMS tracker pass their own context string through to
 * AnalyticsTrackerWithContextBase and inherit these events.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public class AnalyticsPatientThreadTrackerBase : AnalyticsTrackerWithContextBase, IAnalyticsPatientThreadTracker
{
    public AnalyticsPatientThreadTrackerBase(IAnalyticsTracker tracker, string context) : base(tracker, context)
    {
    }

    public IAnalyticsEventTimer TrackViewedPatient(IStopWatch stopWatch) => _TrackTimed("Viewed", "Patient", stopWatch);

    public IAnalyticsTracker TrackClickedFindPatient(string productOrigin) =>
        _Track("Clicked", "Find Patient", AnalyticsProperties.Empty.AddProperty(Properties.ProductOrigin, productOrigin));
    /// <summary>
    /// Records two events in turn: first a verb/noun event, then a desktop button-click event with
    /// global properties and the simple-message product origin. Only the tracker returned by the
    /// second call goes back to the caller.
    /// </summary>
    public IAnalyticsTracker TrackOpenedPatientInPrincipalSystem()
    {
        _Track("Opened", "Patient In Principal System");
        
        return _Track(UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.OpenPatientInMedicalRecord,
                EventObjectType.Button,
                EventAction.Click),
            AnalyticsProperties
                .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.SimpleMessage));
    }
}
