/*
 * Records analytics events about appointment reminders and about patient actions on appointments.
 * Each event goes through the inherited _Track method, using the wrapped tracker and the fixed
 * context string given to the base constructor. Events come in two shapes. Reminder lifecycle and
 * patient steps pass a bare event name with properties started from AnalyticsProperties.Empty and
 * literal keys. Create and update events pass a server UserAnalyticsEvent, properties started from
 * CreateWithGlobalProperties, RudderStack user and organisation ids, and
 * AnalyticsTrackerScope.All. The class keeps no state of its own, so its methods can be called in
 * any order.
 */
using static Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;
using static Valvirel.Library.Extensions.Analytics.Events;
using System;

namespace Valvirel.Library.Extensions.Analytics;

public class AppointmentRemindersTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>
    /// Every event from this tracker is sent through the given tracker, with "AppointmentReminder"
    /// as the context handed to the base class.
    /// </summary>
    public AppointmentRemindersTracker(IAnalyticsTracker tracker) : base(tracker, "AppointmentReminder")
    {
    }

    /// <summary>
    /// Property keys here are literal strings, and both times are added as DateTimeOffset values
    /// rather than as the "O" strings the schema events below use. The organisation id is attached
    /// last, on the result of the bracketed chain.
    /// </summary>
    public void TrackAppointmentReminderSuccessfullyQueued(int organisationId,
        long appointmentId,
        DateTimeOffset appointmentReminderTime,
        DateTimeOffset appointmentTime)
    {
        _Track(Events.AppointmentReminderQueued.NameWithoutContext, (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)
                .AddProperty("Send Time", appointmentReminderTime)
                .AddProperty("AppointmentTime", appointmentTime))
            .AddAppInsightsOrganisationId(organisationId));
    }

    public void TrackCreateMessage(int organisationId,
        long appointmentId,
        int appointmentReminderId,
        DateTimeOffset sendTimestampUTC,
        DateTimeOffset appointmentTimestampUTC)
    {
        // The event is marked NotLoggedIn, so the RudderStack user id is the value
        // AnalyticsHelpers.ToStableOrganisationGuid derives from the organisation id.
        // IsAutomaticallyFired is always true here, and both timestamps use the round-trip "O"
        // format, which keeps the offset in the text.
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.AppointmentReminderMessage, EventAction.Create),
            AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.NotLoggedIn)
                .AddProperty(Properties.IsAutomaticallyFired, true)
                .AddProperty(Properties.AppointmentId, appointmentId)
                .AddProperty(Properties.AppointmentReminderId, appointmentReminderId)
                .AddProperty(Properties.SendTimestampUTC, sendTimestampUTC.ToString("O"))
                .AddProperty(Properties.AppointmentTimestampUTC, appointmentTimestampUTC.ToString("O"))
                .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId))
                .AddRudderStackUserOrganisationId(organisationId),
            AnalyticsTrackerScope.All);
    }

    public void TrackCreate(
        int organisationId,
        string applicationUserId,
        int appointmentReminderId,
        bool isPostAppointmentEnabled,
        bool isWeekBeforeEnabled,
        bool isThreeWorkingDaysBeforeEnabled,
        bool withCustomMessageBody,
        int countSlotTypes,
        int countSiteNames)
    {
        // Unlike the message event, this one is marked LoggedIn and uses the caller's
        // applicationUserId as the RudderStack user id, with the organisation id sent separately.
        // The three timing booleans and the two counts are sent exactly as given.
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.AppointmentReminder, EventAction.Create),
            AnalyticsProperties.CreateWithGlobalProperties(4, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AppointmentReminderId, appointmentReminderId)
                .AddProperty(Properties.CountSlotType, countSlotTypes)
                .AddProperty(Properties.CountSiteName, countSiteNames)
                .AddProperty(Properties.IsPostAppointmentEnabled, isPostAppointmentEnabled)
                .AddProperty(Properties.WithCustomMessageBody, withCustomMessageBody)
                .AddProperty(Properties.IsWeekBeforeEnabled, isWeekBeforeEnabled)
                .AddProperty(Properties.IsThreeWorkingDaysBeforeEnabled, isThreeWorkingDaysBeforeEnabled)
                .AddRudderStackUserId(applicationUserId)
                .AddRudderStackUserOrganisationId(organisationId),
            AnalyticsTrackerScope.All);
    }

    /// <summary>
    /// Only the appointment id and the organisation id are recorded; no failure reason is carried.
    /// </summary>
    public void TrackAppointmentReminderFailed(int organisationId, long appointmentId)
    {
        _Track(Events.AppointmentReminderFailed.NameWithoutContext, 
            (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId))
                .AddAppInsightsOrganisationId(organisationId));
    }

    public void TrackAppointmentReminderSuccessfullyCancelled(int organisationId, long appointmentId, string appointmentItemType)
    {
        _Track(Events.AppointmentReminderCancelled.NameWithoutContext, 
            (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)
                .AddProperty("AppointmentItemType", appointmentItemType))
                .AddAppInsightsOrganisationId(organisationId));
    }
    
    /// <summary>
    /// These patient-side events carry the appointment id and their results, with no organisation
    /// id attached.
    /// </summary>
    public void TrackAppointmentPatientOpenedLink(long appointmentId)
    {
        _Track(Events.AppointmentPatientOpenedAppointmentLink.NameWithoutContext, 
            (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)));
    }

    /// <summary>
    /// success and isLocked are sent under the keys "Successful" and "InviteLocked".
    /// </summary>
    public void TrackAppointmentPatientEnteredDateOfBirth(long appointmentId, bool success, bool isLocked)
    {
        _Track(Events.AppointmentReminderPatientDateOfBirth.NameWithoutContext,
            (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)
                .AddProperty("Successful", success)
                .AddProperty("InviteLocked", isLocked)));
    }
    
    public void TrackAppointmentPatientCancelled(long appointmentId)
    {
        _Track(Events.AppointmentPatientCancelled.NameWithoutContext,
            (AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)));
    }

    /// <summary>
    /// The event is marked with the Patient user type, while the user id still comes from the
    /// organisation id. A null patientId is passed to AddRudderStackAnonymousPatientId unchanged.
    /// </summary>
    public void TrackAppointmentUpdated(
        int organisationId,
        long appointmentId,
        AppointmentUpdateType updateType,
        DateTimeOffset appointmentTimestampUTC,
        Guid? patientId)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Appointment, EventAction.Update),
            AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.Patient, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AppointmentTimestampUTC, appointmentTimestampUTC.ToString("O"))
                .AddProperty(Properties.UpdateType, updateType)
                .AddProperty(Properties.AppointmentId, appointmentId)
                .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId))
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackAnonymousPatientId(patientId),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// Parameter order differs from TrackAppointmentUpdated: updateType comes before the timestamp
    /// and appointmentId after it, so callers moving between the two must reorder arguments. This
    /// method also attaches the ConversationIdentity and passes 2 rather than 3 to
    /// CreateWithGlobalProperties.
    /// </summary>
    public void TrackAppointmentUpdatedTemp(
        int organisationId,
        AppointmentUpdateType updateType,
        DateTimeOffset appointmentTimestampUTC,
        long appointmentId,
        Guid? patientId,
        ConversationIdentity conversationIdentity)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.TempAppointment, EventAction.Update),
            AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.Patient, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AppointmentTimestampUTC, appointmentTimestampUTC.ToString("O"))
                .AddProperty(Properties.AppointmentId, appointmentId)
                .AddProperty(Properties.UpdateType, updateType)
                .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(organisationId))
                .AddRudderStackUserOrganisationId(organisationId)
                .AddRudderStackAnonymousPatientId(patientId)
                .AddConversationIdentity(conversationIdentity),
            AnalyticsTrackerScope.All
        );
    }

    /// <summary>
    /// Records one attempt to cancel in the EMR together with its outcome. The request creation
    /// time and the appointment start are passed as DateTimeOffset values, and no organisation id
    /// is attached.
    /// </summary>
    public void TrackAppointmentAttemptCancelledInEMR(long appointmentId, bool success, DateTimeOffset cancellationRequestCreatedAt, DateTimeOffset appointmentStartTime)
    {
        _Track(Events.AppointmentAttemptCancelledInEMR.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddProperty("AppointmentId", appointmentId)
                .AddProperty("IsSuccess", success)
                .AddProperty("CancellationRequestCreatedAt", cancellationRequestCreatedAt)
                .AddProperty("AppointmentStartTime", appointmentStartTime)
        );
    }
}
