/*
 * Records analytics for Florey flows: link redirects, batch save-to-record results, sends from the
 * desktop, and a patient's progress through a survey. Each method builds one AnalyticsProperties
 * chain and passes it to the inherited _Track, using either a full event name or a two-string
 * form, on a base built with "Florey". The survey methods share the EnrolmentId, ConditionKey,
 * ConditionName and PeriodNumber keys, so each survey event carries the same identifying set.
 * TrackSentFlorey is the only method that sends a second event, and only when the send succeeded.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsFloreyTracker : AnalyticsTrackerWithContextBase
    {
        /// <summary>
        /// These are the property keys used by all four link methods below; each of those events
        /// records the actor string and the spider flag under these names.
        /// </summary>
        private static string Actor = "Actor";
        private static string IsSpider = "Is Spider";

        public AnalyticsFloreyTracker(IAnalyticsTracker tracker) : base(tracker, "Florey")
        {
        }

        /// <summary>
        /// The four link events differ only in their event name; their properties are built the
        /// same way.
        /// </summary>
        public void TrackClickedVideoLink(string actor, bool isSpider)
        {
            this._Track("Opened Florey Link",
                AnalyticsProperties.Empty.AddProperty(Actor, actor).AddProperty(IsSpider, isSpider));
        }

        public void TrackRedirectedToWhereby(string actor, bool isSpider)
        {
            this._Track("Florey Link Redirected to Whereby",
                AnalyticsProperties.Empty.AddProperty(Actor, actor).AddProperty(IsSpider, isSpider));
        }

        public void TrackRedirectedToBrowserNotSupported(string actor, bool isSpider)
        {
            this._Track("Florey Link Redirected to Browser Not Supported Page",
                AnalyticsProperties.Empty.AddProperty(Actor, actor).AddProperty(IsSpider, isSpider));
        }
        public void TrackRedirectedToPrecall(string actor, bool isSpider)
        {
            this._Track("Florey Link Redirected to Precall",
                AnalyticsProperties.Empty.AddProperty(Actor, actor).AddProperty(IsSpider, isSpider));
        }

        public void TrackBatchToAutoSaveResponseToRecordResult(int organisationId, int floreyEnrolmentId, bool succeed, string reason = "")
        {
            // FloreyEnrolmentId and Succeed are ordinary properties. The organisation id goes
            // through AddAppInsightsOrganisationId and Reason through AddContextlessProperty.
            // Because reason defaults to an empty string, Reason is handed to
            // AddContextlessProperty even when the caller gives none.
            this._Track("Batch Automatic Save To Record",
                AnalyticsProperties.Empty
                .AddProperty("FloreyEnrolmentId", floreyEnrolmentId)
                .AddProperty("Succeed", succeed)
                // For the organisation id
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("Reason", reason));
        }

        public void TrackFloreyUITabClicked()
        {
            // This uses the two-string _Track overload with no properties;
            // TrackClickedSuggestNewFlorey and TrackEditedMessageBody use the same form.
            this._Track("Clicked", "Tab");
        }

        public void TrackSelectedFloreyTemplate(string templateDescription)
        {
            // The template description is recorded under the key "Template", the same key
            // TrackSentFlorey uses.
            this._Track("Selected", "Template", AnalyticsProperties.Empty.AddProperty("Template", templateDescription));
        }

        public void TrackClickedSuggestNewFlorey()
        {
            this._Track("Clicked", "Suggest New Florey");
        }

        public void TrackSentFlorey(
            bool sentSuccess,
            string failMessage,
            TimeSpan requestTime,
            string templateDescription,
            string condition,
            int customMessageLength,
            int fullSmsMessageLength,
            string consentLoadType,
            bool? hasConsented,
            bool isDelayed,
            string deliveryMethod,
            int scheduleMessageCount,
            bool isPartOfExistingTicket,
            string floreyAvailabilityState,
            bool changedContactDetails,
            bool changedDefaultAssignee,
            string conversationId)
        {
            // sentSuccess picks the event: true gives FloreySentMessageSuccess and false gives
            // FloreySentMessageFailed. FailMessage is added only when failMessage is non-null. The
            // nullable hasConsented goes through AddProperty as given. RequestTimeMs is a metric
            // built from TotalMilliseconds, so 1.25 seconds becomes 1250.
            var result = this._Track((sentSuccess ? Events.FloreySentMessageSuccess : Events.FloreySentMessageFailed).NameWithoutContext,
                AnalyticsProperties.Empty
                .AddPropertyIfValueNotNull("FailMessage", failMessage)
                .AddProperty("Template", templateDescription)
                .AddProperty("Condition", condition)
                .AddProperty("CustomMessageLength", customMessageLength)
                .AddProperty("FullSmsMessageLength", fullSmsMessageLength)
                .AddProperty("Consent Load Type", consentLoadType)
                .AddProperty("Has Consented", hasConsented)
                .AddProperty("Is delayed", isDelayed)
                .AddProperty("DeliveryMethod", deliveryMethod)
                .AddProperty("ScheduleMessageCount", scheduleMessageCount)
                .AddProperty("floreyAvailabilityState", floreyAvailabilityState)
                .AddProperty("IsPartOfExistingTicket", isPartOfExistingTicket)
                .AddProperty("Changed contact details", changedContactDetails)
                .AddProperty("Changed default assignee", changedDefaultAssignee)
                .AddMetric("RequestTimeMs", requestTime.TotalMilliseconds)
                .AddProperty("ConversationId", conversationId)
            );

            // After a successful send, a second "Florey"/"Desktop enrolled" event carrying the
            // condition name is sent through the tracker returned by the first call. The method
            // returns void, so callers cannot chain off either event.
            if (sentSuccess)
            {
                result.TrackEvent(
                    "Florey",
                    "Desktop enrolled",
                    AnalyticsProperties.Empty
                        .AddProperty("Condition name", condition)
                );
            }
        }

        public IAnalyticsTracker TrackOpenedFloreySurvey(int enrolmentId, Guid conditionKey, string conditionName, int periodNumber)
        {
            return this._Track(Events.FloreyOpened.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("EnrolmentId", enrolmentId)
                    .AddProperty("ConditionKey", conditionKey)
                    .AddProperty("ConditionName", conditionName)
                    .AddProperty("PeriodNumber", periodNumber));
        }

        public IAnalyticsTracker TrackEnteredFloreyDoB(int enrolmentId, Guid conditionKey, string conditionName, int periodNumber, bool success)
        {
            // This event has the same identifying keys as TrackOpenedFloreySurvey plus the
            // caller's Success flag.
            return this._Track(Events.FloreyDoBEntered.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("EnrolmentId", enrolmentId)
                    .AddProperty("ConditionKey", conditionKey)
                    .AddProperty("ConditionName", conditionName)
                    .AddProperty("Success", success)
                    .AddProperty("PeriodNumber", periodNumber));
        }

        public IAnalyticsTracker TrackAnsweredFloreySurveyQuestion(
            int enrolmentId,
            Guid conditionKey,
            string conditionName,
            int periodNumber,
            Guid questionId,
            string questionTitle,
            int questionNumber,
            bool alreadyAnswered)
        {
            // Both questionId and questionNumber are recorded, together with AlreadyAnswered, so a
            // repeat answer to the same question can be told apart from a first one.
            return this._Track(Events.FloreyQuestionAnswered.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("EnrolmentId", enrolmentId)
                    .AddProperty("ConditionKey", conditionKey)
                    .AddProperty("ConditionName", conditionName)
                    .AddProperty("QuestionId", questionId)
                    .AddProperty("QuestionTitle", questionTitle)
                    .AddProperty("AlreadyAnswered", alreadyAnswered)
                    .AddProperty("QuestionNumber", questionNumber)
                    .AddProperty("PeriodNumber", periodNumber));
        }

        public IAnalyticsTracker TrackFinishedFlorey(
            int? organisationId,
            string applicationUserId,
            int enrolmentId,
            Guid conditionKey,
            string conditionName,
            TimeSpan elapsed,
            string completionType,
            int questionCount,
            int imageCountAttachment,
            int periodNumber,
            DateTimeOffset enrolmentDate)
        {
            // Elapsed, QuestionCount and ImagesAttached are metrics, not properties; elapsed is
            // converted with TotalSeconds, so 2 minutes 30 seconds becomes 150. The nullable
            // organisationId goes to AddAppInsightsOrganisationId as given.
            return this._Track(Events.FloreyFinished.NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddProperty("ApplicationUserId", applicationUserId)
                    .AddProperty("EnrolmentId", enrolmentId)
                    .AddProperty("ConditionKey", conditionKey)
                    .AddProperty("ConditionName", conditionName)
                    .AddProperty("CompletionType", completionType)
                    .AddProperty("PeriodNumber", periodNumber)
                    .AddProperty("EnrolmentDate", enrolmentDate)
                    .AddMetric("Elapsed (seconds)", elapsed.TotalSeconds)
                    .AddMetric("QuestionCount", questionCount)
                    .AddMetric("ImagesAttached", imageCountAttachment)
                    // For the organisation id
                    .AddAppInsightsOrganisationId(organisationId));
        }

        public IAnalyticsTracker TrackEditedMessageBody(bool didEditMessage)
        {
            // The flag picks only the first string ("Edited" or "Did not Edit"); the second string
            // is always "Message" and no properties are added.
            return this._Track(didEditMessage ? "Edited" : "Did not Edit", "Message");
        }
    }
}
