/*
 * Builds analytics records for batch patient messages and hands each one to the base class's
 * _Track. The full send overload and the short overload both emit a BatchPatientMessage create
 * event with a shared global-property header and RudderStack organisation tagging. The vaccine
 * variant emits a VaccineMessage event instead. The two save-to-record methods send named events
 * tagged with the App Insights organisation helper. Nothing is stored between calls beyond the
 * tracker and context given to the constructor.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics
{
    public class BatchMessagesTracker : AnalyticsTrackerWithContextBase
    {
        /// <summary>
        /// Passes "Batch" to the base as this tracker's context.
        /// </summary>
        public BatchMessagesTracker(IAnalyticsTracker tracker) : base(tracker, "Batch") { }

        /// <summary>
        /// Records one batch send with per-channel counts, scheduling flags, message types and
        /// optional questionnaire and slot details; the channel counts are taken as given and are
        /// not checked against batchMessageItemCount.
        /// </summary>
        public void TrackBatchMessageSend(
            string applicationUserId,
            int organisationId,
            int batchId,
            int batchMessageItemCount,
            int emailCount,
            int nhsAppMessageCount,
            int smsCount,
            string floreyName,
            Guid? conditionId,
            Guid? graphId,
            AnalyticPropertyValue.FloreyType? floreyType,
            ImmutableArray<AnalyticPropertyValue.MessageType> messageTypes,
            bool hasAttachment,
            string slotName,
            int customMessageLength,
            bool withSchedule,
            bool withStaggeredSending,
            bool withPatientInitiatedFollowUpLink)
        {
            // Origin is chosen by precedence: a non-null slotName gives enum value 1 even when
            // graphId is also set, otherwise a graphId gives 2, otherwise 0; for example a null
            // slotName with a graphId yields 2.
            var productOrigin = (AnalyticPropertyValue.ProductOrigin)(slotName != null ? 1 : graphId.HasValue ? 2 : 0);

            var analyticsEvent = UserAnalyticsEvent.CreateForServer(EventObjectName.BatchPatientMessage, EventAction.Create);
            // Each message type is cast to System.Enum so they are passed under their common base
            // type. IsPresetQuestionnaire is true or false only when floreyType has a value and
            // null otherwise, which keeps a missing type apart from a non-preset one. The
            // questionnaire and slot fields use the IfValueNotNull variant, and the user and
            // organisation IDs go on last.
            var analyticsProperties = AnalyticsProperties
                .CreateWithGlobalProperties(10, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.CountTotal, batchMessageItemCount)
                .AddProperty(Properties.CountEmailMessage, emailCount)
                .AddProperty(Properties.CountNhsAppMessage, nhsAppMessageCount)
                .AddProperty(Properties.CountSmsMessage, smsCount)
                .AddProperty(Properties.BatchId, batchId)
                .AddProperty(Properties.WithAttachment, hasAttachment)
                .AddProperty(Properties.WithSchedule, withSchedule)
                .AddProperty(Properties.WithStaggeredSending, withStaggeredSending)
                .AddProperty(Properties.ProductOrigin, productOrigin)
                .AddProperty(Properties.SourceType, EventSource.Server)
                .AddProperty(Properties.MessageType, messageTypes.ToImmutableArray(x => (System.Enum)x))
                .AddProperty(Properties.CustomMessageLength, customMessageLength)
                .AddProperty(Properties.WithPatientInitiatedFollowUpLink, withPatientInitiatedFollowUpLink)
                .AddPropertyIfValueNotNull(Properties.QuestionnaireName, floreyName)
                .AddPropertyIfValueNotNull(Properties.QuestionnaireId, conditionId)
                .AddPropertyIfValueNotNull(Properties.QuestionnaireVersionId, graphId)
                .AddPropertyIfValueNotNull(Properties.IsPresetQuestionnaire, floreyType.HasValue ? floreyType == AnalyticPropertyValue.FloreyType.ValvirelFlorey : (bool?)null)
                .AddPropertyIfValueNotNull(Properties.SlotName, slotName)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackUserId(applicationUserId);

            _Track(analyticsEvent, analyticsProperties, AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Short overload: it sends the same BatchPatientMessage event as above, but the origin is
        /// fixed to VaccineRecall and only the count, batch ID, message length and organisation are
        /// added.
        /// </summary>
        public void TrackBatchMessageSend(int organisationId, int batchId, int batchMessageItemCount, int customMessageLength)
        {
            var productOrigin = AnalyticPropertyValue.ProductOrigin.VaccineRecall;

            var analyticsEvent = UserAnalyticsEvent.CreateForServer(EventObjectName.BatchPatientMessage, EventAction.Create);
            var analyticsProperties = AnalyticsProperties
                .CreateWithGlobalProperties(10, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.CountTotal, batchMessageItemCount)
                .AddProperty(Properties.BatchId, batchId)
                .AddProperty(Properties.ProductOrigin, productOrigin)
                .AddProperty(Properties.CustomMessageLength, customMessageLength)
                .AddRudderStackUserOrganisationId(organisationId);

            _Track(analyticsEvent, analyticsProperties, AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Takes the same inputs as the short overload but emits a VaccineMessage event, passes 1
        /// rather than 10 as the first global-property argument and adds a MessageEventTrigger of
        /// "Batch".
        /// </summary>
        public void TrackVaccineBatchMessageSend(int organisationId, int batchId, int batchMessageItemCount, int customMessageLength)
        {
            var productOrigin = AnalyticPropertyValue.ProductOrigin.VaccineRecall;

            var analyticsEvent = UserAnalyticsEvent.CreateForServer(EventObjectName.VaccineMessage, EventAction.Create);
            var analyticsProperties = AnalyticsProperties
                .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.CountTotal, batchMessageItemCount)
                .AddProperty(Properties.MessageEventTrigger, "Batch")
                .AddProperty(Properties.BatchId, batchId)
                .AddProperty(Properties.ProductOrigin, productOrigin)
                .AddProperty(Properties.CustomMessageLength, customMessageLength)
                .AddRudderStackUserOrganisationId(organisationId);

            _Track(analyticsEvent, analyticsProperties, AnalyticsTrackerScope.All);
        }
        
        /// <summary>
        /// Uses the name-only _Track overload and the App Insights organisation helper, unlike the
        /// RudderStack-tagged methods above; the batch and item IDs together identify the saved
        /// item.
        /// </summary>
        public void TrackBatchSuccessfullySavedToRecord(int organisationId, int batchMessageId, int batchMessageItemId)
        {
            _Track(Events.BatchMessageSavedToRecord.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("BatchMessageItemId", batchMessageItemId)
                .AddAppInsightsOrganisationId(organisationId));
        }
        
        /// <summary>
        /// Failure counterpart of the method above with identical properties, differing only in the
        /// event taken from Events.
        /// </summary>
        public void TrackBatchFailedToSaveToRecord(int organisationId, int batchMessageId, int batchMessageItemId)
        {
            _Track(Events.BatchFailedToSavedToRecord.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("BatchMessageItemId", batchMessageItemId)
                .AddAppInsightsOrganisationId(organisationId));
        }
    }
}
