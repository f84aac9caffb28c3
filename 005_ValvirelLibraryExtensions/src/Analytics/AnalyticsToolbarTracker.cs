/*
 * Sends Toolbar-context analytics events for clicks on toolbar buttons and menu items. The events
 * carry whether a patient is selected, whether the user is logged in, and which option was used.
 */
using ValviRel.Analytics;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsToolbarTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsToolbarTracker(IAnalyticsTracker tracker) : base(tracker, "Toolbar") { }

        public void TrackClickedButton(bool patientSelected, bool isLoggedIn, string name)
        {
            _TrackToolbarOptionClick(patientSelected, isLoggedIn, name);
        }

        /// <summary>
        /// Builds a desktop menu-item click event and maps isLoggedIn onto the logged-in or
        /// logged-out status in the global properties. patientSelected and the option name are
        /// added as properties, and the event goes out with scope All.
        /// </summary>
        public void TrackClickedMenuItem(bool patientSelected, bool isLoggedIn, string toolbarOption)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption,
                        EventObjectType.MenuItem,
                        EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(
                        1,
                        EventUserType.HealthcareProfessional,
                        isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.LoggedOut
                    )
                    .AddProperty(Properties.PatientSelected, patientSelected)
                    .AddProperty(Properties.ToolbarOption, toolbarOption),
                AnalyticsTrackerScope.All
            );
        }
    }
}
