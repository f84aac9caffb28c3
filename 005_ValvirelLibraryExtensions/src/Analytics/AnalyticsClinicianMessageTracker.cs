/*
 * Builds and sends the server-side ClinicianMessage Create event for a logged-in healthcare
 * professional. A shared property set is built first on global properties version 3.
 * Source-specific fields are then added, and the event goes to every tracker scope.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsClinicianMessageTracker(IAnalyticsTracker tracker) : AnalyticsTrackerBase(tracker)
    {
        public void TrackClinicianMessageCreate(string? applicationUserId, int organisationId, EventSource source, bool sentSuccess, bool isReply, bool? isTestPatient, bool withAttachment, int countAttachment, bool? withPatientRecord, string? contactEmailAddressHash, string? conversationId, string? practiceOdsCode, string? errorReason)
        {
            // HasError is the inverse of sentSuccess, so a failed send is recorded with HasError
            // true. Nullable values such as errorReason, conversationId and isTestPatient are
            // passed to AddProperty as given.
            var properties = AnalyticsProperties
                .CreateWithGlobalProperties(AnalyticsProperties.GlobalPropertiesMinVersion3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddRudderStackUserId(applicationUserId)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddProperty(Properties.SourceType, source)
                .AddProperty(Properties.ClinicianConversationId, conversationId)
                .AddProperty(Properties.IsReply, isReply)
                .AddProperty(Properties.IsTestPatient, isTestPatient)
                .AddProperty(Properties.HasError, !sentSuccess)
                .AddProperty(Properties.ErrorReason, errorReason)
                .AddProperty(Properties.WithAttachment, withAttachment)
                .AddProperty(Properties.CountAttachment, countAttachment);
            
            // Mobile sends carry the patient-record flag and the recipient email hash. Web sends
            // carry the recipient ODS code instead, and any other source gets neither.
            if (source == EventSource.Mobile)
            {
                properties = properties
                    .AddProperty(Properties.WithPatientRecord, withPatientRecord)
                    .AddProperty(Properties.RecipientEmailAddressHash, contactEmailAddressHash);
            }

            if (source == EventSource.Web)
            {
                properties = properties.AddProperty(Properties.RecipientOdsCode, practiceOdsCode);
            }

            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.ClinicianMessage, EventAction.Create), properties, AnalyticsTrackerScope.All);
        }
    }
}
