/*
 * Records "PIM" context events for patient-initiated messaging: a patient search, a submitted
 * request, and an organisation missing the feature flag. Each method passes an Events entry's
 * NameWithoutContext with properties built from AnalyticsProperties.Empty.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsPatientInitiatedMessagingTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsPatientInitiatedMessagingTracker(IAnalyticsTracker tracker) : base(tracker, "PIM")
        {
        }

        public void TrackSearchedForPatient(
            int organisationId,
            string organisationName,
            string matchOutcome,
            string pdsResponse,
            bool authedPhone)
        {
            // Organisation details are added with both flag values, then the match outcome, the
            // phone authentication flag and the PDS response string.
            _Track(Events.PimSearchedForPatient.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, false)
                    .AddAppInsightsOrganisationDetails(organisationId, organisationName, true)
                    .AddProperty("Match Outcome", matchOutcome)
                    .AddProperty("Phone Authenticated", authedPhone)
                    .AddProperty("PDS Response", pdsResponse));
        }

        public void TrackSubmittedPatientInitiatedRequest(string organisationCode, string requestType, string topic, bool ticketCreated, int organisationId, string organisationName, bool hasProxy, int? age, string conversationId)
        {
            // The organisation name is added with the flag true and the id with false.
            // ticketCreated and hasProxy are recorded as booleans, and the nullable age is passed
            // as given under "patientAge".
            _Track(Events.PimSubmittedPatientInitiatedRequest.NameWithoutContext,
                AnalyticsProperties
                    .Empty.AddAppInsightsOrganisationName(organisationName, true).AddProperty("Organisation Code", organisationCode)
                    .AddProperty("Request Type", requestType)
                    .AddProperty("Topic", topic)
                    .AddProperty("Ticket Created", ticketCreated)
                    .AddProperty("Has Proxy", hasProxy)
                    .AddProperty("patientAge", age)
                    .AddProperty("ConversationId", conversationId)
                    .AddAppInsightsOrganisationId(organisationId, false));
        }

        public void TrackOrganisationMissingFeatureFlag(
            string organisationCode,
            string organisationName,
            int organisationId)
        {
            // Uses the same organisation code, name and id layout as
            // TrackSubmittedPatientInitiatedRequest, with no other properties.
            _Track(Events.PimMissingFeatureFlag.NameWithoutContext,
                AnalyticsProperties
                    .Empty.AddAppInsightsOrganisationName(organisationName, true).AddProperty("Organisation Code", organisationCode)
                    .AddAppInsightsOrganisationId(organisationId, false));
        }
    }
}
