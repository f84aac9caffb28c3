/*
 * Provides patient-related analytics calls under a context the caller supplies, so one set of
 * methods can report from different places. Viewing a patient is a timed event driven by the given
 * stopwatch, while the other methods send one-off events.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsPatientThreadTrackerBase : AnalyticsTrackerWithContextBase, IAnalyticsPatientThreadTracker
    {
        public AnalyticsPatientThreadTrackerBase(IAnalyticsTracker tracker, string context) : base(tracker, context) { }

        public IAnalyticsEventTimer TrackViewedPatient(IStopWatch stopWatch) => _TrackTimed("Viewed", "Patient", stopWatch);

        public IAnalyticsTracker TrackClickedFindPatient(string productOrigin) =>
            _Track("Clicked", "Find Patient", AnalyticsProperties.Empty.AddProperty(Properties.ProductOrigin, productOrigin));

        /// <summary>
        /// Sends two events in order: first the verb-and-noun event, whose result is discarded,
        /// then a desktop button-click event with global properties and the product origin, sent
        /// with scope All. Only the second result is returned.
        /// </summary>
        public IAnalyticsTracker TrackOpenedPatientInPrincipalSystem()
        {
            _Track("Opened", "Patient In Principal System");

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                        EventObjectName.OpenPatientInMedicalRecord,
                        EventObjectType.Button,
                        EventAction.Click
                    ),
                AnalyticsProperties.CreateWithGlobalProperties(
                        2,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn
                    )
                    .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.SimpleMessage),
                AnalyticsTrackerScope.All
            );
        }
    }
}
