/*
 * Records events in the "Fleming" context for a healthcare professional: patient searches, sent
 * messages and video invitations, login outcomes, conversation statistics and direct patient
 * links. Most methods send a named event with loosely keyed properties through the context base.
 * The email and SSO login methods first send their named event and then call TrackLoginSuccess or
 * TrackLoginFailure, so one login produces two events. Methods that return IAnalyticsTracker hand
 * back the result of _Track so a caller can chain further tracking.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsFlemingTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsFlemingTracker(IAnalyticsTracker tracker) : base(tracker, "Fleming")
        {
        }

        /// <summary>
        /// Organisation details are added twice, once with each flag value, before the clinician
        /// role and the optional specialist area.
        /// </summary>
        public IAnalyticsTracker TrackSearchedForPatient(int organisationId, string organisationName, string healthcareRole, string? specialistArea)
            => _Track(
                "Searched For Patient",
                AnalyticsProperties.Empty
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, false)
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, true)
                    .AddClinicianRoleAndSpecialistArea(healthcareRole, specialistArea));

        public void TrackEmailLoginSuccess(
            string applicationUserId,
            string email,
            string healthcareRole,
            bool with2faRemembered)
        {
            // The email is recorded only as _GetDomain's result under "Email Domain", never as the
            // raw address.
            _Track(
                "Logged in with email",
                AnalyticsProperties.Empty
                    .AddClinicianRole(healthcareRole)
                    .AddProperty("user_AuthenticatedId", applicationUserId)
                    .AddProperty("Email Domain", _GetDomain(email))
            );
            // The structured login event follows the named one. No organisation id is passed, so
            // it defaults to null.
            TrackLoginSuccess(applicationUserId, with2faRemembered, AnalyticPropertyValue.LoginMethod.Email);
        }

        public void TrackEmailLoginFailure(
            string reason,
            string? applicationUserId,
            string email)
        {
            _Track(
                "Failed to log in with email",
                AnalyticsProperties.Empty
                    .AddProperty("Failure Reason", reason)
                    .AddProperty("user_AuthenticatedId", applicationUserId)
                    .AddProperty("Email Domain", _GetDomain(email))
            );
            // The structured failure event is sent with the Email login method and no organisation
            // id.
            TrackLoginFailure(null, AnalyticPropertyValue.LoginMethod.Email);
        }

        public void TrackSentMessage(int organisationId, string organisationName, bool sentSuccess, string healthcareRole, string? specialistArea)
        {
            // sentSuccess picks the success or failure event, and only its NameWithoutContext
            // string is passed to _Track. The property set matches TrackSearchedForPatient.
            _Track(
                (sentSuccess ? Events.FlemingSentMessageSuccess : Events.FlemingSentMessageFailed).NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, false)
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, true)
                    .AddClinicianRoleAndSpecialistArea(healthcareRole, specialistArea)
            );
        }

        public void TrackSentVideoInvitation(
            int organisationId,
            string organisationName,
            bool sentSuccess,
            string healthcareRole,
            string? specialistArea)
        {
            // Same shape as TrackSentMessage, choosing between the video invitation success and
            // failure events.
            _Track(
                (sentSuccess
                        ? Events.FlemingSentVideoInvitationSuccess
                        : Events.FlemingSentVideoInvitationFailed)
                    .NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, false)
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, true)
                    .AddClinicianRoleAndSpecialistArea(healthcareRole, specialistArea)
            );
        }

        public void TrackNhsSsoLoginSuccess(string applicationUserId, string email, string? ods, string healthcareRole, bool with2faRemembered)
        {
            // ods is passed to AddProperty as given, null included, and the clinician role is
            // added last.
            _Track(
                "Logged in with SSO",
                AnalyticsProperties.Empty
                    .AddProperty("user_AuthenticatedId", applicationUserId)
                    .AddProperty("Email Domain", _GetDomain(email))
                    .AddProperty("ODS", ods)
                    .AddClinicianRole(healthcareRole)
            );
            // NhsSingleSignOn is the login method here, so the structured event's IsSingleSignOn
            // comes from that value's IsSingleSignOnLoginMethod result.
            TrackLoginSuccess(applicationUserId, with2faRemembered, AnalyticPropertyValue.LoginMethod.NhsSingleSignOn);
        }

        /// <summary>
        /// Sends the structured Account LogIn event on global properties version 2 with a logged-in
        /// status, to every tracker scope. IsSingleSignOn is derived from loginMethod rather than
        /// passed in. organisationId defaults to null, which is how the email and SSO callers leave
        /// it.
        /// </summary>
        public void TrackLoginSuccess(string? applicationUserId, bool with2faRemembered, AnalyticPropertyValue.LoginMethod loginMethod, int? organisationId = null)
        {
            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.LogIn),
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddRudderStackUserId(applicationUserId)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddProperty(Properties.LoginMethod, loginMethod)
                    .AddProperty(Properties.IsSingleSignOn, loginMethod.IsSingleSignOnLoginMethod())
                    .AddProperty(Properties.IsTwoFactorRemembered, with2faRemembered),
                AnalyticsTrackerScope.All);
        }

        public void TrackNhsSsoLoginFailure(string failureReason, string? applicationUserId, string email, string? ods)
        {
            _Track(
                "Failed to log in with SSO",
                AnalyticsProperties.Empty
                    .AddProperty("Failure Reason", failureReason)
                    .AddProperty("user_AuthenticatedId", applicationUserId)
                    .AddProperty("Email Domain", _GetDomain(email))
                    .AddProperty("ODS", ods)
            );
            // The structured failure event carries the user id and the NhsSingleSignOn login
            // method.
            TrackLoginFailure(applicationUserId, AnalyticPropertyValue.LoginMethod.NhsSingleSignOn);
        }

        /// <summary>
        /// Sends the structured Account LogInFail event on global properties version 2 with a
        /// not-logged-in status. Unlike the success event, it is limited to the AppInsightsOnly
        /// scope and carries no two-factor flag.
        /// </summary>
        public void TrackLoginFailure(string? applicationUserId, AnalyticPropertyValue.LoginMethod loginMethod, int? organisationId = null)
        {
            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.LogInFail),
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.NotLoggedIn)
                    .AddRudderStackUserId(applicationUserId)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddProperty(Properties.LoginMethod, loginMethod)
                    .AddProperty(Properties.IsSingleSignOn, loginMethod.IsSingleSignOnLoginMethod()),
                AnalyticsTrackerScope.AppInsightsOnly);
        }

        /// <summary>
        /// Records message counts over a day range. The Events value itself is passed to _Track,
        /// not its NameWithoutContext as in the neighbouring methods.
        /// </summary>
        public IAnalyticsTracker TrackMessagePatientFrequency(int messageFrequency, int numberOfPatientsMessaged, int numberOfDays)
        {
            var properties = AnalyticsProperties.Empty
                .AddProperty("MessageFrequency", messageFrequency)
                .AddProperty("NumberOfPatientsMessaged", numberOfPatientsMessaged)
                .AddProperty("DaysInRange", numberOfDays);

            return _Track(Events.FlemingUserToPatientMessageFrequency, properties);
        }
        
        /// <summary>
        /// Same counts as TrackMessagePatientFrequency, broken down by the clinician's healthcare
        /// role.
        /// </summary>
        public IAnalyticsTracker TrackPatientConversationLengthForHealthcareRole(string healthcareRole, int messageFrequency, int numberOfPatientsMessaged, int numberOfDays)
        {
            var properties = AnalyticsProperties.Empty
                .AddProperty("MessageFrequency", messageFrequency)
                .AddProperty("NumberOfPatientsMessaged", numberOfPatientsMessaged)
                .AddProperty("DaysInRange", numberOfDays)
                .AddClinicianRole(healthcareRole);

            return _Track(Events.FlemingPatientConversationLengthForHealthcareRole.NameWithoutContext, properties);
        }
        
        public IAnalyticsTracker TrackPatientConversationLengthForSpecialistArea(string? specialistArea, int messageFrequency, int numberOfPatientsMessaged, int numberOfDays)
        {
            var properties = AnalyticsProperties.Empty
                .AddProperty("MessageFrequency", messageFrequency)
                .AddProperty("NumberOfPatientsMessaged", numberOfPatientsMessaged)
                .AddProperty("DaysInRange", numberOfDays)
                .AddContextlessProperty("userSpecialistArea", specialistArea);

            return _Track(Events.FlemingPatientConversationLengthForSpecialistArea.NameWithoutContext, properties);
        }

        /// <summary>
        /// Records a successful direct patient link with only the organisation id, added with the
        /// flag set to true.
        /// </summary>
        public IAnalyticsTracker TrackGenerateDirectPatientLinkSuccess(int organisationId)
        {
            var properties = AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId, true);
            
            return _Track(Events.GenerateDirectPatientLinkSuccess.NameWithoutContext, properties);
        }

        /// <summary>
        /// Failure counterpart of TrackGenerateDirectPatientLinkSuccess, with the same single
        /// property.
        /// </summary>
        public IAnalyticsTracker TrackGenerateDirectPatientLinkFailure(int organisationId)
        {
            var properties = AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId, true);
            
            return _Track(Events.GenerateDirectPatientLinkFailure.NameWithoutContext, properties);
        }
    }
}
