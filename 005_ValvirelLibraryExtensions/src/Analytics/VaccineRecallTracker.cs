/*
 * Records vaccine-recall analytics for clinician actions, invite CSV uploads, invite changes,
 * patient booking steps and daily summaries. Most methods build a property set from
 * AnalyticsProperties.Empty and pass it to one of two private helpers. The clinician-facing helper
 * appends the App Insights organisation ID, and the patient-facing helper also appends the invite
 * ID and mode as contextless properties. Those helpers and the two daily summary methods end in
 * the base class's _Track, with event names taken from the statically imported Events members. No
 * state is held beyond the tracker and context given to the constructor.
 */
using System;
using static Valvirel.Library.Extensions.Analytics.Events;

namespace Valvirel.Library.Extensions.Analytics
{

    public class VaccineRecallTracker : AnalyticsTrackerWithContextBase
    {
        /// <summary>
        /// Passes "VaccineRecall" to the base as this tracker's context.
        /// </summary>
        public VaccineRecallTracker(IAnalyticsTracker tracker) : base(tracker, "VaccineRecall") { }
        /// <summary>
        /// The national code string is logged exactly as given.
        /// </summary>
        public void TrackAddPracticeCode(int organisationId, string nationalCode)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallAddPracticeCode, organisationId, AnalyticsProperties.Empty
                .AddProperty("NationalCode", nationalCode));
        }

        /// <summary>
        /// Keyed by setupId, with Approved recording the decision on the link request.
        /// </summary>
        public void TrackActionLinkRequest(int organisationId, int setupId, bool approved)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallActionLinkRequest, organisationId, AnalyticsProperties.Empty
                .AddProperty("SetupId", setupId)
                .AddProperty("Approved", approved));
        }

        public void TrackSessionUpdatedSiteLocation(int organisationId, string locationText)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallUpdatedSiteLocation, organisationId, AnalyticsProperties.Empty
                .AddProperty("LocationText", locationText));
        }

        /// <summary>
        /// Logs a session operation named by operationType together with the session's settings;
        /// sessionDose is logged under the key JabRestriction. TotalCapacity is patientsPerHour
        /// times the session length in hours, rounded up. For example, 7 per hour over 1 h 20 min
        /// gives 9.33, logged as 10, while 10 per hour over 2 h 30 min gives exactly 25. If end
        /// precedes start the product is negative and Math.Ceiling moves it toward zero, so -9.33
        /// becomes -9.
        /// </summary>
        public void TrackSessionAction(int organisationId, string operationType, int sessionId, bool isPublished, bool isPopulated,
            string vaccine, DateTimeOffset start, DateTimeOffset end, int patientsPerHour, string sessionVisibility, string sessionDose)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallSessionAction, organisationId, AnalyticsProperties.Empty
                .AddProperty("OperationType", operationType)
                .AddProperty("SessionId", sessionId)
                .AddProperty("IsPublished", isPublished)
                .AddProperty("IsPopulated", isPopulated)
                .AddProperty("Vaccine", vaccine)
                .AddProperty("Start", start)
                .AddProperty("End", end)
                .AddProperty("PatientsPerHour", patientsPerHour)
                .AddProperty("TotalCapacity", (int)Math.Ceiling(patientsPerHour * (end - start).TotalHours))
                .AddProperty("SessionVisibility", sessionVisibility)
                .AddProperty("JabRestriction", sessionDose));
        }

        /// <summary>
        /// Generic upload failure with caller-supplied error text; the three methods below reuse
        /// the same CsvUploadFailed event and differ only in their fixed Error values and extra
        /// keys.
        /// </summary>
        public void TrackInviteCsvUploadFailed(int organisationId, string error)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallCsvUploadFailed, organisationId, AnalyticsProperties.Empty
                .AddProperty("Error", error));
        }

        /// <summary>
        /// Logs the remaining capacity next to the uploaded list length; the two numbers are not
        /// compared here.
        /// </summary>
        public void TrackInviteCsvUploadUnderCapacity(int organisationId, int remainingCapacity, int uploadListLength)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallCsvUploadFailed, organisationId, AnalyticsProperties.Empty
                .AddProperty("Error", "UploadUnderCapacity")
                .AddProperty("RemainingCapacity", remainingCapacity)
                .AddProperty("UploadListLength", uploadListLength));
        }

        /// <summary>
        /// Carries the batch message ID and the invite kind flags under the fixed Error value
        /// "UploadUrlConflict".
        /// </summary>
        public void TrackInviteCsvUploadUrlConflict(int organisationId, int batchMessageId, bool isSinglePatientInvite, bool isAddToNetworkInvite, string inviteType)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallCsvUploadFailed, organisationId, AnalyticsProperties.Empty
                .AddProperty("Error", "UploadUrlConflict")
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("IsSinglePatientInvite", isSinglePatientInvite)
                .AddProperty("IsAddToNetworkInvite", isAddToNetworkInvite)
                .AddProperty("InviteType", inviteType));
        }

        /// <summary>
        /// Same keys as the URL conflict case plus the invite batch ID, reported under the Error
        /// value "CouldNotLinkBatch".
        /// </summary>
        public void TrackInviteCsvUploadLinkFail(int organisationId, int inviteBatchId, int batchMessageId, bool isSinglePatientInvite, bool isAddToNetworkInvite, string inviteType)
        
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallCsvUploadFailed, organisationId, AnalyticsProperties.Empty
                .AddProperty("Error", "CouldNotLinkBatch")
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("IsSinglePatientInvite", isSinglePatientInvite)
                .AddProperty("IsAddToNetworkInvite", isAddToNetworkInvite)
                .AddProperty("InviteType", inviteType));
        }

        /// <summary>
        /// The patient counts are split by whether a mobile number was present; their total is not
        /// computed here.
        /// </summary>
        public void TrackInviteCsvUploadSuccess(int organisationId, int inviteBatchId, int batchMessageId, int countWithMobileNumber, int countWithoutMobileNumber, bool isSinglePatientInvite, bool isAddToNetworkInvite, string inviteType)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallCsvUploadSuccess, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("PatientsWithMobile", countWithMobileNumber)
                .AddProperty("PatientsWithoutMobile", countWithoutMobileNumber)
                .AddProperty("IsSinglePatientInvite", isSinglePatientInvite)
                .AddProperty("IsAddToNetworkInvite", isAddToNetworkInvite)
                .AddProperty("InviteType", inviteType));
        }

        /// <summary>
        /// batchMessageId is nullable and goes through AddProperty, so a null value is passed to
        /// the builder rather than skipped here.
        /// </summary>
        public void TrackGetInviteBatchStatus(int organisationId, int inviteBatchId, int? batchMessageId, string errorLevel, int patientListSize)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallGetInviteBatchStatus, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("ErrorLevel", errorLevel)
                .AddProperty("PatientListSize", patientListSize));
        }

        /// <summary>
        /// Logs the three invite outcome counts separately; nothing here checks how they relate to
        /// each other.
        /// </summary>
        public void TrackInviteSent(int organisationId, int inviteBatchId, int? batchMessageId, int invitesActivated, int invitesRejected, int invitesSent)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallInvitesSent, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("InvitesActivated", invitesActivated)
                .AddProperty("InvitesRejected", invitesRejected)
                .AddProperty("InvitesSent", invitesSent));
        }

        /// <summary>
        /// organisationId is the acting organisation and is tagged via App Insights, while
        /// originalPracticeId is logged under the key OutOfNetworkOrganisationId.
        /// </summary>
        public void TrackAddedPatientToNetwork(int organisationId, int originalPracticeId, int outOfNetworkInviteId, int inviteId, string inviteType)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallAddedPatientToNetwork, organisationId, AnalyticsProperties.Empty
                .AddProperty("OutOfNetworkInviteId", outOfNetworkInviteId)
                .AddProperty("OutOfNetworkOrganisationId", originalPracticeId)
                .AddProperty("InviteId", inviteId)
                .AddProperty("InviteType", inviteType));
        }

        /// <summary>
        /// Each appointment stage (first, second, booster) has its own cancelled flag, logged next
        /// to whether only the second booking was cancelled and whether the patient may rebook.
        /// </summary>
        public void TrackInviteClinicianCancelled(int organisationId, int inviteBatchId, int? batchMessageId, int inviteId, bool patientCanRebook, bool cancelledOnlySecondBooking, bool firstAppCancelled, bool secondAppCancelled, bool boosterAppCancelled, string inviteType)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallClinicianCancelledInvite, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("BatchMessageId", batchMessageId)
                .AddProperty("InviteId", inviteId)
                .AddProperty("PatientCanRebook", patientCanRebook)
                .AddProperty("CancelledOnlySecondBooking", cancelledOnlySecondBooking)
                .AddProperty("FirstAppointmentCancelled", firstAppCancelled)
                .AddProperty("SecondAppointmentCancelled", secondAppCancelled)
                .AddProperty("BoosterAppointmentCancelled", boosterAppCancelled)
                .AddProperty("InviteType", inviteType)
                );
        }

        /// <summary>
        /// Only the invite ID accompanies the organisation for a reset.
        /// </summary>
        public void TrackInviteReset(int organisationId, int inviteId)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallClinicianResetInvite, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId));
        }

        /// <summary>
        /// EditedSignature records whether the signature was changed before the reminder was sent.
        /// </summary>
        public void TrackManualInviteReminderSent(int organisationId, int inviteId, bool didEditSignature)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallClinicianSentManualInviteReminder, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId)
                .AddProperty("EditedSignature", didEditSignature));
        }

        /// <summary>
        /// Single-session download; the clinic-day variant below reuses the same event with a
        /// SessionIds string in place of a numeric SessionId.
        /// </summary>
        public void TrackSessionCsvDownload(int organisationId, int sessionId)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallSessionCsvDownloaded, organisationId, AnalyticsProperties.Empty
                .AddProperty("SessionId", sessionId));
        }

        /// <summary>
        /// sessionIds is logged as one string exactly as passed, so any joining of IDs happens in
        /// the caller.
        /// </summary>
        public void TrackClinicDaySessionCsvDownload(int organisationId, string sessionIds)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallSessionCsvDownloaded, organisationId, AnalyticsProperties.Empty
                .AddProperty("SessionIds", sessionIds));
        }

        /// <summary>
        /// Only the invite ID is sent, not the note itself.
        /// </summary>
        public void TrackAddInviteNote(int organisationId, int inviteId)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallAddedInviteNote, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId));
        }

        /// <summary>
        /// inviteId and hasArrived are nullable and pass through AddProperty unchanged; Success
        /// reports the outcome of the arrival update.
        /// </summary>
        public void TrackPatientArrivalUpdated(int organisationId, int? inviteId, int bookingId, string slotType, bool? hasArrived, bool isSuccess)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallPatientArrivalUpdated, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId)
                .AddProperty("Success", isSuccess)
                .AddProperty("BookingId", bookingId)
                .AddProperty("SlotType", slotType)
                .AddProperty("HasArrived", hasArrived)
                );
        }

        /// <summary>
        /// The acting user's numeric ID is added with AddAppInsightsUserId rather than as a plain
        /// property; SentMessage records whether a message went out.
        /// </summary>
        public void TrackSendInviteToSecondBooking(int organisationId, int inviteId, int userId, int inviteBatchId, bool sentMessage)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallInviteToSecondBookingSent, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId)
                .AddAppInsightsUserId(userId)
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("SentMessage", sentMessage));
        }

        /// <summary>
        /// Booster counterpart of the second-booking method, identical apart from the event.
        /// </summary>
        public void TrackSendInviteToBoosterBooking(int organisationId, int inviteId, int userId, int inviteBatchId, bool sentMessage)
        {
            _TrackVaccineClinicianFacingWithOrg(VaccineRecallInviteToBoosterBookingSent, organisationId, AnalyticsProperties.Empty
                .AddProperty("InviteId", inviteId)
                .AddAppInsightsUserId(userId)
                .AddProperty("InviteBatchId", inviteBatchId)
                .AddProperty("SentMessage", sentMessage));
        }

        /// <summary>
        /// Sends only the shared patient-facing fields that the helper appends.
        /// </summary>
        public void TrackPatientClickedLink(int organisationId, int inviteId, string inviteMode)
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientClickedLink, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty);
        }

        /// <summary>
        /// As with the other patient-facing steps, IsClinician and ApplicationUserId are logged
        /// alongside the outcome and slot type.
        /// </summary>
        public void TrackPatientReservedSlot(int organisationId, int inviteId, string inviteMode, bool isSuccess, string slotType, bool isClinician, string applicationUserId)
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientReservedSlot, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty
                .AddProperty("Success", isSuccess)
                .AddProperty("SlotType", slotType)
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("IsClinician", isClinician));
        }

        /// <summary>
        /// MinutesSinceInvited goes through AddMetric as a double, while the slot count and flags
        /// are plain properties.
        /// </summary>
        public void TrackPatientFetchedSlots(int organisationId, int inviteId, string inviteMode, string slotType, int numSlots, double minutesSinceInvited, bool isClinician, bool showAlternativeVaccineTypes, string applicationUserId)
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientFetchedSlots, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty
                .AddProperty("NumberOfAvailableSlots", numSlots)
                .AddProperty("SlotType", slotType)
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("IsClinician", isClinician)
                .AddProperty("ShowAlternativeVaccineTypes", showAlternativeVaccineTypes)
                .AddMetric("MinutesSinceInvited", minutesSinceInvited));
        }

        /// <summary>
        /// Both elapsed times are metrics. The two day gaps are nullable ints passed to AddProperty
        /// unchanged, and isSameDeliverySite is logged as DeliverySiteIsSameAsFirstBooking.
        /// </summary>
        public void TrackPatientConfirmed(
            int organisationId,
            int inviteId,
            string inviteMode,
            bool isSuccess,
            double minutesSinceInvited,
            double minutesToBooking,
            bool isClinician,
            string applicationUserId,
            bool isSameDeliverySite,
            int? daysBetweenFirstNimsAndSecondBooking,
            int? daysBetweenLastNimsDoseAndBooking
            )
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientConfirmed, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty
                .AddProperty("Success", isSuccess)
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("IsClinician", isClinician)
                .AddProperty("DeliverySiteIsSameAsFirstBooking", isSameDeliverySite)
                .AddProperty("DaysBetweenFirstNimsAndSecondBooking", daysBetweenFirstNimsAndSecondBooking)
                .AddProperty("DaysBetweenLastNimsDoseAndBooking", daysBetweenLastNimsDoseAndBooking)
                .AddMetric("MinutesSinceInvited", minutesSinceInvited)
                .AddMetric("MinutesToBooking", minutesToBooking));
        }

        /// <summary>
        /// reasonSummary is logged under the key Summary.
        /// </summary>
        public void TrackPatientDeclined(int organisationId, int inviteId, string inviteMode, bool isSuccess, string reasonSummary, bool isClinician, string applicationUserId)
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientDeclined, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty
                .AddProperty("Success", isSuccess)
                .AddProperty("Summary", reasonSummary)
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("IsClinician", isClinician));
        }

        /// <summary>
        /// Calls _Track directly, but ends the chain with the same App Insights organisation tag
        /// the clinician-facing helper would add; the per-jab counts are logged as given and are
        /// not checked against totalInvites.
        /// </summary>
        public void TrackDailyInviteSummary(
            int orgId,
            string bookingRestriction,
            int totalInvites,
            int countHasNimsResult,
            int countHasFirst,
            int countHasSecond,
            int countHasBooster)
        {
            _Track(VaccineDailyInviteNimsSummary.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("TotalInvites", totalInvites)
                .AddProperty("BookingRestriction", bookingRestriction)
                .AddProperty("CountHasNimsResult", countHasNimsResult)
                .AddProperty("CountHasFirstJab", countHasFirst)
                .AddProperty("CountHasSecondJab", countHasSecond)
                .AddProperty("CountHasBoosterJab", countHasBooster)
                .AddAppInsightsOrganisationId(orgId));
        }

        /// <summary>
        /// Same shape as the decline event, without the summary.
        /// </summary>
        public void TrackPatientCancelled(int organisationId, int inviteId, string inviteMode, bool isSuccess, bool isClinician, string applicationUserId)
        {
            _TrackVaccinePatientFacing(VaccineRecallPatientCancelled, organisationId, inviteId, inviteMode, AnalyticsProperties.Empty
                .AddProperty("Success", isSuccess)
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("IsClinician", isClinician));
        }

        /// <summary>
        /// Passes the event object itself rather than its NameWithoutContext, so a different _Track
        /// overload handles it, and no organisation is attached; the keys use "1st" and "2nd"
        /// suffixes.
        /// </summary>
        public void TrackPatientStates(int manuallyBookFirst, int awaitingResponseFirst, int awaitingInviteSecond, int toManuallyBookSecond,
            int awaitingResponseSecond, int hadBoth, int bookedSecond, int bookedFirst, int declined)
        {
            _Track(VaccineDailyPatientStatesSummary, AnalyticsProperties.Empty
                .AddProperty("ToManuallyBook1st", manuallyBookFirst)
                .AddProperty("AwaitingResponse1st", awaitingResponseFirst)
                .AddProperty("AwaitingInvite2nd", awaitingInviteSecond)
                .AddProperty("ToManuallyBook2nd", toManuallyBookSecond)
                .AddProperty("AwaitingResponse2nd", awaitingResponseSecond)
                .AddProperty("HadBoth", hadBoth)
                .AddProperty("Booked2nd", bookedSecond)
                .AddProperty("Booked1st", bookedFirst)
                .AddProperty("Declined", declined));
        }

        /// <summary>
        /// Shared path for clinician-facing events: it appends the App Insights organisation ID to
        /// the caller's properties and sends them under the event's name without context.
        /// </summary>
        private void _TrackVaccineClinicianFacingWithOrg(ProductAnalyticsEvent pae, int organisationId, AnalyticsProperties properties)
        {
            _Track(pae.NameWithoutContext, properties.AddAppInsightsOrganisationId(organisationId));
        }

        /// <summary>
        /// Shared path for patient-facing events. After the caller's properties it appends the
        /// organisation ID with a second argument of false, then InviteId and InviteMode via
        /// AddContextlessProperty. This way every patient-facing call carries these keys without
        /// listing them itself.
        /// </summary>
        private void _TrackVaccinePatientFacing(ProductAnalyticsEvent pae, int organisationId, int inviteId, string inviteMode, AnalyticsProperties properties)
        {
            _Track(pae.NameWithoutContext, properties
                .AddAppInsightsOrganisationId(organisationId, false)
                .AddContextlessProperty("InviteId", inviteId)
                .AddContextlessProperty("InviteMode", inviteMode));
        }
    }
}
