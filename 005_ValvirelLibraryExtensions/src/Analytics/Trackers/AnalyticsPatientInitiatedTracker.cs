/*
 * Records server-side events for patient-initiated triage: creating a triage request, selecting
 * the organisation state when a request is opened, and the result of a signposting search. Each
 * method builds AnalyticsProperties with global properties for a not-logged-in user and adds most
 * values with AddContextlessProperty. Each sets HasError to false, identifies the organisation and
 * sends to all tracker scopes. The anonymous request id key comes from PatientInitiatedProperties,
 * so all three events name it identically and can be joined per request.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Humanizer;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{

    public class AnalyticsPatientInitiatedTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsPatientInitiatedTracker(IAnalyticsTracker tracker) : base(tracker, "PatientInitiated")
        {
        }

        public void TrackTriageRequestCreateServer(
            int organisationId, 
            int patientAge, 
            string requestType, 
            string requestTrackingId, 
            int? countAttachment, 
            int? countAttachmentImage,
            bool isReceptionFlow, 
            bool withProxy,
            ImmutableArray<string> contactPref,
            string requestTopic,
            string nhsLoginType,
            string landingPageState,
            bool? isOutOfHours,
            string clinicianId,
            string translatedLanguageName,
            bool? isPifuFlow,
            string patientTriageRequestId,
            ConversationIdentity conversationIdentity,
            string verificationContactMethod,
            bool isDirectLinkSubmission,
            string requestMatchStatus)
        {
            // Reception-flow requests are recorded as Admin users and others as Patient. The user
            // id is clinicianId only when it is a reception flow and clinicianId has
            // non-whitespace content. Otherwise it falls back to the organisation's stable Guid,
            // so requests without a clinician are attributed per organisation. nhsLoginType is
            // Pascalized by Humanizer, for example "nhs login" becomes "NhsLogin", and a null
            // stays null through the ?. operator.
            _Track(
                PatientAnalyticsEvent.CreateForServer(EventObjectName.TriageRequest, EventAction.Create),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, (isReceptionFlow ? EventUserType.Admin : EventUserType.Patient), EventUserLoggedInStatus.NotLoggedIn)
                    .AddProperty(Properties.HasError, false)
                    .AddContextlessProperty("patientAge", patientAge)
                    .AddContextlessProperty("requestType", requestType)
                    .AddContextlessProperty(PatientInitiatedProperties.AnonymousRequestId, requestTrackingId)
                    .AddContextlessProperty("countAttachment", countAttachment)
                    .AddContextlessProperty("countAttachmentImage", countAttachmentImage)
                    .AddContextlessProperty("isReceptionFlow", isReceptionFlow)
                    .AddContextlessProperty("withProxy", withProxy)
                    .AddProperty("contactMethods", contactPref)
                    .AddContextlessProperty("requestTopic", requestTopic)
                    .AddContextlessProperty("loginType", nhsLoginType?.Pascalize())
                    .AddContextlessProperty("landingPageState", landingPageState)
                    .AddContextlessProperty("isOutOfHours", isOutOfHours)
                    .AddContextlessProperty("languageSelected", translatedLanguageName)
                    .AddContextlessProperty("isPatientInitiatedFollowUp", isPifuFlow)
                    .AddContextlessProperty("patientTriageRequestId", patientTriageRequestId)
                    .AddContextlessProperty("isDirectLink", isDirectLinkSubmission)
                    .AddRudderStackUserId(isReceptionFlow && !clinicianId.IsNullEmptyOrWhiteSpace() ? clinicianId : organisationId.ToStableOrganisationGuid())
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddConversationIdentity(conversationIdentity)
                    .AddContextlessProperty("verificationContactMethod", verificationContactMethod)
                    .AddContextlessProperty("matchStatus", requestMatchStatus),
                AnalyticsTrackerScope.All);
        }

        public void TriageRequestOpen(int organisationId, string state, string requestTrackingId, bool isReceptionFlow, bool isPifuFlow)
        {
            // Records the organisation state shown when a request is opened. No clinician id is
            // taken, so the user id is always the organisation's stable Guid, the same fallback
            // TrackTriageRequestCreateServer uses.
            _Track(
                PatientAnalyticsEvent.CreateForServer(EventObjectName.TriageOrganisationState, EventAction.Select),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.Patient, EventUserLoggedInStatus.NotLoggedIn)
                    .AddContextlessProperty("state", state)
                    .AddContextlessProperty(PatientInitiatedProperties.AnonymousRequestId, requestTrackingId)
                    .AddContextlessProperty("isReceptionFlow", isReceptionFlow)
                    .AddContextlessProperty("isPatientInitiatedFollowUp", isPifuFlow)
                    .AddProperty(Properties.HasError, false)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddRudderStackUserId(organisationId.ToStableOrganisationGuid()),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// variantName defaults to null. Passing null, or matching no issues, leaves the experiment
        /// property off.
        /// </summary>
        public void TrackTriageFormSignpostingSearch(
            int organisationId,
            string requestTrackingId,
            ImmutableArray<string> matchedIssueNames,
            bool signpostingShown,
            ImmutableArray<string> allSignpostingOptionTitles,
            ImmutableArray<string> nationalSignpostingOptionTitles,
            SignpostingOutcome signpostingReason,
            string variantName = default
        )
        {
            // Each title list is sorted before being attached, so the same set of names yields the
            // same value whatever the input order. A list is added only when it has elements, but
            // its count is always added, so an empty match still reports 0. For example, matches
            // ["Rash", "Cough"] give the list ["Cough", "Rash"] and count 2.
            var analyticsProperties = AnalyticsProperties
                .CreateWithGlobalProperties(1, EventUserType.Patient, EventUserLoggedInStatus.NotLoggedIn)
                .AddContextlessProperty(PatientInitiatedProperties.AnonymousRequestId, requestTrackingId)
                .AddPropertyIfHasElements("healthProblemSignpostList", matchedIssueNames.OrderBy(x => x).ToImmutableArray())
                .AddContextlessProperty("countHealthProblemClassification", matchedIssueNames.Length)
                .AddPropertyIfHasElements("signpostOptionTotalList", allSignpostingOptionTitles.OrderBy(x => x).ToImmutableArray())
                .AddContextlessProperty("countSignpostOptionTotal", allSignpostingOptionTitles.Length)
                .AddPropertyIfHasElements("signpostOptionNationalList", nationalSignpostingOptionTitles.OrderBy(x => x).ToImmutableArray())
                .AddContextlessProperty("countSignpostOptionNational", nationalSignpostingOptionTitles.Length)
                .AddContextlessProperty("isShownSignpostOption", signpostingShown)
                .AddContextlessProperty("signpostDecisionReason", signpostingReason)
                .AddProperty(Properties.HasError, false)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackUserId(organisationId.ToStableOrganisationGuid());

            // Attaches the experiment property only when at least one issue matched and a variant
            // was given. Its value is a one-element array of a NavigatorRollout-to-variant pair,
            // passed as object.
            if (matchedIssueNames.Length > 0 && variantName != null)
            {
                analyticsProperties = analyticsProperties.AddPropertyIfValueNotNull(
                    "experimentDict",
                    (object)new[]
                    {
                        new KeyValuePair<string, string>("NavigatorRollout", variantName),
                    });
            }

            // Unlike the other two events, this one names an explicit object type, Api, with the
            // Call action.
            _Track(
                PatientAnalyticsEvent.CreateForServer(EventObjectName.TriageSignpost, EventObjectType.Api, EventAction.Call),
                analyticsProperties,
                AnalyticsTrackerScope.All);
        }
    }

    /// <summary>
    /// Holds the anonymousRequestId key shared by all three events above, so their request ids line
    /// up under one name.
    /// </summary>
    public static class PatientInitiatedProperties
    {
        public static string AnonymousRequestId = "anonymousRequestId";
    }
}
