/*
 * Records record-view and patient-record-section interactions as analytics events by forwarding to
 * the base class's _Track overloads. Each method builds its own property set from
 * AnalyticsProperties.Empty or DefaultProperties, and all events share the "RecordView" context
 * passed up by the constructor.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsRecordViewTracker : AnalyticsTrackerWithContextBase
{
    public AnalyticsRecordViewTracker(IAnalyticsTracker tracker) : base(tracker, "RecordView") { }

    public void EnabledRecordView(string referrer, string userId, string orgId, string orgName) =>
        _Track(Events.RecordViewOptIn, AnalyticsProperties.Empty.AddProperty("referrer", referrer)
                                                               .AddAppInsightsUserId(userId)
                                                               .AddAppInsightsOrganisationDetails(orgId, orgName));

    /// <summary>
    /// This is the only call here that starts from DefaultProperties and sets the scope explicitly.
    /// The referrer is stored under Properties.InternalReferrer rather than a literal key.
    /// </summary>
    public void TrackRecordViewOptInButtonClick(string referrer) =>
        // TrackDesktopEvent isn't used here because this is tracked on both the desktop and mobile web app 
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.RecordViewOptIn, EventObjectType.Button, EventAction.Click),
            DefaultProperties.AddProperty(Properties.InternalReferrer, referrer), AnalyticsTrackerScope.All);

    /// <summary>
    /// Uses the action-and-description overload with the fixed action "Clicked" and passes no
    /// property set.
    /// </summary>
    public void TrackAttachPatientRecordOptInCancelled() =>
        _Track("Clicked", "Cancel opt in to attach patient record");

    public void TrackRecordViewLinkDownload(string origin) =>
        _Track(Events.RecordViewPdfDownload, AnalyticsProperties.Empty.AddProperty("origin", origin));

    /// <summary>
    /// The sections are flattened into one comma-separated value. For example, ["Allergies",
    /// "Medications"] becomes "Allergies, Medications", and an empty array gives an empty string.
    /// </summary>
    public void TrackPatientRecordSectionsConfirm(ImmutableArray<string> selectedSections) =>
        _Track("Clicked", "confirm patient record sections from use case",
            AnalyticsProperties.Empty.AddProperty("selectedSections", string.Join(", ", selectedSections)));

    public void TrackPatientRecordSectionsCancelled() =>
        _Track("Clicked", "skip patient record sections from use case");
}
