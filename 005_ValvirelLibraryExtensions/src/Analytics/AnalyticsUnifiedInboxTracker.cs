/*
 * Sends a desktop event when the toolbar's UnifiedInbox option is clicked, recording whether a
 * medical-record patient is selected.
 */
using Valvirel.Library.Extensions.Analytics;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsUnifiedInboxTracker : AnalyticsTrackerBase
    {
        public AnalyticsUnifiedInboxTracker(IAnalyticsTracker tracker) : base(tracker)
        {
        }

        public void TrackClickedToolbarButton(bool isMedicalRecordPatientSelected, bool isLoggedIn)
        {
            // The logged-in status comes from the isLoggedIn argument, so clicks before login are
            // recorded as NotLoggedIn. The ToolbarOption value is fixed to "UnifiedInbox", and the
            // event goes to every tracker scope.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
                    .AddProperty(Properties.PatientSelected, isMedicalRecordPatientSelected)
                    .AddProperty(Properties.ToolbarOption, "UnifiedInbox"),
                AnalyticsTrackerScope.All);
        }
    }
}
