/*
 * Records two unified-compose events through the context-free AnalyticsTrackerBase: a toolbar
 * button click, and a page view when compose is opened from a scribe request.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsUnifiedComposeTracker : AnalyticsTrackerBase
  {
    public AnalyticsUnifiedComposeTracker(IAnalyticsTracker tracker) : base(tracker)
    {
    }

    public void TrackClickedToolbarButton(bool isMedicalRecordPatientSelected, bool isLoggedIn, bool isRedesignedToolbar)
    {
      // Identical in shape to the unified inbox toolbar click; only the fixed ToolbarOption value
      // "UnifiedCompose" tells the two apart.
      _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.Button, EventAction.Click),
        AnalyticsProperties
          .CreateWithGlobalProperties(
            2, EventUserType.HealthcareProfessional,
            isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
          .AddProperty(Properties.PatientSelected, isMedicalRecordPatientSelected)
          .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
          .AddProperty(Properties.ToolbarOption, "UnifiedCompose")
      );
    }

    public void TrackOpenFromScribeRequest(string scribeConsultationId)
    {
      // ProductOrigin here is the literal string "AmbientScribe", not a ProductOrigin enum value,
      // and the user is always reported as logged in, whatever the caller's state.
      _Track(
        UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageCompose, EventObjectType.Page, EventAction.View),
        AnalyticsProperties
          .CreateWithGlobalProperties(
            1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
          .AddProperty(Properties.ProductOrigin, "AmbientScribe")
          .AddProperty(Properties.ScribeConsultationId, scribeConsultationId)
      );
    }
  }
}
