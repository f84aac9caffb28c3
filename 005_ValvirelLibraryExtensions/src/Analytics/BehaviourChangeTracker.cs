/*
 * Reports behaviour-change activity as analytics events. This covers campaign creation and runs,
 * shingles vaccine pill and thread interactions, and Beast series enrolment, invites, scheduling,
 * opt-outs and daily delivery counts. Each method maps one call to one Events member and passes
 * either no properties or a set built from AnalyticsProperties.Empty. All of them go through the
 * base class's _Track under the "Behaviour Change" context given in the constructor, and the class
 * adds no fields of its own.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics
{
    public class BehaviourChangeTracker : AnalyticsTrackerWithContextBase
    {
        /// <summary>
        /// This context label contains a space, unlike the single-word labels of the other trackers
        /// in this folder.
        /// </summary>
        public BehaviourChangeTracker(IAnalyticsTracker tracker)
            : base(tracker, "Behaviour Change") { }

        /// <summary>
        /// organisationId is an int here, but the user-scoped dismiss overload below puts a string
        /// under the same "OrganisationId" key. The recorded value type therefore depends on which
        /// method sent it.
        /// </summary>
        public void TrackCampaignCreated(int organisationId, string campaignGroup, int patientCount) =>
            _Track(Events.BehaviourChangeCampaignCreated,
                AnalyticsProperties.Empty
                    .AddProperty("OrganisationId", organisationId)
                    .AddProperty("CampaignGroup", campaignGroup)
                    .AddProperty("PatientCount", patientCount)
            );

        /// <summary>
        /// processedState is recorded as given, with no check against a fixed set of states.
        /// </summary>
        public void TrackCampaignRun(int organisationId, int campaignId, string campaignGroup, string processedState) =>
            _Track(Events.BehaviourChangeCampaignRun,
                AnalyticsProperties.Empty
                    .AddProperty("OrganisationId", organisationId)
                    .AddProperty("CampaignId", campaignId)
                    .AddProperty("CampaignGroup", campaignGroup)
                    .AddProperty("ProcessedState", processedState)
            );


        // Shingles
        public void TrackBehaviourChangeShinglesVaccinePillControl() =>
            _Track(Events.BehaviourChangeShinglesVaccinePillControl);

        /// <summary>
        /// Each of these shingles methods sends a bare event with no properties, so only the event
        /// itself distinguishes a render, a click or a dismiss.
        /// </summary>
        public void TrackShinglesVaccinePillRender() =>
            _Track(Events.BehaviourChangeShinglesVaccinePillRender);

        public void TrackShinglesVaccineThreadRender() =>
            _Track(Events.BehaviourChangeShinglesVaccineThreadRender);

        public void TrackShinglesVaccinePillClick() =>
            _Track(Events.BehaviourChangeShinglesVaccinePillClick);

        public void TrackShinglesVaccineThreadPreviewClick() =>
            _Track(Events.BehaviourChangeShinglesVaccineThreadPreviewClick);

        /// <summary>
        /// This dismiss overload sends no properties. The overload below sends the same event with
        /// a user id and an organisation id, so both forms land on one event name.
        /// </summary>
        public void TrackShinglesVaccineThreadDismiss() =>
            _Track(Events.BehaviourChangeShinglesVaccineThreadDismiss);

        public void TrackShinglesVaccineThreadDismiss(string userId, string organisationId) =>
            _Track(Events.BehaviourChangeShinglesVaccineThreadDismiss,
                AnalyticsProperties.Empty
                    .AddAppInsightsUserId(userId)
                    .AddProperty("OrganisationId", organisationId)
            );

        /// <summary>
        /// Both series ids are stored under renamed keys: inviteSeriesId as "InviteBeastSeriesId"
        /// and enrolledSeriesId as "EnrolledBeastSeriesId".
        /// </summary>
        public void TrackBeastEnrolPatient(int inviteSeriesId, int enrolledSeriesId, int orgId) =>
            _Track(Events.BehaviourChangeBeastEnrolPatient,
                AnalyticsProperties.Empty
                    .AddProperty("InviteBeastSeriesId", inviteSeriesId)
                    .AddProperty("EnrolledBeastSeriesId", enrolledSeriesId)
                    .AddProperty("OrganisationId", orgId)
            );

        public void TrackBatchBeastInviteCreated(int batchMessageId, int beastSeriesId) =>
            _Track(Events.BehaviourChangeBeastBatchInvite,
                AnalyticsProperties.Empty
                    .AddProperty("BatchMessageId", batchMessageId)
                    .AddProperty("BeastSeriesId", beastSeriesId)
            );

        public void TrackBeastInvitesCreated(int beastSeriesId, int orgId, int inviteCount) =>
                _Track(Events.BehaviourChangeBeastInvitesCreated,
                    AnalyticsProperties.Empty
                        .AddProperty("BeastSeriesId", beastSeriesId)
                        .AddProperty("OrganisationId", orgId)
                        .AddProperty("InviteCount", inviteCount)
                );

        /// <summary>
        /// count is stored as "FailureCount" alongside a single failureReason string, so each call
        /// reports one reason with its tally.
        /// </summary>
        public void TrackBeastBatchInviteFailure(string failureReason, int count) =>
            _Track(Events.BehaviourChangeBeastBatchInviteFailure,
                AnalyticsProperties.Empty
                    .AddProperty("FailureReason", failureReason)
                    .AddProperty("FailureCount", count)
            );

        /// <summary>
        /// questionnaireId is optional and defaults to null, yet the "QuestionnaireId" key is added
        /// on every call. How a null value is handled is up to AddProperty.
        /// </summary>
        public void TrackBeastScheduledMessage(int beastPatientId, int templateId, int contentId, DateTimeOffset scheduledSendTime, string? questionnaireId = null) =>
            _Track(Events.BehaviourChangeBeastScheduleMessage,
                AnalyticsProperties.Empty
                    .AddProperty("BeastPatientId", beastPatientId)
                    .AddProperty("TemplateId", templateId)
                    .AddProperty("ContentId", contentId)
                    .AddProperty("ScheduledSendTime", scheduledSendTime)
                    .AddProperty("QuestionnaireId", questionnaireId)
            );

        public void TrackBeastCancelledScheduledMessages(int beastPatientId, int cancelledCount) =>
            _Track(Events.BehaviourChangeBeastCancelScheduledMessages,
                AnalyticsProperties.Empty
                    .AddProperty("BeastPatientId", beastPatientId)
                    .AddProperty("CancelledMessageCount", cancelledCount)
            );

        public void TrackBeastPatientOptOut(int beastPatientId, string optOutReason, int beastSeriesId, int orgId) =>
            _Track(Events.BehaviourChangeBeastPatientOptOut,
                AnalyticsProperties.Empty
                    .AddProperty("BeastPatientId", beastPatientId)
                    .AddProperty("OptOutReason", optOutReason)
                    .AddProperty("BeastSeriesId", beastSeriesId)
                    .AddProperty("OrganisationId", orgId)
            );

        /// <summary>
        /// This method and the one below build identical properties, a time window plus delivered
        /// and failed counts. They differ only in the event sent, which is SMS here and Florey
        /// below.
        /// </summary>
        public void TrackDailyBeastSmsDeliveryStatus(DateTimeOffset startDateTime, DateTimeOffset endDateTime, int deliveredCount, int failedCount) =>
                    _Track(Events.BehaviourChangeBeastSmsDeliveryReport,
                        AnalyticsProperties.Empty
                            .AddProperty("StartDateTime", startDateTime)
                            .AddProperty("EndDateTime", endDateTime)
                            .AddProperty("DeliveredCount", deliveredCount)
                            .AddProperty("FailedCount", failedCount)
                    );

        public void TrackDailyBeastFloreyDeliveryStatus(DateTimeOffset startDateTime, DateTimeOffset endDateTime, int deliveredCount, int failedCount) =>
                            _Track(Events.BehaviourChangeBeastFloreyDeliveryReport,
                                AnalyticsProperties.Empty
                                    .AddProperty("StartDateTime", startDateTime)
                                    .AddProperty("EndDateTime", endDateTime)
                                    .AddProperty("DeliveredCount", deliveredCount)
                                    .AddProperty("FailedCount", failedCount)
                            );
    }
}
