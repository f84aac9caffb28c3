/*
 * Records toolbar interactions as structured desktop events whose logged-in status follows the
 * caller's isLoggedIn flag instead of being fixed to LoggedIn. Button clicks are delegated to
 * _TrackToolbarOptionClick, while menu-item clicks and status-bar moves build their events here.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsToolbarTracker : AnalyticsTrackerWithContextBase
  {
    public AnalyticsToolbarTracker(IAnalyticsTracker tracker) : base(tracker, "Toolbar")
    {
    }
    
    public void TrackClickedButton(bool patientSelected, bool isLoggedIn, bool isRedesignedToolbar, string name)
    {
      _TrackToolbarOptionClick(patientSelected, isLoggedIn, isRedesignedToolbar, name);
    }

    public void TrackClickedMenuItem(bool patientSelected, bool isLoggedIn, bool isRedesignedToolbar, string toolbarOption)
    {
      // A menu-item click on the ToolbarOption object at version 2, carrying patient selection,
      // toolbar variant and the chosen option name.
      _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.MenuItem, EventAction.Click),
        AnalyticsProperties
          .CreateWithGlobalProperties(
              2, EventUserType.HealthcareProfessional,
              isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
          .AddProperty(Properties.PatientSelected, patientSelected)
          .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
          .AddProperty(Properties.ToolbarOption, toolbarOption)
      );
    }

    public void TrackStatusBarDirectionChange(bool isLoggedIn, bool isAboveToolbar)
    {
      // An Update action on the status bar component at version 1; isAboveToolbar records its new
      // position relative to the toolbar.
      _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarStatusBar, EventObjectType.Component, EventAction.Update),
        AnalyticsProperties
          .CreateWithGlobalProperties(
            1, EventUserType.HealthcareProfessional,
            isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
          .AddProperty(Properties.IsAboveToolbar, isAboveToolbar)
      );
    }
  }
}
