/*
 * Records referral and registration events under the "Referral" context. Simple referral actions
 * use verb/noun names through _Track, and some also send the same names again through TrackEvent
 * on the tracker that _Track returns. Registration outcomes use server-side UserAnalyticsEvent
 * objects with global properties.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

using static AnalyticsPropertiesAppInsightsExtensions;

public class AnalyticsReferralTracker(IAnalyticsTracker tracker) : AnalyticsTrackerWithContextBase(tracker, "Referral")
{
    public IAnalyticsTracker TrackCopiedReferralLink() => 
        _Track("Copied Referral Link", "External SMS Referral");

    public IAnalyticsTracker TrackOpenedExternalSmsReferralWindow(string referralSource)
    {
        // Records the window-opened event through _Track, then records the source-specific event.
        // Both names are sent again through TrackEvent on the returned tracker, so four calls go
        // out in all.
        _Track("Opened Window", "External SMS Referral");
        return _Track("Opened Window - External SMS Referral", referralSource)
            .TrackEvent("Opened Window", "External SMS Referral")
            .TrackEvent("Opened Window - External SMS Referral", referralSource);
    }

    public IAnalyticsTracker TrackOpenedExternalSmsReferralEmail()
    {
        // Keeps the tracker from _Track so the same name pair can also go through TrackEvent, and
        // then returns that tracker.
        var referralClinicalUserAnalytics = _Track("Opened Draft Email", "External SMS Referral");
        referralClinicalUserAnalytics.TrackEvent("Opened Draft Email", "External SMS Referral");

        return referralClinicalUserAnalytics;
    }

    public IAnalyticsTracker TrackClickedHappyOnReferralPath()
    {
        // Records that the referral prompt was viewed, then records two click events for the Happy
        // button, all on the same returned tracker.
        var clinicalPromptResponsibility = _Track("Viewed", "Referral Prompt");
        clinicalPromptResponsibility.TrackEvent("Clicked Button", "Happy");
        clinicalPromptResponsibility.TrackEvent("Clicked Button - Happy", "Referral Path");
        return clinicalPromptResponsibility;
    }

    /// <summary>
    /// Raises a server account-creation event for a logged-in user. It carries which product the
    /// account is for, the source app and whether single sign-on was used.
    /// </summary>
    public void TrackUserRegistered(AnalyticPropertyValue.ClientApp? product, AnalyticPropertyValue.ClientApp sourceType, bool isSso)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.Create)
            , AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
            .AddProperty(Properties.CreateAccountFor, product)
            .AddProperty(Properties.SourceType, sourceType)
            .AddProperty(Properties.IsSingleSignOn, isSso));
    }

    /// <summary>
    /// Unlike a successful registration, this marks the user as not logged in, omits the
    /// single-sign-on flag and limits the event to AppInsightsOnly scope.
    /// </summary>
    public void TrackFailedToRegister(AnalyticPropertyValue.ClientApp? product, AnalyticPropertyValue.ClientApp sourceType)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.CreateFail),
            AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.NotLoggedIn)
                .AddProperty(Properties.CreateAccountFor, product)
                .AddProperty(Properties.SourceType, sourceType),
            AnalyticsTrackerScope.AppInsightsOnly
        );
    }

    /// <summary>
    /// Uses the single-name _Track overload with no properties.
    /// </summary>
    public IAnalyticsTracker TrackStartedChainWebsiteRegistration()
        => _Track("Started Chain Website Registration");
}
