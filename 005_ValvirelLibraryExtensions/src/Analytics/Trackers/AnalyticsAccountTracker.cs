/*
 * Builds and sends server-side analytics events about account activity: referral rewards,
 * organisation search calls, changes to a user's role or status in an organisation, and two-factor
 * code messages. Each method creates a server event from an object name and action and builds a
 * property set from the global properties. It then adds the user id, the organisation id where one
 * is given, and event-specific values, and hands all three to the inherited _Track with scope All.
 * Both search outcomes go through one private builder, so success and error events share the same
 * property layout.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    /// <summary>
    /// Passes "Account" to the base class as this tracker's context, together with the tracker it
    /// wraps.
    /// </summary>
    public class AnalyticsAccountTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsAccountTracker(IAnalyticsTracker tracker) : base(tracker, "Account") { }

        public void TrackUserReferralRewardEarned(
            string applicationUserId,
            int userReferralId,
            string rewardEventName,
            string rewardUserRole,
            DateTime earnedAt)
        {

            // The timestamp uses the "O" round-trip format, which keeps full precision and the
            // DateTimeKind: a Utc value ends in Z and a Local one carries its offset. The reward
            // event name and role go through AddPropertyIfValueNotNull, while the int referral id
            // is added directly.
            _Track(UserAnalyticsEvent.CreateForServer(
                        objectName: EventObjectName.UserReferralReward,
                        action: EventAction.Create),
                    AnalyticsProperties
                        .CreateWithGlobalProperties(
                            1,
                            EventUserType.HealthcareProfessional,
                            EventUserLoggedInStatus.LoggedIn)
                        .AddRudderStackUserId(applicationUserId)
                        .AddProperty(Properties.UserReferralId, userReferralId)
                        .AddPropertyIfValueNotNull(Properties.RewardEventName, rewardEventName)
                        .AddPropertyIfValueNotNull(Properties.RewardUserRole, rewardUserRole)
                        .AddProperty(Properties.RewardTimestampUtc, earnedAt.ToString("O")),
                    AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The public signature puts countResult before searchOrigin, but the private builder takes
        /// origin first, so the arguments are reordered here. A success call leaves errorReason
        /// null, which makes HasError false.
        /// </summary>
        public void TrackOrganisationSearchSuccess(string applicationUserId,
                                                   int searchStringLength,
                                                   int countResult,
                                                   string searchOrigin) =>
            _TrackOrganisationSearch(applicationUserId,
                                     searchStringLength,
                                     searchOrigin,
                                     countResult);

        /// <summary>
        /// Passes 0 rather than null as the result count, so an error event still carries
        /// CountResult 0 next to its reason.
        /// </summary>
        public void TrackOrganisationSearchError(string applicationUserId,
                                                 int searchStringLength,
                                                 string searchOrigin,
                                                 string errorReason) =>
            _TrackOrganisationSearch(applicationUserId,
                                     searchStringLength,
                                     searchOrigin,
                                     0,
                                     errorReason);

        /// <summary>
        /// HasError is computed only from errorReason and is true exactly when it is non-null. For
        /// example, the error path with reason "timeout" records HasError true, ErrorReason
        /// "timeout" and CountResult 0. The success path with 12 results records HasError false and
        /// CountResult 12.
        /// </summary>
        private void _TrackOrganisationSearch(string applicationUserId,
                                              int searchStringLength,
                                              string searchOrigin,
                                              int? countResult = null,
                                              string errorReason = null)
        {
            _Track(UserAnalyticsEvent.CreateForServer(
                       objectName: EventObjectName.OrganisationSearch,
                       objectType: EventObjectType.Api,
                       action: EventAction.Call),
                   AnalyticsProperties
                       .CreateWithGlobalProperties(
                           1,
                           EventUserType.HealthcareProfessional,
                           EventUserLoggedInStatus.LoggedIn)
                       .AddRudderStackUserId(applicationUserId)
                       .AddProperty(Properties.SearchStringLength, searchStringLength)
                       .AddProperty(Properties.SearchOrigin, searchOrigin)
                       .AddPropertyIfValueNotNull(Properties.CountResult, countResult)
                       .AddProperty(Properties.HasError, errorReason != null)
                       .AddPropertyIfValueNotNull(Properties.ErrorReason, errorReason),
                   AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Virtual, so subclasses can change how role or status changes are reported. The user type
        /// comes from the caller rather than being fixed. IsProxyAction is true when either
        /// actionByUserId or internalEmail is non-null, so a call with only an internal email still
        /// gives true. The proxy user, internal email and optional legal entity id use
        /// AddPropertyIfValueNotNull, while old value, new value and origin use plain AddProperty.
        /// </summary>
        public virtual void TrackUserRoleOrStatusChange(
            EventUserType eventUserType,
            string userId,
            int organisationId,
            string updateType,
            string oldValue,
            string newValue,
            string origin,
            string actionByUserId,
            string internalEmail,
            int? legalEntityId = null)
        {
            _Track(UserAnalyticsEvent.CreateForServer(
                       objectName: EventObjectName.AccountUserOrganisation,
                       action: EventAction.Update),
                   AnalyticsProperties
                       .CreateWithGlobalProperties(
                           5,
                           eventUserType,
                           EventUserLoggedInStatus.LoggedIn)
                       .AddRudderStackUserId(userId)
                       .AddRudderStackUserOrganisationId(organisationId)
                       .AddProperty(Properties.UpdateType, updateType)
                       .AddProperty(Properties.OldValue, oldValue)
                       .AddProperty(Properties.NewValue, newValue)
                       .AddProperty(Properties.Origin, origin)
                       .AddProperty(Properties.IsProxyAction, (actionByUserId != null || internalEmail != null))
                       .AddPropertyIfValueNotNull(Properties.ProxyUser, actionByUserId)
                       .AddPropertyIfValueNotNull(Properties.InternalEmail, internalEmail)
                       .AddPropertyIfValueNotNull(Properties.LegalEntityId, legalEntityId),
                   AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The organisation id is nullable here and goes straight to
        /// AddRudderStackUserOrganisationId. The optional length, message id (stored as
        /// MessageUuid) and fragment count default to null and use AddPropertyIfValueNotNull,
        /// whereas message type and hasError are always added.
        /// </summary>
        public void TrackClinicianTwoFactorCodeMessageSent(
            string applicationUserId,
            AnalyticPropertyValue.MessageType messageType,
            bool hasError,
            int? applicationUserOrganisationId,
            int? messageLength = null,
            string messageId = null,
            string countFragment = null)
        {
            _Track(UserAnalyticsEvent.CreateForServer(
                    objectName: EventObjectName.ClinicianTwoFactorCodeMessage,
                       action: EventAction.Create),
                AnalyticsProperties
                       .CreateWithGlobalProperties(
                           1,
                           EventUserType.HealthcareProfessional,
                           EventUserLoggedInStatus.LoggedIn)
                       .AddRudderStackUserId(applicationUserId)
                       .AddRudderStackUserOrganisationId(applicationUserOrganisationId)
                       .AddPropertyIfValueNotNull(Properties.CountFragment, countFragment)
                       .AddPropertyIfValueNotNull(Properties.MessageLength, messageLength)
                       .AddPropertyIfValueNotNull(Properties.MessageUuid, messageId)
                       .AddProperty(Properties.MessageType, messageType)
                       .AddProperty(Properties.HasError, hasError),
                AnalyticsTrackerScope.All);
        }
    }
}
