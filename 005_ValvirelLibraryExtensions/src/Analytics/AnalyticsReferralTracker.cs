/*
 * Records "Referral" context events for referral links, the external SMS referral window and
 * email, the referral prompt, and user registration. Some methods call TrackEvent directly on the
 * tracker that _Track returns, so one call records several events. The registration methods send a
 * named event and then a structured Account event built on version 1 global properties.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsReferralTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsReferralTracker(IAnalyticsTracker tracker) : base(tracker, "Referral")
        {
        }
        public IAnalyticsTracker TrackCopiedReferralLink()
        {
            return _Track("Copied Referral Link", "External SMS Referral");
        }

        public IAnalyticsTracker TrackOpenedExternalSmsReferralWindow(string referralSource)
        {
            // Sends the generic window event under the External SMS Referral label before the
            // source-specific one.
            _Track("Opened Window", "External SMS Referral");
            // The referral source is the second argument of the source-specific event. Both window
            // events are then repeated through TrackEvent on the returned tracker, and the last
            // TrackEvent's result is returned.
            return _Track("Opened Window - External SMS Referral", referralSource)
                .TrackEvent("Opened Window", "External SMS Referral")
                .TrackEvent("Opened Window - External SMS Referral", referralSource);
        }
        
        public IAnalyticsTracker TrackOpenedExternalSmsReferralEmail()
        {
            // The draft email event goes through _Track and then again through TrackEvent on the
            // same returned tracker.
            var result = _Track("Opened Draft Email", "External SMS Referral");
            result.TrackEvent("Opened Draft Email", "External SMS Referral");
            return result;
        }
        
        public IAnalyticsTracker TrackClickedHappyOnReferralPath()
        {
            // The prompt view goes through _Track, and the two button clicks go through TrackEvent
            // on the returned tracker, which is then returned.
            var result = _Track("Viewed", "Referral Prompt");
            result.TrackEvent("Clicked Button", "Happy");
            result.TrackEvent("Clicked Button - Happy", "Referral Path");
            return result;
        }
        
        public void TrackUserRegistered(string email, string product, string channel, string referralSource, bool isSso)
        {
            // Only _GetDomain's result for the email is recorded, under "Domain".
            var analyticsProperties = AnalyticsProperties.Empty
                .AddProperty("Domain", _GetDomain(email))
                .AddProperty("Product", product)
                .AddProperty("Channel", channel)
                .AddProperty("Referral Source", referralSource);
                        
            _Track("Registered", analyticsProperties);
                        
            // The structured event runs the product through Properties.Products.Sanitise, while
            // the named event above keeps the raw string. It goes to every tracker scope.
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.Create),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.CreateAccountFor, Properties.Products.Sanitise(product))
                    .AddProperty(Properties.IsSingleSignOn, isSso),
                AnalyticsTrackerScope.All);
        }
                
        public void TrackFailedToRegister(string email, string product, string channel, string failureReason)
        {
            var analyticsProperties = AnalyticsProperties.Empty
                .AddProperty("Domain", _GetDomain(email))
                .AddProperty("Product", product)
                .AddProperty("Channel", channel)
                .AddProperty("Failure Reason", failureReason);
                        
            _Track("Failed to Register", analyticsProperties);
                        
            // The structured failure event uses a not-logged-in status and the AppInsightsOnly
            // scope, and carries no single sign-on flag.
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.CreateFail),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.NotLoggedIn)
                    .AddProperty(Properties.CreateAccountFor, Properties.Products.Sanitise(product)),
                AnalyticsTrackerScope.AppInsightsOnly);
        }
        
        public IAnalyticsTracker TrackStartedChainWebsiteRegistration()
        {
            // Calls the base _Track with only an event name and no properties.
            return base._Track("Started Chain Website Registration");
        }
    }
}
