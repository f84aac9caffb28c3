/*
 * Records Florey analytics events through the base tracker, which is built with the context name
 * "Florey". Each method builds an AnalyticsProperties chain starting from Empty and passes it to
 * _Track with an event name. The two-string calls instead pass an action and an object name.
 * Several methods return the tracker that _Track hands back so the caller can send more events.
 * TrackSentFlorey uses that returned tracker itself to send a second event when a send succeeds.
 */
using System;
using Valvirel.Library.Extensions;
using Newtonsoft.Json.Linq;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    public class AnalyticsFloreyTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsFloreyTracker(IAnalyticsTracker tracker)
            : base(tracker, "Florey")
        {
        }

        /// <summary>
        /// Property keys shared by the opened-link event and the three redirect events, so all four
        /// report actor and the spider flag under identical names and can be compared directly.
        /// </summary>
        private static string Actor = "Actor";
        private static string IsSpider = "Is Spider";

        /// <summary>
        /// Event for an opened link. Actor and isSpider are both attached so opens can later be
        /// split by who opened them and by the spider flag.
        /// </summary>
        public void TrackClickedVideoLink(string actor, bool isSpider)
        {
            _Track(
                $"Opened Florey Link",
                AnalyticsProperties.Empty.AddProperty(Actor, actor)
                    .AddProperty(IsSpider, isSpider));
        }

        /// <summary>
        /// The first of three redirect outcomes for an opened link (this one, browser not
        /// supported, precall). Each carries the same two properties as the open event.
        /// </summary>
        public void TrackRedirectedToWhereby(string actor, bool isSpider)
        {
            _Track(
                $"Florey Link Redirected to Whereby",
                AnalyticsProperties.Empty.AddProperty(Actor, actor)
                    .AddProperty(IsSpider, isSpider));
        }

        public void TrackRedirectedToBrowserNotSupported(string actor, bool isSpider)
        {
            _Track(
                $"Florey Link Redirected to Browser Not Supported Page",
                AnalyticsProperties.Empty.AddProperty(Actor, actor)
                    .AddProperty(IsSpider, isSpider));
        }

        public void TrackRedirectedToPrecall(string actor, bool isSpider)
        {
            _Track(
                $"Florey Link Redirected to Precall",
                AnalyticsProperties.Empty.AddProperty(Actor, actor)
                    .AddProperty(IsSpider, isSpider));
        }

        /// <summary>
        /// Reason defaults to an empty string, so a call that gives no reason still attaches the
        /// key. Reason goes through AddContextlessProperty and the organisation id through its own
        /// helper, while enrolment id and Succeed use plain AddProperty.
        /// </summary>
        public void TrackBatchToAutoSaveResponseToRecordResult(int organisationId, int floreyEnrolmentId, bool succeed, string reason = "")
        {
            _Track(
                $"Batch Automatic Save To Record",
                AnalyticsProperties.Empty
                    .AddProperty("FloreyEnrolmentId", floreyEnrolmentId)
                    .AddProperty("Succeed", succeed)
                    .AddAppInsightsOrganisationId(organisationId)
                    .AddContextlessProperty("Reason", reason));
        }

        /// <summary>
        /// Action-and-object form with no extra properties: action "Clicked", object "Tab".
        /// </summary>
        public void TrackFloreyUITabClicked()
        {
            _Track("Clicked", "Tab");
        }

        public void TrackSelectedFloreyTemplate(string templateDescription)
        {
            // The template's description, not an id, is what gets recorded under "Template".
            _Track("Selected", "Template", AnalyticsProperties.Empty.AddProperty("Template", templateDescription));
        }

        public void TrackClickedSuggestNewFlorey()
        {
            _Track("Clicked", "Suggest New Florey");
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
            // Picks FloreySentMessageSuccess or FloreySentMessageFailed from sentSuccess and
            // passes its name without context. FailMessage is attached only when not null. Every
            // other argument is attached as given, including a null hasConsented. The request time
            // goes in as a millisecond metric: a TimeSpan of 1.5 seconds is recorded as 1500.
            var tracker = _Track(
                (sentSuccess
                        ? Events.FloreySentMessageSuccess
                        : Events.FloreySentMessageFailed)
                    .NameWithoutContext,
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
                    .AddProperty("ConversationId", conversationId));
            // A successful send also records a second event through the tracker returned above,
            // under category "Florey" and name "Desktop enrolled", carrying only the condition
            // name. A failed send produces just the first event.
            if(sentSuccess) {
                tracker.TrackEvent("Florey", "Desktop enrolled", AnalyticsProperties.Empty.AddProperty("Condition name", condition));
            }
        }

        /// <summary>
        /// Returns the tracker so callers can chain more events. Enrolment id, condition key and
        /// name, and period number identify which survey instance was opened.
        /// </summary>
        public IAnalyticsTracker TrackOpenedFloreySurvey(int enrolmentId, Guid conditionKey, string conditionName, int periodNumber)
        {
            return _Track(Events.FloreyOpened.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("EnrolmentId", enrolmentId)
                .AddProperty("ConditionKey", conditionKey)
                .AddProperty("ConditionName", conditionName)
                .AddProperty("PeriodNumber", periodNumber));
        }

        public IAnalyticsTracker TrackEnteredFloreyDoB(
            int enrolmentId,
            Guid conditionKey,
            string conditionName,
            int periodNumber,
            bool success)
        {
            // Carries the same identifying properties as the survey-opened event plus the success
            // flag, so outcomes of the date-of-birth step can be counted per enrolment and period.
            return _Track(Events.FloreyDoBEntered.NameWithoutContext, AnalyticsProperties.Empty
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
            // Adds question id, title, number and the AlreadyAnswered flag to the
            // survey-identifying properties, so an answer given again to a question already
            // answered can be separated from first answers.
            return _Track(Events.FloreyQuestionAnswered.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("EnrolmentId", enrolmentId)
                .AddProperty("ConditionKey", conditionKey)
                .AddProperty("ConditionName", conditionName)
                .AddProperty("QuestionId", questionId)
                .AddProperty("QuestionTitle", questionTitle)
                .AddProperty("AlreadyAnswered", alreadyAnswered)
                .AddProperty("QuestionNumber", questionNumber)
                .AddProperty("PeriodNumber", periodNumber));
        }

        public IAnalyticsTracker TrackEditedMessageBody(bool didEditMessage)
        {
            // The flag picks the action text: true sends "Edited" and false sends "Did not Edit",
            // both against the object "Message".
            return _Track(didEditMessage ? "Edited" : "Did not Edit", "Message");
        }
    }
}
