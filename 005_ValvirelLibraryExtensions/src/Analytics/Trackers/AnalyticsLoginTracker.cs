/*
 * Records healthcare-professional logins and login attempts. Each public method fixes a login
 * method and forwards the user id and client app to one of two private builders. The two builders
 * differ only in the action they send, LogIn or LoginAttempt. Both create a server-side Account
 * event with global properties for a logged-in healthcare professional and attach user and
 * organisation ids, the login method, a single-sign-on flag and the client app as source type.
 * They send to every tracker scope.
 */
using Valvirel.Library.Extensions.Analytics;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{

    public sealed class AnalyticsLoginTracker : AnalyticsTrackerBase
    {
        public AnalyticsLoginTracker(IAnalyticsTracker tracker) : base(tracker)
        {

        }

        public void TrackLoginWithPasswordless(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {
            _TrackLoginSuccess(applicationUserId, AnalyticPropertyValue.LoginMethod.Passwordless, clientApp);
        }

        public void TrackLoginWithEmail(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {
            _TrackLoginSuccess(applicationUserId, AnalyticPropertyValue.LoginMethod.Email, clientApp);
        }

        public void TrackLoginWithNhsSso(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {
            _TrackLoginSuccess(applicationUserId, AnalyticPropertyValue.LoginMethod.NhsSingleSignOn, clientApp);
        }

        public void TrackLoginWithOrganisationToken(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {
            _TrackLoginSuccess(applicationUserId, AnalyticPropertyValue.LoginMethod.OrganisationToken, clientApp);
        }
        
        /// <summary>
        /// Cross-device login is the only method with both a success event and an attempt event
        /// (the next method), so the two can be paired per user.
        /// </summary>
        public void TrackLoginSuccessWithCrossDeviceLogin(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {

            _TrackLoginSuccess(applicationUserId, AnalyticPropertyValue.LoginMethod.CrossDeviceLogin, clientApp);
        }
        
        public void TrackLoginAttemptWithCrossDeviceLogin(string applicationUserId, AnalyticPropertyValue.ClientApp clientApp)
        {

            _TrackLoginAttempt(applicationUserId, AnalyticPropertyValue.LoginMethod.CrossDeviceLogin, clientApp);
        }
        
        /// <summary>
        /// organisationId is optional, and no method in this class passes it, so every login event
        /// from here goes out with a null organisation id. IsSingleSignOn is computed from
        /// loginMethod rather than passed in, so it always agrees with the LoginMethod property.
        /// </summary>
        private void _TrackLoginSuccess(
            string applicationUserId,
            AnalyticPropertyValue.LoginMethod loginMethod,
            AnalyticPropertyValue.ClientApp clientApp,
            int? organisationId = null)
        {
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.LogIn),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddRudderStackUserId(applicationUserId)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddProperty(Properties.LoginMethod, loginMethod)
                    .AddProperty(Properties.IsSingleSignOn, AnalyticPropertyValue.IsSingleSignOnLoginMethod(loginMethod))
                    .AddProperty(Properties.SourceType, clientApp),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Builds the same properties as _TrackLoginSuccess, including the LoggedIn status. Only
        /// the EventAction differs, so a change to one builder's property set usually needs the
        /// same change here to keep the two events comparable.
        /// </summary>
        private void _TrackLoginAttempt(
            string applicationUserId,
            AnalyticPropertyValue.LoginMethod loginMethod,
            AnalyticPropertyValue.ClientApp clientApp,
            int? organisationId = null)
        {
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.LoginAttempt),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddRudderStackUserId(applicationUserId)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddProperty(Properties.LoginMethod, loginMethod)
                    .AddProperty(Properties.IsSingleSignOn, AnalyticPropertyValue.IsSingleSignOnLoginMethod(loginMethod))
                    .AddProperty(Properties.SourceType, clientApp),
                AnalyticsTrackerScope.All);
        }
    }
}
