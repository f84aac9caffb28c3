/*
 * Records server-side analytics for patient-initiated triage: a request being created, a temporary
 * copy of that event that also carries a conversation identity, and an organisation-state
 * selection. Each method builds a PatientAnalyticsEvent and assembles its properties by hand
 * instead of from the global properties, setting eventVersion 1 and userIsLoggedIn false itself.
 * The events go through the inherited _Track under Contexts.PatientInitiated. The two creation
 * methods emit the same properties in the same order, so keeping their events alike means changing
 * both together.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions.Debug;
using Humanizer;
using JetBrains.Annotations;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsPatientInitiatedTracker : AnalyticsTrackerWithContextBase
{
    public AnalyticsPatientInitiatedTracker(IAnalyticsTracker tracker)
        : base(tracker, Contexts.PatientInitiated)
    {
    }

    /// <summary>
    /// The user id is clinicianId only when the request came through the reception flow and
    /// clinicianId is not null, empty or blank. Otherwise it is
    /// organisationId.ToStableOrganisationGuid(), so a patient's own request is attributed to its
    /// organisation. loginType is Pascalized by Humanizer only when present, turning "some_value"
    /// into "SomeValue", and null stays null.
    /// </summary>
    [AnalyticsTracked]    
    public void TrackRequestCreated(
        int organisationId,
        int patientAge,
        string requestType,
        string requestTrackingId,
        bool isMobileAuthorised,
        int? countAttachment,
        int? countAttachmentImage,
        bool isReceptionFlow,
        bool withProxy,
        ImmutableArray<string> contactPref,
        string requestTopic,
        string nhsLoginType,
        string landingPageState,
        bool isOutOfHours,
        string clinicianId,
        string translatedLanguageName,
        bool? isPifuFlow,
        string patientTriageRequestId)
    {
        // The user type depends on the flow: a reception-flow request is recorded as coming from a
        // healthcare professional and any other request as coming from the patient. userIsLoggedIn
        // is false in both cases.
        _Track(
            PatientAnalyticsEvent.CreateForServer(EventObjectName.TriageRequest, EventAction.Create),
            AnalyticsProperties.Empty
                .AddContextlessProperty("eventVersion", 1)
                .AddContextlessProperty("eventUserType", isReceptionFlow ? EventUserType.HealthcareProfessional : EventUserType.Patient)
                .AddContextlessProperty("userIsLoggedIn", false)
                .AddProperty(Properties.HasError, false)
                .AddContextlessProperty("patientAge", patientAge)
                .AddContextlessProperty("requestType", requestType)
                .AddContextlessProperty("anonymousRequestId", requestTrackingId)
                .AddContextlessProperty("withConfirmationSMS", isMobileAuthorised)
                .AddContextlessProperty("countAttachment", countAttachment)
                .AddContextlessProperty("countAttachmentImage", countAttachmentImage)
                .AddContextlessProperty("isReceptionFlow", isReceptionFlow)
                .AddContextlessProperty("withProxy", withProxy)
                .AddProperty("contactMethods", contactPref)
                .AddContextlessProperty("requestTopic", requestTopic)
                .AddContextlessProperty("loginType", nhsLoginType is not null ? nhsLoginType.Pascalize() : null)
                .AddContextlessProperty("landingPageState", landingPageState)
                .AddContextlessProperty("isOutOfHours", isOutOfHours)
                .AddContextlessProperty("languageSelected", translatedLanguageName)
                .AddContextlessProperty("isPatientInitiatedFollowUp", isPifuFlow)
                .AddContextlessProperty("patientTriageRequestId", patientTriageRequestId)
                .AddRudderStackUserId(isReceptionFlow && !clinicianId.IsNullEmptyOrWhiteSpace() ? clinicianId : organisationId.ToStableOrganisationGuid())
                .AddRudderStackUserOrganisationId(organisationId));
    }


    /// <summary>
    /// Uses the same properties, order and user-id rule as TrackRequestCreated, but under the
    /// TempTriageRequest event name. isOutOfHours may be null here, and the conversation identity
    /// is appended after the organisation id.
    /// </summary>
    [AnalyticsTracked]
    public void TrackRequestCreatedTemp(
        int organisationId,
        int patientAge,
        string requestType,
        string requestTrackingId,
        bool isMobileAuthorised,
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
        ConversationIdentity conversationIdentity)
    {
        _Track(
            PatientAnalyticsEvent.CreateForServer(EventObjectName.TempTriageRequest, EventAction.Create),
            AnalyticsProperties.Empty
                .AddContextlessProperty("eventVersion", 1)
                .AddContextlessProperty("eventUserType", isReceptionFlow ? EventUserType.HealthcareProfessional : EventUserType.Patient)
                .AddContextlessProperty("userIsLoggedIn", false)
                .AddProperty(Properties.HasError, false)
                .AddContextlessProperty("patientAge", patientAge)
                .AddContextlessProperty("requestType", requestType)
                .AddContextlessProperty("anonymousRequestId", requestTrackingId)
                .AddContextlessProperty("withConfirmationSMS", isMobileAuthorised)
                .AddContextlessProperty("countAttachment", countAttachment)
                .AddContextlessProperty("countAttachmentImage", countAttachmentImage)
                .AddContextlessProperty("isReceptionFlow", isReceptionFlow)
                .AddContextlessProperty("withProxy", withProxy)
                .AddProperty("contactMethods", contactPref)
                .AddContextlessProperty("requestTopic", requestTopic)
                .AddContextlessProperty("loginType", nhsLoginType is not null ? nhsLoginType.Pascalize() : null)
                .AddContextlessProperty("landingPageState", landingPageState)
                .AddContextlessProperty("isOutOfHours", isOutOfHours)
                .AddContextlessProperty("languageSelected", translatedLanguageName)
                .AddContextlessProperty("isPatientInitiatedFollowUp", isPifuFlow)
                .AddContextlessProperty("patientTriageRequestId", patientTriageRequestId)
                .AddRudderStackUserId(isReceptionFlow && !clinicianId.IsNullEmptyOrWhiteSpace() ? clinicianId : organisationId.ToStableOrganisationGuid())
                .AddRudderStackUserOrganisationId(organisationId)
                .AddConversationIdentity(conversationIdentity));
    }

    /// <summary>
    /// Unlike the creation events, the user type here is always Patient and the user id is always
    /// the organisation-derived value, even when isReceptionFlow is true. The flag is only recorded
    /// as a property.
    /// </summary>
    [AnalyticsTracked]    
    public void TriageRequestOpen(
        int organisationId,
        string state,
        string requestTrackingId,
        bool isReceptionFlow,
        bool isPifuFlow)
    {
        // isPifuFlow is a plain bool in this method, so isPatientInitiatedFollowUp is always true
        // or false, unlike the nullable value the creation events may send.
        _Track(
            PatientAnalyticsEvent.CreateForServer(EventObjectName.TriageOrganisationState, EventAction.Select),
            AnalyticsProperties.Empty
                .AddContextlessProperty("eventVersion", 1)
                .AddContextlessProperty("eventUserType", EventUserType.Patient)
                .AddContextlessProperty("state", state)
                .AddContextlessProperty("userIsLoggedIn", false)
                .AddContextlessProperty("anonymousRequestId", requestTrackingId)
                .AddContextlessProperty("isReceptionFlow", isReceptionFlow)
                .AddContextlessProperty("isPatientInitiatedFollowUp", isPifuFlow)
                .AddProperty(Properties.HasError, false)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackUserId(organisationId.ToStableOrganisationGuid()));
    }
}
