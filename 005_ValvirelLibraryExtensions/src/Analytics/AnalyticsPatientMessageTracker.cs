/*
 * Builds and sends server-side Create events for messages a healthcare professional sends to
 * patients: plain messages, questionnaires, booking links, video invites and vaccine recall
 * messages. The three TrackPatientMessageCreate overloads share
 * _PatientMessageCreateCommonProperties. Each then adds the fields of its product and a fixed
 * ProductOrigin before sending a PatientMessage Create event to every tracker scope. The video
 * invite and vaccine methods build their properties inline on lower global property versions. In
 * every method HasError is the inverse of sentSuccess.
 */
using System;


namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsPatientMessageTracker(IAnalyticsTracker tracker) : AnalyticsTrackerBase(tracker)
    {
        /// <summary>
        /// Overload for a plain message, tagged with the SimpleMessage product origin. It adds
        /// response, attachment, NHS advice link and follow-up link flags on top of the common
        /// properties.
        /// </summary>
        public void TrackPatientMessageCreate(
            string? applicationUserId,
            int organisationId,
            EventSource source,
            bool sentSuccess,
            bool isTestPatient,
            string messageType,
            int? messageLength,
            int customMessageLength,
            bool withPatientResponse,
            bool withAttachment,
            int countAttachment,
            bool withNhsAdviceLink,
            Guid? pathwayId,
            ConversationIdentity? conversationIdentity,
            int? messageId,
            bool withSchedule,
            bool withPatientInitiatedFollowUpLink,
            int? countFragment,
            bool? withUnicodeCharacter)
        {
            // The common builder takes its arguments by position, and several neighbours share a
            // type, such as sentSuccess, isTestPatient and withSchedule. Swapping two of them here
            // would still compile.
            var properties = _PatientMessageCreateCommonProperties(
                    applicationUserId,
                    organisationId,
                    source,
                    sentSuccess,
                    isTestPatient,
                    messageType,
                    messageLength,
                    customMessageLength,
                    conversationIdentity,
                    messageId,
                    withSchedule,
                    countFragment,
                    withUnicodeCharacter
                )
                .AddProperty(Properties.WithPatientResponse, withPatientResponse)
                .AddProperty(Properties.WithAttachment, withAttachment)
                .AddProperty(Properties.WithNhsAdviceLink, withNhsAdviceLink)
                .AddProperty(Properties.CountAttachment, countAttachment)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.SimpleMessage)
                .AddProperty(Properties.WithPathway, pathwayId.HasValue)
                .AddProperty(Properties.WithPatientInitiatedFollowUpLink, withPatientInitiatedFollowUpLink);

            // WithPathway is always set from pathwayId.HasValue, while PathwayId is added only
            // when a value exists. So a null pathwayId yields WithPathway false and no PathwayId
            // entry.
            if (pathwayId.HasValue)
            {
                properties = properties.AddProperty(Properties.PathwayId, pathwayId.Value);
            }

            // The event goes to every tracker scope whether or not the send succeeded; a failure
            // shows only through HasError.
            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create), properties, AnalyticsTrackerScope.All);
        }
                
        /// <summary>
        /// Overload for a questionnaire, tagged with the Questionnaire product origin. conditionId,
        /// conditionName and graphId are recorded as the questionnaire id, name and version id.
        /// </summary>
        public void TrackPatientMessageCreate(
            string? applicationUserId,
            int organisationId,
            EventSource source,
            bool sentSuccess,
            bool isTestPatient,
            string messageType,
            int? messageLength,
            int customMessageLength,
            Guid? pathwayId,
            ConversationIdentity? conversationIdentity,
            int? messageId,
            Guid conditionId,
            string conditionName,
            Guid graphId, 
            bool isPresetQuestionnaire,
            bool withSchedule,
            int? countFragment,
            bool? withUnicodeCharacter)
        {
            var properties = _PatientMessageCreateCommonProperties(
                    applicationUserId,
                    organisationId,
                    source,
                    sentSuccess,
                    isTestPatient,
                    messageType,
                    messageLength,
                    customMessageLength,
                    conversationIdentity,
                    messageId,
                    withSchedule,
                    countFragment,
                    withUnicodeCharacter
                )
                .AddProperty(Properties.IsPresetQuestionnaire, isPresetQuestionnaire)
                .AddProperty(Properties.IsTestPatient, isTestPatient)
                .AddProperty(Properties.QuestionnaireId, conditionId)
                .AddProperty(Properties.QuestionnaireName, conditionName)
                .AddProperty(Properties.QuestionnaireVersionId, graphId)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.Questionnaire)
                .AddProperty(Properties.WithPathway, pathwayId.HasValue);

            // Same rule as the plain message overload: PathwayId is added only for a non-null
            // pathwayId.
            if (pathwayId.HasValue)
            {
                properties = properties.AddProperty(Properties.PathwayId, pathwayId.Value);
            }
            
            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create), properties, AnalyticsTrackerScope.All);
        }
                
        /// <summary>
        /// Overload for a booking link, tagged with the BookingLink product origin. It has no
        /// pathway parameter, so it records neither WithPathway nor PathwayId.
        /// </summary>
        public void TrackPatientMessageCreate(
            string? applicationUserId,
            int organisationId,
            EventSource source,
            bool sentSuccess,
            bool isTestPatient,
            string messageType,
            int? messageLength,
            int customMessageLength,
            ConversationIdentity? conversationIdentity,
            int? messageId,
            string slotName,
            string appointmentType,
            string bookingId,
            bool withSchedule,
            int? countFragment,
            bool? withUnicodeCharacter,
            bool isCrossOrg,
            string crossOrgNationalCode)
        {
            // Slot name, appointment type and booking id are added as given. The
            // cross-organisation national code is passed even when isCrossOrg is false.
            var properties = _PatientMessageCreateCommonProperties(
                    applicationUserId,
                    organisationId,
                    source,
                    sentSuccess,
                    isTestPatient,
                    messageType,
                    messageLength,
                    customMessageLength,
                    conversationIdentity,
                    messageId,
                    withSchedule,
                    countFragment,
                    withUnicodeCharacter
                )
                .AddProperty(Properties.SlotName, slotName)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.BookingId, bookingId)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.BookingLink)
                .AddProperty(Properties.IsCrossOrganisation, isCrossOrg)
                .AddProperty(Properties.CrossOrganisationNationalCode, crossOrgNationalCode);
                       
            _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create), properties, AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Sends a PatientVideoInvite Create event on global properties version 2 without the
        /// common builder, so no conversation, schedule or fragment fields are recorded. InviteType
        /// is "Anytime" when isImmediateVideoConsult is true and "Dated" otherwise. The string
        /// messageId is added only when it is not null.
        /// </summary>
        public void TrackPatientVideoInviteCreate(string? applicationUserId, int organisationId, EventSource source, bool sentSuccess, bool isTestPatient, string messageType, int customMessageLength, int? messageLength, string? messageId, bool isImmediateVideoConsult)
            => _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.PatientVideoInvite, EventAction.Create),
                AnalyticsProperties.CreateWithGlobalProperties(AnalyticsProperties.GlobalPropertiesMinVersion2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddRudderStackUserId(applicationUserId).AddRudderStackUserOrganisationId(organisationId).AddProperty(Properties.SourceType, source).AddProperty(Properties.HasError, !sentSuccess)
                    .AddProperty(Properties.IsTestPatient, isTestPatient).AddProperty(Properties.MessageType, messageType).AddProperty(Properties.MessageLength, messageLength)
                    .AddProperty(Properties.CustomMessageLength, customMessageLength).AddProperty(Properties.InviteType, isImmediateVideoConsult ? "Anytime" : "Dated")
                    .AddPropertyIfValueNotNull(Properties.MessageId, messageId),
                AnalyticsTrackerScope.All);
        
        /// <summary>
        /// Builds the properties shared by the three TrackPatientMessageCreate overloads on global
        /// properties version 10. IsNewConversation is true exactly when conversationIdentity is
        /// null, and that same value is passed to AddConversationIdentity. messageId, countFragment
        /// and withUnicodeCharacter are added only when they have a value, while messageLength goes
        /// through plain AddProperty. For example, a failed first message with no conversation
        /// identity and countFragment null gives IsNewConversation true, HasError true and no
        /// CountFragment entry.
        /// </summary>
        private AnalyticsProperties _PatientMessageCreateCommonProperties(string? applicationUserId, int organisationId, EventSource source, bool sentSuccess, bool isTestPatient, string messageType, int? messageLength, int customMessageLength, ConversationIdentity? conversationIdentity, int? messageId, bool withSchedule, int? countFragment, bool? withUnicodeCharacter)
        {
            return AnalyticsProperties
                .CreateWithGlobalProperties(AnalyticsProperties.GlobalPropertiesMinVersion10, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddConversationIdentity(conversationIdentity)
                .AddProperty(Properties.SourceType, source)
                .AddProperty(Properties.IsNewConversation, conversationIdentity == null)
                .AddProperty(Properties.HasError, !sentSuccess)
                .AddProperty(Properties.IsTestPatient, isTestPatient)
                .AddProperty(Properties.MessageType, messageType)
                .AddProperty(Properties.MessageLength, messageLength)
                .AddProperty(Properties.CustomMessageLength, customMessageLength)
                .AddProperty(Properties.WithSchedule, withSchedule)
                .AddRudderStackUserId(applicationUserId)
                .AddPropertyIfValueNotNull(Properties.MessageId, messageId)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddPropertyIfValueNotNull(Properties.CountFragment, countFragment)
                .AddPropertyIfValueNotNull(Properties.WithUnicodeCharacter, withUnicodeCharacter);
        }

        /// <summary>
        /// Sends a VaccineMessage Create event on global properties version 1, with MessageType
        /// fixed to "Sms" and MessageEventTrigger to "Single". It adds the invite id, the batch id
        /// and the VaccineRecall product origin. The string messageId is added only when it is not
        /// null.
        /// </summary>
        public void TrackVaccineMessageCreate(string? applicationUserId, int organisationId, EventSource source, bool sentSuccess, bool isTestPatient, int? messageLength, int customMessageLength, string? messageId, int inviteId, int inviteBatchId) =>
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.VaccineMessage, EventAction.Create),
                AnalyticsProperties
                    .CreateWithGlobalProperties(AnalyticsProperties.GlobalPropertiesMinVersion1, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.SourceType, source).AddProperty(Properties.HasError, !sentSuccess).AddProperty(Properties.IsTestPatient, isTestPatient)
                    .AddProperty(Properties.MessageType, "Sms").AddProperty(Properties.MessageEventTrigger, "Single").AddProperty(Properties.MessageLength, messageLength)
                    .AddProperty(Properties.CustomMessageLength, customMessageLength).AddRudderStackUserId(applicationUserId)
                    .AddPropertyIfValueNotNull(Properties.MessageId, messageId).AddRudderStackUserOrganisationId(organisationId)
                    .AddProperty(Properties.VaccineInviteId, inviteId).AddProperty(Properties.VaccineInviteBatchId, inviteBatchId)
                    .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.VaccineRecall),
                AnalyticsTrackerScope.All);
    }
}
