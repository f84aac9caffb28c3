/*
 * Records events for the record-view feature under the "RecordView" context. Opt-in, download and
 * section-choice events are each built from one AnalyticsProperties chain passed to a _Track
 * overload. Every method discards the returned tracker, so callers cannot chain from it.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

using System.Collections.Immutable;
using static AnalyticsPropertiesAppInsightsExtensions;

public class AnalyticsRecordViewTracker(IAnalyticsTracker tracker)
    : AnalyticsTrackerWithContextBase(tracker, "RecordView")
{
    public void EnabledRecordView(string referrer, string userId, string orgId, string orgName)
    {
        // Attaches the App Insights user id and organisation details alongside the referrer, so
        // this opt-in event can be tied to a user and organisation.
        _Track(Events.RecordViewOptIn,
            AnalyticsProperties.Empty.AddProperty("referrer", referrer)
                .AddAppInsightsUserId(userId, true)
                .AddAppInsightsOrganisationDetails(orgId, orgName, true));
    }

    public void TrackRecordViewOptInButtonClick(string referrer)
    {
        // Starts from DefaultProperties rather than AnalyticsProperties.Empty, then adds the
        // internal referrer to it.
        _Track(
            UserAnalyticsEvent.CreateForDesktop(EventObjectName.RecordViewOptIn, EventObjectType.Button,
                EventAction.Click), DefaultProperties.AddProperty(Properties.InternalReferrer, referrer));
    }

    public void TrackAttachPatientRecordOptInCancelled()
    {
        _Track("Clicked", "Cancel opt in to attach patient record");
    }

    public void TrackRecordViewLinkDownload(string origin)
    {
        _Track(Events.RecordViewPdfDownload, AnalyticsProperties.Empty.AddProperty("origin", origin));
    }
    
    public void TrackPatientRecordSectionsConfirm(ImmutableArray<string> selectedSections)
    {
        // Sends the chosen sections as one comma-separated string. For example, ["Allergies",
        // "Medication"] becomes "Allergies, Medication".
        _Track("Clicked", "confirm patient record sections from use case",
            AnalyticsProperties.Empty.AddProperty("selectedSections", string.Join(", ", selectedSections)));
    }

    public void TrackPatientRecordSectionsCancelled()
    {
        _Track("Clicked", "skip patient record sections from use case");
    }
}
