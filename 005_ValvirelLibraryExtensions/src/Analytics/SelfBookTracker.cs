/*
 * Records analytics events for self-booking: server-side booking results and link sends,
 * availability reports, the setup popup, desktop clicks in the booking flow, and patient booking
 * and invitation changes. Every method forwards to the inherited _Track, with the fixed context
 * string given to the base constructor. Server and popup events pass a NameWithoutContext name and
 * properties built from AnalyticsProperties.Empty. Desktop events pass a CreateForDesktop
 * UserAnalyticsEvent over the inherited DefaultProperties. Patient booking events take their
 * shared properties from _SelfBookCreateCommonProperties. No fields are kept, so calls are
 * independent of each other.
 */
using System;
using System.Collections.Immutable;
using static Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;
using static Valvirel.Library.Extensions.Analytics.Events;

namespace Valvirel.Library.Extensions.Analytics;

public class SelfBookTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>
    /// Events from this tracker are sent through the given tracker, with
    /// "SolicitedAppointmentBooking" as the context handed to the base class.
    /// </summary>
    public SelfBookTracker(IAnalyticsTracker tracker) : base(tracker, "SolicitedAppointmentBooking")
    {
    }


    /// <summary>
    /// Records whether a booking was written to the EMR. failedCount is sent as
    /// RebookingAttemptCount and createdAt as a DateTimeOffset. This is the one method here that
    /// passes true as the second argument of AddAppInsightsOrganisationId.
    /// </summary>
    public void TrackAppointmentPatientBookingInEMR(int organisationId, bool success, string sabUrlId, DateTimeOffset createdAt, int failedCount, string principalSystemType, Enum selfBookType)
    {
        _Track(Events.AppointmentPatientBookingInEMR.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId, true)
                .AddProperty("IsSuccess", success)
                .AddProperty("BookingRequestCreatedAt", createdAt)
                .AddProperty("RebookingAttemptCount", failedCount)
                .AddContextlessProperty("SelfBookType", selfBookType)
                .AddContextlessProperty("sabId", sabUrlId)
                .AddContextlessProperty("PrincipalSystemType", principalSystemType)
        );
    }

    /// <summary>
    /// disabledReason defaults to an empty string, so the "DisabledReason" key is sent even when
    /// the caller leaves it out.
    /// </summary>
    public void TrackBookingMessageComposeLoaded(string conversationId, bool sendButtonEnabled, string disabledReason = "")
    {
        _Track(Events.SolicitedAppointmentBookingComposeSectionLoaded.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddContextlessProperty("ConversationId", conversationId)
                .AddContextlessProperty("SendButtonEnabled", sendButtonEnabled)
                .AddContextlessProperty("DisabledReason", disabledReason));
    }

    public void TrackBookingLinkSendButtonClicked(string conversationId)
    {
        _Track(Events.SolicitedAppointmentBookingClickSendButton.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddContextlessProperty("ConversationId", conversationId));
    }

    public void TrackSentBookingLinkRequest(bool sentSuccess,
        string failMessage,
        TimeSpan requestTime,
        int fullSmsMessageLength,
        string conversationId,
        string slotType)
    {
        // The event name is picked by outcome: sentSuccess true gives the Success event and false
        // gives the Fail event, both with the same properties. FailMessage is added only when it
        // is non-null. The request time goes in as a metric in milliseconds, so a 1.5-second
        // request records 1500.
        _Track(
            (sentSuccess ? Events.SolicitedAppointmentBookingSendMessageSuccess : Events.SolicitedAppointmentBookingSendMessageFail).NameWithoutContext,
            AnalyticsProperties.Empty
                .AddPropertyIfValueNotNull("FailMessage", failMessage)
                .AddProperty("FullSmsMessageLength", fullSmsMessageLength)
                .AddMetric("RequestTimeMs", requestTime.TotalMilliseconds)
                .AddContextlessProperty("ConversationId", conversationId)
                .AddContextlessProperty("slotType", slotType));
    }
    
    /// <summary>
    /// A null conversationId is sent as an empty string, so the key is always present; every other
    /// value, including the plain bool isDeclinable, is sent as given.
    /// </summary>
    public void TrackServerSentBookingLinkRequestMessage(int organisationId, string conversationId, string sabUrlId, bool isPatientLikelyDummy, string principalSystemType, bool isFromPatientTriage, Enum selfBookType, string slotType, bool isDeclinable)
    {
        _Track(Events.SolicitedAppointmentBookingLinkAddedToTicket.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddContextlessProperty("ConversationId", conversationId ?? "")
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("sabId", sabUrlId)
                .AddContextlessProperty("SelfBookType", selfBookType)
                .AddContextlessProperty("IsPatientLikelyDummy", isPatientLikelyDummy)
                .AddContextlessProperty("IsFromPatientTriage", isFromPatientTriage)
                .AddContextlessProperty("PrincipalSystemType", principalSystemType)
                .AddContextlessProperty("isDeclinable", isDeclinable)
                .AddContextlessProperty("slotType", slotType));
    }

    /// <summary>
    /// Batch sends carry a batch id in place of a conversation id, and isDeclinable here is
    /// nullable and passed through as is.
    /// </summary>
    public void TrackBatchSentBookingLink(int organisationId, string batchId, string sabUrlId, Enum selfBookType, string slotType, bool? isDeclinable)
    {
        _Track(Events.SolicitedAppointmentBookingLinkSentFromBatch.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("batchId", batchId)
                .AddContextlessProperty("sabId", sabUrlId)
                .AddContextlessProperty("SelfBookType", selfBookType)
                .AddContextlessProperty("isDeclinable", isDeclinable)
                .AddContextlessProperty("slotType", slotType));
    }

    /// <summary>
    /// Every count is sent as passed in. The "Yesterday", "Today" and "3DaysAgo" in the key names
    /// are not computed here, so the caller must supply figures for those windows.
    /// </summary>
    public void TrackSelfBookSlotsAvailabilityReport(int organisationId,
        int availableSlotsQuantity,
        DateTimeOffset? lastScrapDate,
        string principalSystemType, 
        int faceToFaceDayRequests,
        int faceToFaceBookedDayRequests,
        int telephoneDayRequests,
        int telephoneBookedRequests,
        int openRequestsToday,
        int allBookedCount, 
        int selfBookBookedCount)
    {
        // A null lastScrapDate becomes an empty string; any other value is sent as its round-trip
        // "O" text.
        _Track(Events.SolicitedAppointmentBookingSlotsAvailabilityReport.NameWithoutContext,
            AnalyticsProperties.Empty.AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("AppointmentsBookedForYesterday", allBookedCount)
                .AddContextlessProperty("SelfBookBookedForYesterday", selfBookBookedCount)
                .AddContextlessProperty("OpenRequestsToday", openRequestsToday)
                .AddContextlessProperty("FaceToFaceDayRequests3DaysAgo", faceToFaceDayRequests)
                .AddContextlessProperty("FaceToFaceBookedDayRequests3DaysAgo", faceToFaceBookedDayRequests)
                .AddContextlessProperty("TelephoneDayRequests3DaysAgo", telephoneDayRequests)
                .AddContextlessProperty("TelephoneBookedRequests3DaysAgo", telephoneBookedRequests)
                .AddContextlessProperty("AvailableSlotsQuantity", availableSlotsQuantity)
                .AddContextlessProperty("LastScrapDate", lastScrapDate?.ToString("O") ?? "")
                .AddContextlessProperty("PrincipalSystemType", principalSystemType));
    }

    /// <summary>
    /// Reports the outcome of writing a decline to the record, keyed by the request id and by the
    /// url id sent as "sabId".
    /// </summary>
    public void TrackDeclineWriteToRecordResult(int organisationId, int requestId, string urlId, bool success)
    {
        _Track(Events.SolicitedAppointmentBookingDeclineWriteToRecordResult.NameWithoutContext, 
            AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("sabId", urlId)
                .AddContextlessProperty("requestId", requestId)
                .AddContextlessProperty("success", success)
            );
    }

    public void TrackSetupPopupOpened()
    {
        // Sends the event with an empty property bag.
        _Track(Events.SetupPopupOpened.NameWithoutContext, AnalyticsProperties.Empty);
    }

    /// <summary>
    /// The desktop events from here on start from DefaultProperties rather than an empty bag. Each
    /// describes the control by object name, object type and action, and uses
    /// AnalyticsTrackerScope.All.
    /// </summary>
    public void TrackBookingAddStart(AppOrigin appOrigin)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingAddStart, EventObjectType.Button, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// appointmentType is typed as Enum, so a value of any enum type can be recorded.
    /// </summary>
    public void TrackSelectBookingAppointmentType(AppOrigin appOrigin, Enum appointmentType)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingAppointmentType, EventObjectType.Option, EventAction.Select),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// supportLink is sent under the ResourceLink property, alongside the page origin and
    /// appointment type.
    /// </summary>
    public void TrackClickBookingResource(AppOrigin appOrigin, string pageOrigin, Enum appointmentType, string supportLink)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingResource, EventObjectType.Link, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.PageOrigin, pageOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.ResourceLink, supportLink),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// This method and TrackAddBookingLink send the same three properties and differ only in event
    /// object name and object type.
    /// </summary>
    public void TrackSelectSlotType(AppOrigin appOrigin,
        Enum appointmentType,
        string slotName)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingSlotType, EventObjectType.MenuItem, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.SlotName, slotName),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// hasError and errorReason are both sent on every call, whatever their values.
    /// </summary>
    public void TrackSaveSlotAndNext(AppOrigin appOrigin,
        Enum appointmentType,
        string slotName,
        bool hasError,
        string errorReason)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingSlotSave, EventObjectType.Button, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.SlotName, slotName)
                .AddProperty(Properties.HasError, hasError)
                .AddProperty(Properties.ErrorReason, errorReason),
            AnalyticsTrackerScope.All
        );
    }

    public void TrackAddBookingLink(AppOrigin appOrigin,
        Enum appointmentType,
        string slotName)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingAddConfirm, EventObjectType.Button, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.SlotName, slotName),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// The word that triggered the banner is sent as SelfBookTriggerWord.
    /// </summary>
    public void TrackBookingExperimentBannerTriggered(string triggerWord)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingExperimentBanner, EventObjectType.Component, EventAction.Load),
            DefaultProperties
                .AddProperty(Properties.SelfBookTriggerWord, triggerWord),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// These three experiment clicks carry only DefaultProperties and differ only in the event
    /// object name.
    /// </summary>
    public void TrackBookExperimentSendContinue()
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingExperimentSendContinue, EventObjectType.Button, EventAction.Click), 
            DefaultProperties,
            AnalyticsTrackerScope.All);
    }

    public void TrackInlinePromptClosed()
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingExperimentInlinePromptClose, EventObjectType.Button, EventAction.Click), 
            DefaultProperties,
            AnalyticsTrackerScope.All);
    }

    public void TrackBookExperimentLinkAdd()
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingExperimentLinkAdd, EventObjectType.Button, EventAction.Click), 
            DefaultProperties,
            AnalyticsTrackerScope.All);
    }

    public void TrackRemoveBookingLink(AppOrigin appOrigin)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingLinkRemove, EventObjectType.Button, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin),
            AnalyticsTrackerScope.All);
    }

    /// <summary>
    /// Records the page, appointment type and slot name current when the booking modal was closed.
    /// </summary>
    public void TrackClosedModal(AppOrigin appOrigin,
        string pageOrigin,
        Enum appointmentType,
        string slotName)
    {
        _Track(UserAnalyticsEvent.CreateForDesktop(EventObjectName.BookingModalClose, EventObjectType.Button, EventAction.Click),
            DefaultProperties
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.PageOrigin, pageOrigin)
                .AddProperty(Properties.AppointmentType, appointmentType)
                .AddProperty(Properties.SlotName, slotName),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// currentStep is recorded together with isSuccess, closingReason and the self-book type, all
    /// as passed.
    /// </summary>
    public void TrackSetupPopupClosed(bool isSuccess, Enum currentStep, Enum selfBookType, string closingReason)
    {
        _Track(Events.SetupPopupClosed.NameWithoutContext, 
            AnalyticsProperties.Empty
                .AddContextlessProperty("SelfBookType", selfBookType)
                .AddContextlessProperty("isSuccess", isSuccess)
                .AddContextlessProperty("currentStep", currentStep)
                .AddContextlessProperty("closingReason", closingReason));
    }

    /// <summary>
    /// processingDuration becomes a metric in milliseconds, so 250 ms records 250. previousStep and
    /// afterStep are sent exactly as given.
    /// </summary>
    public void TrackSetupPopupUserTriedToMoveStep(string buttonPressed,
        Enum previousStep,
        Enum afterStep,
        Enum selfBookType,
        TimeSpan processingDuration)
    {
        _Track(Events.SetupPopupUserTriedToMoveStep.NameWithoutContext, 
            AnalyticsProperties.Empty
                .AddMetric("processingDurationMs", processingDuration.TotalMilliseconds)
                .AddContextlessProperty("SelfBookType", selfBookType)
                .AddContextlessProperty("buttonPressed", buttonPressed)
                .AddContextlessProperty("previousStep", previousStep)
                .AddContextlessProperty("afterStep", afterStep));
    }


    /// <summary>
    /// slotTypesLoaded must be an initialised ImmutableArray, because both its Length and its
    /// ToCommaSeperated text are read. For example, three slot types give a count of 3 plus one
    /// string holding all three names.
    /// </summary>
    public void TrackSetupPopupSlotTypesLoaded(ImmutableArray<string> slotTypesLoaded, Enum selfBookType, TimeSpan processingDuration)
    {
        _Track(Events.SetupPopupSlotTypesLoaded.NameWithoutContext, AnalyticsProperties.Empty
            .AddMetric("processingDurationMs", processingDuration.TotalMilliseconds)
            .AddContextlessProperty("SelfBookType", selfBookType)
            .AddContextlessProperty("slotTypesLoadedCount", slotTypesLoaded.Length)
            .AddContextlessProperty("slotTypesLoaded", slotTypesLoaded.ToCommaSeperated()));
    }

    /// <summary>
    /// moveOldRequests and currentOpenRequestsCount are nullable and passed through unchanged. The
    /// other values are sent as given.
    /// </summary>
    public void TrackSetupPopupNewSlotTypeSaved(string previousSlotType, string newSlotType, bool? moveOldRequests, int? currentOpenRequestsCount, int appointmentsAvailableOnNewSlotType, Enum selfBookType)
    {
        _Track(Events.SetupPopupNewSlotTypeSaved.NameWithoutContext, AnalyticsProperties.Empty
            .AddContextlessProperty("SelfBookType", selfBookType)
            .AddContextlessProperty("previousSlotType", previousSlotType)
            .AddContextlessProperty("newSlotType", newSlotType)
            .AddContextlessProperty("moveOldRequests", moveOldRequests)
            .AddContextlessProperty("currentOpenRequestsCount", currentOpenRequestsCount)
            .AddContextlessProperty("appointmentsAvailableOnNewSlotType", appointmentsAvailableOnNewSlotType));
    }

    /// <summary>
    /// isSpecificClinicianEnabled is nullable and sent as "SpecificClinicianEnabled" unchanged.
    /// </summary>
    public void TrackAddSelfBookLinkResult(bool success, string chosenSlotType, Enum selfBookType, bool? isSpecificClinicianEnabled)
    {
        _Track(Events.AddSelfBookLinkResult.NameWithoutContext, AnalyticsProperties.Empty
            .AddContextlessProperty("SelfBookType", selfBookType)
            .AddContextlessProperty("ChosenSlotType", chosenSlotType)
            .AddContextlessProperty("Success", success)
            .AddContextlessProperty("SpecificClinicianEnabled", isSpecificClinicianEnabled));
    }

    /// <summary>
    /// UpdateType is derived from hasError: true gives AppointmentUpdateType.Error, and false, the
    /// default, gives Update. Every other property comes from _SelfBookCreateCommonProperties.
    /// </summary>
    public void TrackBookingAppointmentUpdated(int organisationId,
        string bookingId,
        string appointmentType,
        DateTimeOffset enrolmentTime,
        string slotName,
        string messageId,
        string batchId,
        string snomedCode,
        Guid? anonymousPatientId,
        bool isCrossOrg,
        string crossOrgNationalCode,
        bool hasError = false,
        string errorReason = "")
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BookingAppointment, EventAction.Update),
            _SelfBookCreateCommonProperties(organisationId,
                bookingId,
                appointmentType,
                enrolmentTime,
                slotName,
                messageId,
                batchId,
                snomedCode,
                anonymousPatientId,
                isCrossOrg,
                crossOrgNationalCode,
                hasError,
                errorReason)
                .AddProperty(Properties.UpdateType, hasError ? AppointmentUpdateType.Error : AppointmentUpdateType.Update),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// Same properties as the update event, but with the Create action and no UpdateType.
    /// </summary>
    public void TrackBookingAppointmentCreated(int organisationId,
        string bookingId,
        string appointmentType,
        DateTimeOffset enrolmentTime,
        string slotName,
        string messageId,
        string batchId,
        string snomedCode,
        Guid? anonymousPatientId,
        bool isCrossOrg,
        string crossOrgNationalCode,
        bool hasError = false,
        string errorReason = "")
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BookingAppointment, EventAction.Create),
            _SelfBookCreateCommonProperties(organisationId,
                bookingId,
                appointmentType,
                enrolmentTime,
                slotName,
                messageId,
                batchId,
                snomedCode,
                anonymousPatientId,
                isCrossOrg,
                crossOrgNationalCode,
                hasError,
                errorReason),
                AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// Here UpdateType is the caller's updateType and is not tied to hasError, so the two are
    /// recorded independently.
    /// </summary>
    public void TrackBookingInvitationUpdated(int organisationId,
        string bookingId,
        string appointmentType,
        DateTimeOffset enrolmentTime,
        string slotName,
        string messageId,
        string batchId,
        string snomedCode,
        Guid? anonymousPatientId,
        AppointmentUpdateType updateType,
        bool isCrossOrg,
        string crossOrgNationalCode,
        bool hasError = false,
        string errorReason = "")
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BookingInvitation, EventAction.Update),
                _SelfBookCreateCommonProperties(organisationId,
                bookingId,
                appointmentType,
                enrolmentTime,
                slotName,
                messageId,
                batchId,
                snomedCode,
                anonymousPatientId,
                isCrossOrg,
                crossOrgNationalCode,
                hasError,
                errorReason)
                    .AddProperty(Properties.UpdateType, updateType),
                AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// The next-day and next-working-day counts are nullable, while the week and month counts are
    /// always numbers. daysSinceLinkCreated is a double, so part days are kept. The user id is
    /// derived from the organisation id.
    /// </summary>
    public void TrackSelfBookFutureAppointmentAvailability(int organisationId,
        string slotTypes,
        double daysSinceLinkCreated,
        int? nextDayBookableTimePeriodsCount,
        int? nextWorkingDayBookableTimePeriodsCount,
        int nextWeekBookableTimePeriodsCount,
        int nextMonthBookableTimePeriodsCount)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BookingTimeList, EventObjectType.List, EventAction.Load),
            AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.Patient, EventUserLoggedInStatus.LoggedIn)
                .AddContextlessProperty(Properties.DaysSinceLinkCreated, daysSinceLinkCreated)
                .AddContextlessProperty(Properties.SlotTypes, slotTypes)
                .AddContextlessProperty(Properties.NextDayBookableTimePeriodsCount, nextDayBookableTimePeriodsCount)
                .AddContextlessProperty(Properties.NextWorkingDayBookableTimePeriodsCount, nextWorkingDayBookableTimePeriodsCount)
                .AddContextlessProperty(Properties.NextWeekBookableTimePeriodsCount, nextWeekBookableTimePeriodsCount)
                .AddContextlessProperty(Properties.NextMonthBookableTimePeriodsCount, nextMonthBookableTimePeriodsCount)
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId)),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// Builds the property set shared by booking appointment and invitation events. IsBatch is
    /// derived from batchId: a null batchId gives IsBatch false and no BatchId property, while any
    /// other value gives IsBatch true and adds it. MessageType is fixed to Sms and the enrolment
    /// time uses the "O" format. The user id comes from the organisation id, and anonymousPatientId
    /// may be null.
    /// </summary>
    private AnalyticsProperties _SelfBookCreateCommonProperties(int organisationId,
        string bookingId,
        string appointmentType,
        DateTimeOffset enrolmentTime,
        string slotName,
        string messageId,
        string batchId,
        string snomedCode,
        Guid? anonymousPatientId,
        bool isCrossOrg, 
        string crossOrgNationalCode,
        bool hasError = false,
        string errorReason = "")
    {
        return AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.Patient, EventUserLoggedInStatus.LoggedIn)
            .AddProperty(Properties.EnrolmentTimestampUtc, enrolmentTime.ToString("O"))
            .AddProperty(Properties.BookingId, bookingId)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.SlotName, slotName)
            .AddProperty(Properties.IsBatch, batchId is not null)
            .AddProperty(Properties.SnomedCode, snomedCode)
            .AddProperty(Properties.HasError, hasError)
            .AddProperty(Properties.ErrorReason, errorReason)
            .AddProperty(Properties.IsCrossOrganisation, isCrossOrg)
            .AddProperty(Properties.CrossOrganisationNationalCode, crossOrgNationalCode)
            .AddPropertyIfValueNotNull(Properties.BatchId, batchId)
            .AddProperty(Properties.MessageId, messageId)
            .AddProperty(Properties.MessageType, AnalyticPropertyValue.MessageType.Sms)
            .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId))
            .AddRudderStackUserOrganisationId(organisationId)
            .AddRudderStackAnonymousPatientId(anonymousPatientId);
    }
}
