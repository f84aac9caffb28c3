/*
 * Records one event, the unified inbox toolbar button click at version 2, with logged-in status
 * taken from isLoggedIn and ToolbarOption fixed to "UnifiedInbox", the only value that
 * distinguishes it from the unified compose click.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsUnifiedInboxTracker : AnalyticsTrackerBase
  {
    public AnalyticsUnifiedInboxTracker(IAnalyticsTracker tracker) : base(tracker)
    {
    }

    public void TrackClickedToolbarButton(bool isMedicalRecordPatientSelected, bool isLoggedIn, bool isRedesignedToolbar)
    {
      _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties
          .CreateWithGlobalProperties(
            2, EventUserType.HealthcareProfessional,
            isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
          .AddProperty(Properties.PatientSelected, isMedicalRecordPatientSelected)
          .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
          .AddProperty(Properties.ToolbarOption, "UnifiedInbox")
      );
    }
  }
}
