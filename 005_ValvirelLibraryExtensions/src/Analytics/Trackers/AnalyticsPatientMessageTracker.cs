/*
 * Records the creation of patient messages and video invites by logged-in healthcare
 * professionals. The three TrackPatientMessageCreate overloads cover ordinary or template
 * messages, questionnaire messages and booking-link messages. Each first builds a shared property
 * set with _PatientMessageCreateCommonProperties, then adds its own ProductOrigin and the
 * WithQuestionnaire, WithTemplate and WithBookingLink flags to match that origin. Each then sends
 * a server-side PatientMessage Create event to all scopes. TrackPatientVideoInviteCreate builds
 * its own smaller property set directly, with 2 rather than 10 as the first global-properties
 * argument.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{

    public class AnalyticsPatientMessageTracker : AnalyticsTrackerBase
    {
        public AnalyticsPatientMessageTracker(IAnalyticsTracker tracker) : base(tracker)
        {

        }

        /// <summary>
        /// Overload for ordinary messages, which may carry a template, attachments, an advice link,
        /// a follow-up link or a pathway. It is the only overload where the template flag depends
        /// on the input.
        /// </summary>
        public void TrackPatientMessageCreate(
            string applicationUserId, 
            int organisationId, 
            string organisationNationalCode, 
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
            ConversationIdentity conversationIdentity,
            int? messageId,
            string valvirelMessageId,
            bool withSchedule,
            DateTimeOffset? scheduledDateTime,
            bool withPatientInitiatedFollowUpLink,
            int? countFragment,
            bool? withUnicodeCharacter,
            bool? isPresetTemplate,
            string templateGroup,
            string templateName,
            string templateLevel,
            Guid? anonymousPatientId,
            bool isViaConversationMessageService
            )
        {
            // Each overload passes the same seventeen values by name to the shared builder. Adding
            // a common field means changing the builder and all three call sites.
            var patientMessageCreateCommonProperties = _PatientMessageCreateCommonProperties(
                applicationUserId: applicationUserId,
                organisationId: organisationId,
                organisationNationalCode: organisationNationalCode,
                sentSuccess: sentSuccess,
                isTestPatient: isTestPatient,
                messageType: messageType,
                messageLength: messageLength,
                customMessageLength: customMessageLength,
                conversationIdentity: conversationIdentity,
                messageId: messageId,
                valvirelMessageId: valvirelMessageId,
                withSchedule: withSchedule,
                scheduledDateTime: scheduledDateTime,
                countFragment: countFragment,
                withUnicodeCharacter: withUnicodeCharacter,
                anonymousPatientId: anonymousPatientId,
                isViaConversationMessageService: isViaConversationMessageService);
            // Two flags come from nulls: a non-null pathwayId makes WithPathway true, and a
            // non-null templateName makes WithTemplate true even if templateGroup and
            // templateLevel are null. The questionnaire and booking-link flags are fixed to false
            // because the other overloads report those origins.
            var analyticsProperties = patientMessageCreateCommonProperties
                .AddProperty(Properties.WithPatientResponse, withPatientResponse)
                .AddProperty(Properties.WithAttachment, withAttachment)
                .AddProperty(Properties.WithNhsAdviceLink, withNhsAdviceLink)
                .AddProperty(Properties.CountAttachment, countAttachment)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.SimpleMessage)
                .AddProperty(Properties.WithPathway, pathwayId != null)
                .AddProperty(Properties.WithPatientInitiatedFollowUpLink, withPatientInitiatedFollowUpLink)
                .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                .AddProperty(Properties.TemplateGroup, templateGroup)
                .AddProperty(Properties.TemplateName, templateName)
                .AddProperty(Properties.TemplateLevel, templateLevel)
                .AddProperty(Properties.WithTemplate, templateName != null)
                .AddProperty(Properties.WithQuestionnaire, false)
                .AddProperty(Properties.WithBookingLink, false);

            // PathwayId is added only when present, taking .Value so the property holds a plain
            // Guid. An absent pathway leaves just WithPathway false.
            if (pathwayId != null)
            {
                analyticsProperties = analyticsProperties
                    .AddProperty(Properties.PathwayId, pathwayId.Value);
            }

            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create),
                analyticsProperties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Overload for questionnaire messages. It takes no attachment, template or follow-up
        /// arguments, and the condition and graph ids are required.
        /// </summary>
        public void TrackPatientMessageCreate(
            string applicationUserId, 
            int organisationId, 
            string organisationNationalCode,
            bool sentSuccess, 
            bool isTestPatient, 
            string messageType, 
            int? messageLength,
            int customMessageLength, 
            Guid? pathwayId,
            ConversationIdentity conversationIdentity,
            int? messageId,
            string valvirelMessageId,
            Guid conditionId,
            string conditionName,
            Guid graphId,
            bool isPresetQuestionnaire,
            bool withSchedule,
            DateTimeOffset? scheduledDateTime,
            int? countFragment,
            bool? withUnicodeCharacter,
            Guid? anonymousPatientId,
            bool isViaConversationMessageService)
        {
            var patientMessageCreateCommonProperties = _PatientMessageCreateCommonProperties(
                applicationUserId: applicationUserId,
                organisationId: organisationId,
                organisationNationalCode: organisationNationalCode,
                sentSuccess: sentSuccess,
                isTestPatient: isTestPatient, 
                messageType: messageType, 
                messageLength: messageLength,
                customMessageLength: customMessageLength,
                conversationIdentity: conversationIdentity,
                messageId: messageId,
                valvirelMessageId: valvirelMessageId,
                withSchedule: withSchedule,
                scheduledDateTime: scheduledDateTime,
                countFragment: countFragment,
                withUnicodeCharacter: withUnicodeCharacter,
                anonymousPatientId: anonymousPatientId,
                isViaConversationMessageService: isViaConversationMessageService);
            // The condition id, condition name and graph id are reported under the questionnaire
            // id, name and version id keys. WithQuestionnaire is fixed to true and the template
            // and booking flags to false, matching the Questionnaire origin.
            var analyticsProperties = patientMessageCreateCommonProperties
                .AddProperty(Properties.IsPresetQuestionnaire, isPresetQuestionnaire)
                .AddProperty(Properties.IsTestPatient, isTestPatient)
                .AddProperty(Properties.QuestionnaireId, conditionId)
                .AddProperty(Properties.QuestionnaireName, conditionName)
                .AddProperty(Properties.QuestionnaireVersionId, graphId)
                .AddProperty(Properties.WithQuestionnaire, true)
                .AddProperty(Properties.WithTemplate, false)
                .AddProperty(Properties.WithBookingLink, false)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.Questionnaire)
                .AddProperty(Properties.WithPathway, pathwayId != null);

            // Same rule as the first overload: PathwayId appears only when a pathway was given.
            if (pathwayId != null)
            {
                analyticsProperties = analyticsProperties
                    .AddProperty(Properties.PathwayId, pathwayId.Value);
            }

            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create),
                analyticsProperties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Overload for booking-link messages. It has no pathway argument and records booking id,
        /// cross-organisation details, the manual availability override and self-book data instead.
        /// </summary>
        public void TrackPatientMessageCreate(
            string applicationUserId, 
            int organisationId, 
            string organisationNationalCode, 
            bool sentSuccess, 
            bool isTestPatient, 
            string messageType,
            int? messageLength,
            int customMessageLength,
            ConversationIdentity conversationIdentity,
            int? messageId, 
            string valvirelMessageId,
            string bookingId,
            bool withSchedule,
            DateTimeOffset? scheduledDateTime,
            int? countFragment,
            bool? withUnicodeCharacter,
            bool isCrossOrg,
            string crossOrgNationalCode,
            bool hasManualAppointmentAvailabilityOverride,
            SelfBookAnalytics selfBookAnalytics,
            Guid? anonymousPatientId,
            bool isViaConversationMessageService)
        {
            var patientMessageCreateCommonProperties = _PatientMessageCreateCommonProperties(
                applicationUserId: applicationUserId,
                organisationId: organisationId,
                organisationNationalCode: organisationNationalCode,
                sentSuccess: sentSuccess,
                isTestPatient: isTestPatient,
                messageType: messageType,
                messageLength: messageLength,
                customMessageLength: customMessageLength,
                conversationIdentity: conversationIdentity,
                messageId: messageId,
                valvirelMessageId: valvirelMessageId,
                withSchedule: withSchedule,
                scheduledDateTime: scheduledDateTime,
                countFragment: countFragment,
                withUnicodeCharacter: withUnicodeCharacter,
                anonymousPatientId: anonymousPatientId,
                isViaConversationMessageService: isViaConversationMessageService);
            // BookingId and CrossOrganisationNationalCode go through AddProperty rather than the
            // AddPropertyIfValueNotNull used for message ids. The self-book fields are appended
            // last through AddSelfBookAnalytics. No WithPathway flag is set by this overload.
            var analyticsProperties = patientMessageCreateCommonProperties
                .AddProperty(Properties.WithQuestionnaire, false)
                .AddProperty(Properties.WithTemplate, false)
                .AddProperty(Properties.WithBookingLink, true)
                .AddProperty(Properties.BookingId, bookingId)
                .AddProperty(Properties.ProductOrigin, AnalyticPropertyValue.ProductOrigin.BookingLink)
                .AddProperty(Properties.IsCrossOrganisation, isCrossOrg)
                .AddProperty(Properties.CrossOrganisationNationalCode, crossOrgNationalCode)
                .AddProperty(Properties.HasManualAppointmentAvailabilityOverride, hasManualAppointmentAvailabilityOverride)
                .AddSelfBookAnalytics(selfBookAnalytics);
            
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.PatientMessage, EventAction.Create),
                analyticsProperties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Here messageId is a string, unlike the int? taken by the message overloads, and it is
        /// attached only when not null.
        /// </summary>
        public void TrackPatientVideoInviteCreate(
            string applicationUserId,
            int organisationId,
            string organisationNationalCode,
            bool sentSuccess,
            bool isTestPatient,
            string messageType,
            int customMessageLength,
            int? messageLength,
            string messageId,
            string valvirelMessageId,
            bool isImmediateVideoConsult,
            string videoConsultationId,
            Guid? anonymousPatientId)
        {
            // HasError is the inverse of sentSuccess. InviteType is "Anytime" for an immediate
            // consult and "Dated" otherwise. Video consultation id, message id and message uuid
            // are added only when not null. No conversation identity, schedule or fragment data is
            // recorded for invites.
            _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.PatientVideoInvite, EventAction.Create),
                AnalyticsProperties.CreateWithGlobalProperties(2,
                        EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.HasError, !sentSuccess)
                    .AddProperty(Properties.IsTestPatient, isTestPatient)
                    .AddProperty(Properties.MessageType, messageType)
                    .AddProperty(Properties.MessageLength, messageLength)
                    .AddProperty(Properties.CustomMessageLength, customMessageLength)
                    .AddProperty(Properties.InviteType, isImmediateVideoConsult ? "Anytime" : "Dated")
                    .AddPropertyIfValueNotNull(Properties.VideoConsultationId, videoConsultationId)
                    .AddPropertyIfValueNotNull(Properties.MessageId, messageId)
                    .AddPropertyIfValueNotNull(Properties.MessageUuid, valvirelMessageId)
                    .AddRudderStackUserId(applicationUserId)
                    .AddRudderStackUserOrganisationId(organisationId)
                    .AddRudderStackAnonymousPatientId(anonymousPatientId)
                    .AddRudderStackOrganisationNationalCode(organisationNationalCode),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Builds the properties shared by all three message overloads. Callers add origin-specific
        /// flags to the returned value, and only they send the event.
        /// </summary>
        private AnalyticsProperties _PatientMessageCreateCommonProperties(
            string applicationUserId,
            int organisationId,
            string organisationNationalCode,
            bool sentSuccess,
            bool isTestPatient,
            string messageType,
            int? messageLength,
            int customMessageLength,
            ConversationIdentity conversationIdentity,
            int? messageId,
            string valvirelMessageId,
            bool withSchedule,
            DateTimeOffset? scheduledDateTime,
            int? countFragment,
            bool? withUnicodeCharacter,
            Guid? anonymousPatientId,
            bool isViaConversationMessageService)
        {
            // IsNewConversation is true exactly when conversationIdentity is null, so passing null
            // marks the message as starting a conversation. HasError is !sentSuccess. The
            // scheduled time uses the round-trip "O" format, which keeps seven fractional-second
            // digits and the value's own offset; nothing here converts it to UTC, and an absent
            // time gives null. Fragment count and the unicode flag are added only when known.
            return AnalyticsProperties
                .CreateWithGlobalProperties(10, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddConversationIdentity(conversationIdentity)
                .AddProperty(Properties.IsNewConversation, conversationIdentity == null)
                .AddProperty(Properties.HasError, !sentSuccess)
                .AddProperty(Properties.IsTestPatient, isTestPatient)
                .AddProperty(Properties.MessageType, messageType)
                .AddProperty(Properties.MessageLength, messageLength)
                .AddProperty(Properties.CustomMessageLength, customMessageLength)
                .AddProperty(Properties.WithSchedule, withSchedule)
                .AddProperty(Properties.ScheduledTimestampUTC, scheduledDateTime?.ToString("O"))
                .AddRudderStackUserId(applicationUserId)
                .AddPropertyIfValueNotNull(Properties.MessageId, messageId)
                .AddPropertyIfValueNotNull(Properties.MessageUuid, valvirelMessageId)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackOrganisationNationalCode(organisationNationalCode)
                .AddPropertyIfValueNotNull(Properties.CountFragment, countFragment)
                .AddPropertyIfValueNotNull(Properties.WithUnicodeCharacter, withUnicodeCharacter)
                .AddRudderStackAnonymousPatientId(anonymousPatientId)
                .AddProperty(Properties.IsViaConversationMessageService, isViaConversationMessageService);
        }
    }
}
