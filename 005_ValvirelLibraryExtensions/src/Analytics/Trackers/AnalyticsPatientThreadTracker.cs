using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    /// <summary>
    /// Provides typed tracking hooks for analytics events relating to the Patient Thread
    /// </summary>
    public class AnalyticsPatientThreadTracker : AnalyticsPatientThreadTrackerBase
    {
        /// <summary>
        /// Create a tracker
        /// </summary>
        /// <param name="tracker">Should be a IAnalyticsAreaTracker with the EventCategory pre-set</param>
        public AnalyticsPatientThreadTracker(IAnalyticsTracker tracker) : base(tracker, "Patient Thread") { }

        /// <summary>
        /// User has been retrieved the initial patient thread progress summary.
        /// </summary>
        public IAnalyticsEventTimer TrackFetchedInitialSummary(IStopWatch stopWatch) =>
          _TrackTimed("Fetched", "Initial Summary", stopWatch);

        /// <summary>
        /// User has been retrieved the patient thread progress summaries for a given folder.
        /// </summary>
        public IAnalyticsEventTimer TrackFetchedFolderView(IStopWatch stopWatch) =>
            _TrackTimed("Fetched", "Folder View", stopWatch);

        /// <summary>
        /// User has been retrieved patient thread data to do with their conversations.
        /// </summary>
        public IAnalyticsEventTimer TrackFetchedPatientThread(IStopWatch stopWatch) =>
          _TrackTimed("Fetched", "Patient Thread", stopWatch);

        /// <summary>
        /// User has opened a patient thread conversation from the Messages column.
        /// </summary>
        /// <param name="stopWatch">The stopwatch for timing the full view render.</param>
        /// <returns>An instance of AnalyticsEventTimer</returns>
        public IAnalyticsEventTimer TrackFetchedEmailConversations(IStopWatch stopWatch) =>
            _TrackTimed("Fetched", "Email Conversations", stopWatch);

        /// <summary>
        /// User has opened a patient thread conversation from the Messages column.
        /// </summary>
        /// <param name="stopWatch">The stopwatch for timing the full conversation fetch.</param>
        /// <returns>An instance of AnalyticsEventTimer</returns>
        public IAnalyticsEventTimer TrackFetchedEmailConversation(IStopWatch stopWatch) =>
            _TrackTimed("Fetched", "Email Conversation", stopWatch);

        /// <summary>
        /// A ticket has been fetched.
        /// </summary>
        /// <param name="stopWatch">The stopwatch for timing the full ticket fetch.</param>
        /// <returns>An instance of AnalyticsEventTimer</returns>
        public IAnalyticsEventTimer TrackFetchedTicket(IStopWatch stopWatch) =>
            _TrackTimed("Fetched", "Ticket", stopWatch);

        /// <summary>
        /// User has clicked on toolbar button.
        /// </summary>
        public void TrackClickedToolbarButton(bool patientSelected, bool isLoggedIn, bool isRedesignedToolbar)
        {
            // One click produces two events. The toolbar option click, tagged "PatientInbox", is
            // sent first, followed by the category-level "Clicked Toolbar Button" event.
            _TrackToolbarOptionClick(patientSelected, isLoggedIn, isRedesignedToolbar, "PatientInbox");
            _Track("Clicked", "Toolbar Button");
        }

        /// <summary>
        /// User has clicked on patient thread news or updates announcement icon.
        /// </summary>
        public void TrackClickedNotification() =>
            _Track("Clicked", "Notification");

        /// <summary>
        /// User has clicked on 'X' to close the patient thread news or updates announcement icon.
        /// </summary>
        public void TrackExplicitlyClosedNotification() =>
            _Track("Explicitly Closed", "Notification");

        /// <summary>
        /// User has closed the patient thread news or updates announcement icon either by clicking the icon or by clicking on 'X' to close the message.
        /// </summary>
        public void TrackClosedNotification() =>
            _Track($"Closed (Clicked or Explicit Close)", "Notification");

        /// <summary>
        /// User has read a patient thread conversation (i.e. it is now marked as read)
        /// </summary>
        public void TrackReadConversation(string conversationId) =>
            _Track(Events.PatientThreadReadConversation, AnalyticsProperties.Empty.AddProperty("ConversationId", conversationId));

        /// <summary>
        /// The patient thread view has opened or re-opened.
        /// 
        /// The name it mainly historical. 
        /// 
        /// Customers would say: what opening? We're already here. 
        /// </summary>
        /// <param name="stopWatch">The full stop watch for timing this opening of the view.</param>
        /// <returns>An instance of AnalyticsEventTimer</returns>
        public IAnalyticsEventTimer TrackViewed(IStopWatch stopWatch) =>
          _TrackTimed("Viewed", "Patient Thread", stopWatch);

        /// <summary>
        /// User has clicked on a folder
        /// 
        /// </summary>
        public IAnalyticsTracker TrackClickedFolder(string folderType, bool isColleaguesFolder) =>
            _Track(Events.PatientThreadClickedFolder, AnalyticsProperties.Empty.AddProperty("FolderType", folderType).AddProperty("IsColleaguesFolder", isColleaguesFolder));

        /// <summary>
        /// Mirrors TrackClickedFolder, recording the subfolder type and whether it belongs to
        /// colleagues.
        /// </summary>
        public IAnalyticsTracker TrackClickedSubfolder(string subfolderType, bool isColleaguesFolder) =>
            _Track(Events.PatientThreadClickedSubfolder, AnalyticsProperties.Empty.AddProperty("SubfolderType", subfolderType).AddProperty("IsColleaguesFolder", isColleaguesFolder));

        /// <summary>
        /// User in patient thread has matched a patient to the inbox
        /// </summary>
        public void TrackSelectedPatient() =>
            _Track(Events.PatientThreadPatientSelected);

        /// <summary>
        /// User has clicked on ticket summary button
        /// </summary>
        public void TrackClickedTicketSummary(int notesUnreadCount) =>
            _Track("Clicked", "Thread", AnalyticsProperties.Empty.AddMetric("Notes Count (Unread)", notesUnreadCount));

        /// <summary>
        /// User in inbox has clicked on the change of conversation status from open to done or from done to open
        /// </summary>
        public void TrackClickedChangeOpenDone(
            bool isMarkingDone,
            string emrRole,
            double timeInViewMs,
            string conversationId,
            string type = null,
            string timeOpen = null,
            double? workDurationMs = null)
        {
            // The EMR role is sanitised before it is recorded. ConversationType and ConversationId
            // are added with AddProperty even when they are null, unlike the IfValueNotNull fields
            // used elsewhere.
            var properties = AnalyticsProperties.Empty
                .AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole))
                .AddProperty("ConversationType", type)
                .AddProperty("ConversationId", conversationId)
                .AddMetric("TimeInViewMs", timeInViewMs);

            // Only a Marked Done event carries TimeOpen and WorkDurationMs. Marked Open gets just
            // the shared properties built above.
            if (isMarkingDone)
            {
                properties = properties.AddProperty("TimeOpen", timeOpen);

                // workDurationMs is nullable, so this lifted comparison is false for null as well
                // as for zero or negative values. Only a positive duration is sent: 1500 adds
                // WorkDurationMs = 1500, while null or 0 adds nothing. Because of this check,
                // .Value cannot throw.
                if (workDurationMs > 0)
                    properties = properties.AddMetric("WorkDurationMs", workDurationMs.Value);

                // The done event includes the extra properties added in this branch.
                _Track(Events.PatientThreadMarkedDone, properties);
            }
            else
                _Track(Events.PatientThreadMarkedOpen, properties);
        }

        /// <summary>
        /// Shared property set for the conversation button events. It starts from the global
        /// properties and adds the conversation identity. Each optional field is added only when it
        /// has a value, so a missing count or flag is left out of the event rather than sent as
        /// null. Callers then chain their own event-specific properties onto the result.
        /// </summary>
        private AnalyticsProperties _ButtonClickInConversationBaseProperties(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
            => AnalyticsProperties.CreateWithGlobalProperties()
            .AddConversationIdentity(conversationIdentity)
            .AddPropertyIfValueNotNull(Properties.ConversationDescription, conversationDescription)
            .AddPropertyIfValueNotNull(Properties.ConversationRequestType, conversationRequestType)
            .AddPropertyIfValueNotNull(Properties.ConversationStartTimestampUTC, conversationStartedAt)
            .AddPropertyIfValueNotNull(Properties.CountItemsInConversation, countItemsInConversation)
            .AddPropertyIfValueNotNull(Properties.CountPatientMessageOutbound, countPatientMessageOutbound)
            .AddPropertyIfValueNotNull(Properties.CountPatientMessageInbound, countPatientMessageInbound)
            .AddPropertyIfValueNotNull(Properties.IsReceptionFlow, isReceptionFlow);

        /// <summary>
        /// User has clicked on done button
        /// </summary>
        public void TrackDoneButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool? hasEverBeenShared)
        {
            // HasEverBeenShared is added on top of the shared conversation properties only when it
            // is known.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.HasEverBeenShared, hasEverBeenShared);

            // The done click is recorded as a desktop Button Click event sent to all scopes.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationDone,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on add note button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the message. e.g. "theticketeditor","triagerequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request. e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        /// <param name="countUserTag">How many users did the note tag?</param>
        /// <param name="contentLength">How many characters were in the note</param>
        /// <param name="context">Which page of the app did the user add the note from, e.g. ConversationView, PatientAlertWindow</param>
        public void TrackNoteAddButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            int countUserTag,
            int contentLength,
            string context)
        {
            // CountUserTag and ContentLength are non-nullable, so they are always sent, with 0
            // when nothing was tagged or typed. Context is added only when it is given.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddProperty(Properties.CountUserTag, countUserTag)
                .AddProperty(Properties.ContentLength, contentLength)
                .AddPropertyIfValueNotNull(Properties.Context, context);

            // The note click is recorded as a Button Click event sent to all scopes.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationNoteAdd,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on Re-open button
        /// </summary>
        public void TrackReopenButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
        {
            // Only the shared conversation properties are sent.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow);

            // The re-open click carries only the shared conversation properties.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationReopen,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on add note button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the message. e.g. "theticketeditor","triagerequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request. e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' request</param>
        /// <param name="countUserTag">How many users did the note tag?</param>
        /// <param name="contentLength">How many characters were in the note</param>
        /// <param name="context">Which page of the app did the user add the note from, e.g. ConversationView, PatientAlertWindow</param>
        /// <param name="uiResponseTimeMs">How long did the UI take to respond, in milliseconds</param>
        /// <param name="hasError">Did the API throw an error</param>
        public void TrackNoteAddButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            int countUserTag,
            int contentLength,
            string context,
            double uiResponseTimeMs,
            bool hasError)
        {
            // The response event reuses the NoteAdd object with the Response action. It records UI
            // time and error state alongside the same note fields as the click.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddProperty(Properties.CountUserTag, countUserTag)
                .AddProperty(Properties.ContentLength, contentLength)
                .AddPropertyIfValueNotNull(Properties.Context, context)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs)
                .AddProperty(Properties.HasError, hasError);

            // The note response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationNoteAdd,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on done button
        /// </summary>
        public void TrackDoneButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            bool hasError,
            DateTimeOffset? conversationStartedAt,
            double uiResponseTimeMs,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool? hasEverBeenShared,
            int? timeSinceConversationStartedMins,
            AnalyticPropertyValue.AppOrigin appOrigin)
        {

            // Done responses add HasEverBeenShared and minutes since start only when supplied.
            // AppOrigin, HasError and UiResponseTimeMs are always sent.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.HasEverBeenShared, hasEverBeenShared)
                .AddPropertyIfValueNotNull(Properties.TimeSinceConversationStartedMins, timeSinceConversationStartedMins)
                .AddProperty(Properties.AppOrigin, appOrigin)
                .AddProperty(Properties.HasError, hasError)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs);

            // The done response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationDone,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on Re-open button
        /// </summary>
        public void TrackReopenButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            bool hasError,
            DateTimeOffset? conversationStartedAt,
            double uiResponseTimeMs,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            int? timeSinceConversationStartedMins,
            AnalyticPropertyValue.AppOrigin appOrigin)
        {
            // Re-open responses carry the same timing and error fields as Done responses, but
            // without HasEverBeenShared.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.TimeSinceConversationStartedMins, timeSinceConversationStartedMins)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs)
                .AddProperty(Properties.HasError, hasError)
                .AddProperty(Properties.AppOrigin, appOrigin);

            // The re-open response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationReopen,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked the X on the Done modal
        /// </summary>
        public void TrackUserCancelledDone(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            // The schema version, user type and login status are pinned here rather than taken
            // from the defaults. The event is recorded as a logged-in healthcare professional
            // under the 2023_03 schema.
            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                EventVersionSchemaVersionId.Version_1_2023_03,
                EventUserType.HealthcareProfessional,
                EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.AppOrigin, appOrigin);

            // The cancel is recorded as a click on the Done modal cancel object.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationDoneModalCancel,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has marked a conversation as urgent or non-urgent
        /// </summary>
        public void TrackClickedUrgentNonUrgent(bool isMarkingUrgent, string conversationId, string emrRole = null) =>
            _Track(
                 isMarkingUrgent ? Events.PatientThreadClickedMarkUrgent : Events.PatientThreadClickedMarkNonUrgent,
                 AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)).AddProperty("ConversationId", conversationId)
                 );

        /// <summary>
        /// User has clicked on urgent button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        public void TrackUrgentButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
        {
            // Only the shared conversation properties are sent.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow);

            // Urgent and non-urgent are separate object names rather than one object with a flag.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationUrgent,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked a non-urgent status button
        /// </summary>
        public void TrackNonUrgentButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
        {
            // Only the shared conversation properties are sent.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow);

            // The non-urgent click is recorded with the Click action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationNonUrgent,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked on urgent button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        /// <param name="hasError">Did an error occur while setting the message urgent status?</param>
        /// <param name="uiResponseTimeMs">Duration in ms that the UI waited before responding</param>
        public void TrackUrgentButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool hasError,
            double uiResponseTimeMs)
        {
            // The response event adds the error state and UI wait time to the shared conversation
            // properties.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddProperty(Properties.HasError, hasError)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs);

            // The urgent response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationUrgent,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked a non-urgent status button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        /// <param name="hasError">Did an error occur while setting the message non-urgent status?</param>
        /// <param name="uiResponseTimeMs">Duration in ms that the UI waited before responding</param>
        public void TrackNonUrgentButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            bool hasError,
            double uiResponseTimeMs)
        {
            // The error state and UI wait time are always sent.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddProperty(Properties.HasError, hasError)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs);

            // The non-urgent response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationNonUrgent,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Tracks when user clicked on assign button
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="withNote">Was a note supplied at the same time as assigning the conversation</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="assigneeType">Assignee type: ByUser, ByMostRecentTeam, ByFirstAvailableTeam, ByFirstUnreadTeam</param>
        /// <param name="assigneeUserId">Assigned clinican's Id</param>
        /// <param name="isAssignedToSelf">Whether conversation is being assigned to self</param>
        /// <param name="assigneeUserRole">Assigned user's role, e.g. nurse, doctor. Only present for users with roles</param>
        /// <param name="assigneeTeamType">Team type of the team assigned to e.g for HSClinicians - Administration, Doctor, Nurse, etc. For other clinicians - All. Only present for teams with type</param>
        /// <param name="assigneeTeamName">Assigned team's name if assigned to a team</param>
        /// <param name="assigneeTeamId">Assigned team's Id if assigned to a team</param>
        /// <param name="numberOfAssignments">How many users and/or teams the conversation was assigned to</param>
        /// <param name="noteLengthChars">Length of the supplied note</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        public void TrackAssignButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            bool withNote,
            DateTimeOffset? conversationStartedAt,
            string assigneeType,
            string assigneeUserId,
            bool? isAssignedToSelf,
            string assigneeUserRole,
            string assigneeTeamType,
            string assigneeTeamName,
            string assigneeTeamId,
            int? numberOfAssignments,
            int? noteLengthChars,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow)
        {
            // withNote is a non-nullable bool, so despite the IfValueNotNull call it is always
            // present. The assignee fields are added only when supplied, so a user assignment and
            // a team assignment produce different property sets.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.WithNote, withNote)
                .AddPropertyIfValueNotNull(Properties.AssigneeType, assigneeType)
                .AddPropertyIfValueNotNull(Properties.AssigneeUserId, assigneeUserId)
                .AddPropertyIfValueNotNull(Properties.AssigneeUserRole, assigneeUserRole)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamType, assigneeTeamType)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamName, assigneeTeamName)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamId, assigneeTeamId)
                .AddPropertyIfValueNotNull(Properties.NumberOfAssignments, numberOfAssignments)
                .AddPropertyIfValueNotNull(Properties.NoteLength, noteLengthChars)
                .AddPropertyIfValueNotNull(Properties.IsAssignedToSelf, isAssignedToSelf);

            // The assign click is recorded as a Button Click event.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAssign,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Tracks when assign button has been clicked
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="hasError">Did an error occur while assigning</param>
        /// <param name="errorReason">Reason reported by the API if an error occurred</param>
        /// <param name="withNote">Was a note supplied at the same time as assigning the conversation</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="assigneeType">Assignee type: ByUser, ByMostRecentTeam, ByFirstAvailableTeam, ByFirstUnreadTeam</param>
        /// <param name="assigneeUserId">Assigned clinican's Id</param>
        /// <param name="assigneeUserRole">Assigned user's role, e.g. nurse, doctor. Only present for users with roles</param>
        /// <param name="assigneeTeamType">Team type of the team assigned to e.g for HSClinicians - Administration, Doctor, Nurse, etc. For other clinicians - All. Only present for teams with type</param>
        /// <param name="assigneeTeamName">Assigned team's name if assigned to a team</param>
        /// <param name="assigneeTeamId">Assigned team's Id if assigned to a team</param>
        /// <param name="numberOfAssignments">How many users and/or teams the conversation was assigned to</param>
        /// <param name="noteLengthChars">Length of the supplied note</param>
        /// <param name="uiResponseTimeMs">Duration in ms that the UI waited before responding</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        public void TrackAssignButtonResponse(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            bool hasError,
            string errorReason,
            bool withNote,
            DateTimeOffset? conversationStartedAt,
            double uiResponseTimeMs,
            string assigneeType,
            string assigneeUserId,
            string assigneeUserRole,
            string assigneeTeamType,
            string assigneeTeamName,
            string assigneeTeamId,
            int? numberOfAssignments,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            int? noteLengthChars,
            int? countItemsInConversation,
            bool? isReceptionFlow)
        {
            // HasError and UiResponseTimeMs are always sent. ErrorReason appears only when the
            // caller passes a non-null reason, normally when hasError is true.
            var properties = _ButtonClickInConversationBaseProperties(conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.WithNote, withNote)
                .AddPropertyIfValueNotNull(Properties.AssigneeType, assigneeType)
                .AddPropertyIfValueNotNull(Properties.AssigneeUserId, assigneeUserId)
                .AddPropertyIfValueNotNull(Properties.AssigneeUserRole, assigneeUserRole)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamType, assigneeTeamType)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamName, assigneeTeamName)
                .AddPropertyIfValueNotNull(Properties.AssigneeTeamId, assigneeTeamId)
                .AddPropertyIfValueNotNull(Properties.NumberOfAssignments, numberOfAssignments)
                .AddPropertyIfValueNotNull(Properties.NoteLength, noteLengthChars)
                .AddProperty(Properties.HasError, hasError)
                .AddPropertyIfValueNotNull(Properties.ErrorReason, errorReason)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs);

            // The assign response is recorded with the Response action.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAssign,
                    EventObjectType.Button,
                    EventAction.Response),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User clicks the tick button in the add ticket label modal to confirm the outcome of a conversation
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        /// <param name="outcome">The value of the outcome: Completed, OtherOutcome</param>
        /// <param name="otherOutcomeDescription">The value entered for other outcome, if one was entered</param>
        public void TrackAddTicketLabelButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            string outcome,
            string otherOutcomeDescription)
        {
            // Outcome and the free-text description for any other outcome are added only when
            // present.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.Outcome, outcome)
                .AddPropertyIfValueNotNull(Properties.OtherOutcomeDescription, otherOutcomeDescription);

            // Confirming an outcome is recorded as OutcomeConfirm.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationOutcomeConfirm,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User clicks the tick button in the edit ticket label modal to confirm the outcome of an already outcome-labelled conversation
        /// </summary>
        /// <param name="conversationIdentity">Full identity of the conversation being interacted with.</param>
        /// <param name="conversationDescription">The intended purpose of the conversation. e.g. "theticketeditor","paperreceiptrequest","bookingrequest"</param>
        /// <param name="conversationRequestType">The specifc type of request, e.g. "firstmedicalconsultation". Only present for some customers</param>
        /// <param name="conversationStartedAt">Start time of the conversation. Only present for customers with timeline view.</param>
        /// <param name="countItemsInConversation">Number of items in the loaded conversation</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="isReceptionFlow">Whether the conversation is a 'reception-flow' conversation</param>
        /// <param name="outcome">The value of the outcome: Completed, OtherOutcome</param>
        /// <param name="otherOutcomeDescription">The value entered for other outcome, if one was entered</param>
        /// <param name="previousOutcome">The value of outcome before user made an edit: Completed, OtherOutcome</param>
        public void TrackEditTicketLabelButtonClick(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            string outcome,
            string otherOutcomeDescription,
            string previousOutcome)
        {
            // PreviousOutcome lets an edit be compared with the outcome it replaced. It is left
            // out when null.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.Outcome, outcome)
                .AddPropertyIfValueNotNull(Properties.OtherOutcomeDescription, otherOutcomeDescription)
                .AddPropertyIfValueNotNull(Properties.PreviousOutcome, previousOutcome);

            // Editing an outcome is recorded as OutcomeEdit.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationOutcomeEdit,
                    EventObjectType.Button,
                    EventAction.Click),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has successfully connected thread to existing/created/renamed contact in the inbox
        /// </summary>
        public void TrackMatchedPatientToTicket(string conversationId) =>
            _Track("Matched Patient To", "Ticket", AnalyticsProperties.Empty.AddProperty("ConversationId", conversationId));

        /// <summary>
        /// User has unmatched thread from an existing/created/renamed contact in the inbox
        /// </summary>
        public void TrackUnmatchedPatientFromTicket(string conversationId) =>
            _Track("Unmatch Patient From", "Ticket", AnalyticsProperties.Empty.AddProperty("ConversationId", conversationId));

        /// <summary>
        /// A conversation has been loaded (patient history listing loaded, not necessarily including individual message content).
        ///  a.k.a. Conversation Opened
        /// </summary>
        public void TrackConversationLoaded(
            ConversationIdentity conversationIdentity,
            string conversationDescription,
            string conversationRequestType,
            DateTimeOffset? conversationStartedAt,
            int? countItemsInConversation,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool? isReceptionFlow,
            double uiResponseTimeMs,
            bool? isDone)
        {
            // IsDone is sent only when it is known, while UiResponseTimeMs is always sent. The
            // event is a Page Load rather than a button click.
            var properties = _ButtonClickInConversationBaseProperties(
                conversationIdentity,
                conversationDescription,
                conversationRequestType,
                conversationStartedAt,
                countItemsInConversation,
                countPatientMessageOutbound,
                countPatientMessageInbound,
                isReceptionFlow)
                .AddPropertyIfValueNotNull(Properties.IsDone, isDone)
                .AddProperty(Properties.UiResponseTimeMs, uiResponseTimeMs);

            // Loading the conversation is recorded as a page load of PatientConversation.
            _Track(
                    UserAnalyticsEvent.CreateForDesktop(
                        EventObjectName.PatientConversation,
                        EventObjectType.Page,
                        EventAction.Load),
                    properties,
                    AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has clicked the Note button on the Patient Thread Organisms.SpeechBubble
        /// <param name="textLength">Length in chars of the note text</param>
        /// <param name="countPatientMessageOutbound">Number of messages sent to the patient in this conversation (self-completed replies excluded)</param>
        /// <param name="countPatientMessageInbound">Number of messages received from the patient in this conversation</param>
        /// <param name="itemsInThread">Number of items in the thread at the time Add has been clicked</param>
        /// </summary>
        public IAnalyticsTracker TrackAddedNoteWithAssignment(
            int textLength,
            int? itemsInThread,
            int? countPatientMessageOutbound,
            int? countPatientMessageInbound,
            bool assignedToUser,
            bool assignedToTeam,
            bool assignedToDefaultTeam,
            string assignedTeamType,
            bool assignedToVisitor,
            double? actionDurationMs,
            string conversationId,
            string defaultTeamName = null,
            string emrRole = null)
        {
            // ItemsInThread uses AddProperty, so a null count is still added. The two message
            // counts use IfValueNotNull and are left out when null.
            var properties =
              _AddAssignmentProperties(emrRole, assignedToUser, assignedToTeam, assignedToDefaultTeam, defaultTeamName, assignedTeamType, assignedToVisitor)
                  .AddProperty("LengthOfTextInNote", textLength)
                  .AddProperty("ItemsInThread", itemsInThread)
                  .AddPropertyIfValueNotNull(Properties.CountPatientMessageOutbound, countPatientMessageOutbound)
                  .AddPropertyIfValueNotNull(Properties.CountPatientMessageInbound, countPatientMessageInbound)
                  .AddProperty("ConversationId", conversationId);

            // The same rule as for Marked Done applies here. A null, zero or negative
            // actionDurationMs is left out, which keeps .Value on the next line from throwing on
            // null.
            if (actionDurationMs > 0)
                properties = properties.AddMetric("WorkDurationMs", actionDurationMs.Value);

            // The tracker is returned so callers can chain further calls.
            return _Track(Events.PatientThreadClickedAddNoteWithAssignment, properties);
        }

        /// <summary>
        /// User has clicked the Reply to patient button on the Patient Thread Organisms.SpeechBubble
        ///</summary>
        public IAnalyticsTracker TrackAddedReplyToPatient(string emrRole, double actionDurationMs, string conversationId)
        {
            // WorkDurationMs is always sent here, including 0, because there is no positive check
            // as there is for notes.
            var properties = AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)).AddProperty("ConversationId", conversationId).AddMetric("WorkDurationMs", actionDurationMs);

            // This is recorded under the legacy SendSms event name.
            return _Track(Events.PatientThreadClickedSendSms, properties);
        }

        /// <summary>
        /// User has successfully create conversation from the 'start a chat' toolbar button
        ///</summary>
        public void TrackCreatedConversation() =>
            _Track(Events.PracticeMessagingConversationCreated);

        /// <summary>
        /// Deprecated. Use version which consolidates save-to-record
        /// and send-to-patient avoiding duplication of parameters for
        /// n/a analyses.
        /// Tracks when user has clicked write patient record
        ///</summary>
        public IAnalyticsTracker TrackWriteToRecord(
            bool succeeded,
            string workflowKey,
            string context,
            int? attachmentCount,
            int? attachmentCountImage,
            int? attachmentSizeKb,
            bool? isSavedOnSend,
            ConversationIdentity conversationIdentity,
            string conversationLabel = null)
        {
            // The schema is pinned to Version_3_2023_0920, which differs from the default used by
            // the other desktop events. HasError is the inverse of succeeded, and
            // conversationLabel is reported as Outcome only when it is given.
            var properties = AnalyticsProperties
                .CreateWithGlobalProperties(
                    EventVersionSchemaVersionId.Version_3_2023_0920,
                    EventUserType.HealthcareProfessional,
                    EventUserLoggedInStatus.LoggedIn)
                .AddConversationIdentity(conversationIdentity)
                .AddProperty(Properties.ProductOrigin, context)
                .AddProperty(Properties.HasError, !succeeded)
                .AddProperty(Properties.WorkflowId, workflowKey)
                .AddPropertyIfValueNotNull(Properties.IsSavedOnSend, isSavedOnSend)
                .AddPropertyIfValueNotNull(Properties.Outcome, conversationLabel);

            // The three attachment figures are sent together or not at all. If any one of them is
            // null, none of them is added, so the event never carries a partial set such as a
            // count without a size.
            if (attachmentCount.HasValue && attachmentCountImage.HasValue && attachmentSizeKb.HasValue)
            {
                // All three attachment values are known to be non-null at this point.
                properties = properties
                    .AddProperty(Properties.CountAttachment, attachmentCount)
                    .AddProperty(Properties.CountAttachmentImage, attachmentCountImage)
                    .AddProperty(Properties.AttachmentSizeKb, attachmentSizeKb);
            }

            // Save to record is recorded as an Api Call, not a button click.
            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.SaveToRecord,
                    EventObjectType.Api,
                    EventAction.Call),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// In this overload the attachment figures are non-nullable ints, so they are always sent,
        /// with 0 when there are none. The conversation is identified only by
        /// clinicianConversationId, not by a ConversationIdentity. It records the same SaveToRecord
        /// / Api / Call event as the overload above.
        /// </summary>
        public IAnalyticsTracker TrackWriteToRecord(
            bool succeeded,
            string workflowKey,
            string context,
            int attachmentCount,
            int attachmentCountImage,
            int attachmentSizeKb,
            bool? isSavedOnSend,
            string clinicianConversationId)
        {
            // This starts from the base class DefaultProperties rather than
            // CreateWithGlobalProperties.
            var properties = DefaultProperties
                .AddProperty(Properties.ProductOrigin, context)
                .AddProperty(Properties.HasError, !succeeded)
                .AddProperty(Properties.ClinicianConversationId, clinicianConversationId)
                .AddProperty(Properties.WorkflowId, workflowKey)
                .AddProperty(Properties.CountAttachment, attachmentCount)
                .AddProperty(Properties.CountAttachmentImage, attachmentCountImage)
                .AddProperty(Properties.AttachmentSizeKb, attachmentSizeKb);

            // IsSavedOnSend is added only when the caller knows it. A null value leaves the
            // property absent instead of sending a false that was never decided.
            if (isSavedOnSend.HasValue)
                properties = properties.AddProperty(Properties.IsSavedOnSend, isSavedOnSend);

            // This records the same object, type and action as the other overload, so both can be
            // counted together.
            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.SaveToRecord,
                    EventObjectType.Api,
                    EventAction.Call),
                properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User has successfully changed assignees on an existing patient thread
        ///</summary>
        public IAnalyticsTracker TrackTicketAssignmentChanged(
           string emrRole,
           bool assignedToUser,
           bool assignedToTeam,
           bool assignedToDefaultTeam,
           string assignedTeamType,
           bool assignedToVisitor,
           string conversationId,
           string defaultTeamName = null)
        {
            // ConversationId is added on top of the shared assignment properties.
            var properties =
                    _AddAssignmentProperties(emrRole, assignedToUser, assignedToTeam, assignedToDefaultTeam, defaultTeamName, assignedTeamType, assignedToVisitor)
                    .AddProperty("ConversationId", conversationId);

            // Only successful assignment changes are expected to be recorded here.
            return _Track(Events.TicketAssignmentChanged, properties);
        }

        /// <summary>
        /// User has chosen: Send Patient Message option from the reply pane dropdown menu 
        ///</summary>
        public void TrackClickedConversationPaneReplyToPatient(ConversationIdentity conversationIdentity, string emrRole = null)
        {
            // One user action produces two events. The first is the legacy named event with the
            // sanitised EMR role. The second is the desktop PatientConversationAction click with
            // ActionSelected = "Reply" and the conversation identity. Only the first one carries
            // the EMR role.
            _Track(
                Events.PatientThreadClickedConversationPaneReplyToPatient,
                AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)));

            // Global properties are used here, unlike the Empty properties of the first event.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAction,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddProperty(Properties.ActionSelected, "Reply")
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }


        /// <summary>
        /// User has chosen: Add Note  option from the reply pane dropdown menu 
        ///</summary>
        public void TrackClickedConversationPaneAddNote(string emrRole = null) =>
            _Track(Events.PatientThreadClickedConversationPaneAddNote, AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)));

        /// <summary>
        /// User has chosen: Assign option from the reply pane dropdown menu 
        ///</summary>
        public void TrackClickedConversationPaneAssign(string emrRole = null) =>
            _Track(Events.PatientThreadClickedConversationPaneAssign, AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)));

        /// <summary>
        /// User has chosen: Refer to Pharmacy option from the reply pane dropdown menu 
        ///</summary>
        public void TrackClickedReferToPharmacyButton(ConversationIdentity conversationIdentity)
        {
            // This is recorded as the same PatientConversationAction object as Reply.
            // ActionSelected is the only field that tells the two actions apart.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAction,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddProperty(Properties.ActionSelected, "ReferToPharmacy")
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// User is clicking to register interest in Pharmacy experiment
        ///</summary>
        public void TrackPharmacyExperimentRegisterInterest()
        {
            // This is the only event in this tracker that uses AppInsightsOnly scope. Every other
            // desktop event here goes to all scopes.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PharmacyRegisterInterest,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(),
                AnalyticsTrackerScope.AppInsightsOnly);
        }

        /// <summary>
        /// User has toggled (collapsed or expanded) the Inbox folder section of Urgent/Other or Teams/Personal
        /// </summary>
        public void TrackClickedFolderSection(string section, bool isExpanderOpen)
        {
            // The section name is recorded as it is given, for example Urgent/Other or
            // Teams/Personal.
            var properties = AnalyticsProperties.Empty.AddProperty("Folder Section", section);

            // The bool picks between two separate events, Opened and Closed, instead of sending
            // one event with a flag.
            _Track(isExpanderOpen ? Events.PatientThreadFolderSectionOpened : Events.PatientThreadFolderSectionClosed, properties);
        }

        /// <summary>
        /// User has toggled (joined or left) a user group in the Patient Thread Manage Groups window
        /// </summary>
        public void TrackClickedTeamMembershipButton(string userGroup, bool isMember)
        {
            // The group name is recorded as it is given.
            var properties = AnalyticsProperties.Empty.AddProperty("User Group", userGroup);

            // Joining and leaving a team are recorded as separate events, chosen by isMember.
            _Track(isMember ? Events.PatientThreadJoinTeam : Events.PatientThreadLeaveTeam, properties);
        }

        /// <summary>
        /// User has toggled (set to become muted or to be unmuted) a user group in the Patient Thread Manage Groups window
        /// 
        /// A 'team' <=> user group.
        /// 
        ///  'on on' team notifications <=> unmuted.
        ///  
        ///  'off' team notifications <=> muted.
        /// </summary>
        public void TrackClickedTeamNotificationsToggle(string userGroup, bool isNotificationsOn)
        {
            // The group name is recorded as it is given.
            var properties = AnalyticsProperties.Empty.AddProperty("User Group", userGroup);

            // Notifications turned on and off are recorded as separate events, chosen by
            // isNotificationsOn.
            _Track(isNotificationsOn ? Events.PatientThreadTeamNotificationsOn : Events.PatientThreadTeamNotificationsOff, properties);
        }

        /// <summary>
        /// Records the SMS limits warning link. The role is sanitised, and the window the link was
        /// clicked in is recorded.
        /// </summary>
        public void TrackClickedSmsLimitsWarningLink(string emrRole, bool isInboxWindow)
        {
            // The window title is reduced to one of two fixed strings, "Inbox" or "Message
            // Patient".
            _Track(Events.PatientThreadClickedSmsLimitsWarningLink, AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole)).AddProperty("Window Title", isInboxWindow ? "Inbox" : "Message Patient"));
        }

        /// <summary>
        /// Builds the assignment properties shared by TrackAddedNoteWithAssignment and
        /// TrackTicketAssignmentChanged. The EMR role is passed through
        /// MedicalRecordRoles.SanitisePii before it is recorded.
        /// </summary>
        private static AnalyticsProperties _AddAssignmentProperties(string emrRole, bool assignedToUser, bool assignedToTeam, bool assignedToDefaultTeam, string defaultTeamName, string assignedTeamType, bool assignedToVisitor)
        {
            // IsAssignedToUser and IsAssignedToTeam are always present, even when both are false.
            var properties =
               AnalyticsProperties.Empty.AddProperty("EMRRole", MedicalRecordRoles.SanitisePii(emrRole))
                    .AddProperty("IsAssignedToUser", assignedToUser)
                    .AddProperty("IsAssignedToTeam", assignedToTeam);

            // Exactly one branch runs. A team assignment records IsAssignedToDefaultTeam and
            // TeamType, and anything else records IsAssignedToVisitor, so no event carries both
            // sets.
            if (assignedToTeam)
                properties = properties.AddProperty("IsAssignedToDefaultTeam", assignedToDefaultTeam).AddProperty(Properties.TeamType, assignedTeamType);
            else
                properties = properties.AddProperty(Properties.IsAssignedToVisitor, assignedToVisitor);

            // This check is separate from the team check above, so DefaultTeamName depends only on
            // assignedToDefaultTeam. defaultTeamName defaults to null in the public callers, so it
            // can be added with a null value.
            if (assignedToDefaultTeam)
                properties = properties.AddProperty("DefaultTeamName", defaultTeamName);

            // The caller chains further properties onto the returned set.
            return properties;
        }

        /// <summary>
        /// Records the hide-patient-data toggle.
        /// </summary>
        public void TrackClickedPrivacyButton(bool isEnabled)
        {
            // The new and old values are both derived from isEnabled.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.HidePatientData,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddProperty(Properties.NewValue, isEnabled)
                    .AddProperty(Properties.OldValue, !isEnabled),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the start of a triage request from the inbox.
        /// </summary>
        public void TrackClickedOpenPatientTriage()
        {
            // Only the global properties are sent.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxPatientTriageRequestStart,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Each of the patient match and unmatch methods records one desktop button click, with the
        /// global properties and the conversation identity.
        /// </summary>
        public void TrackPatientMatchConfirm(ConversationIdentity conversationIdentity)
        {
            // The confirm click carries only the global properties and the conversation identity.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchConfirm,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The cancel and confirm of the match modal are separate object names.
        /// </summary>
        public void TrackPatientMatchModalCancel(ConversationIdentity conversationIdentity)
        {
            // The modal cancel is recorded as a button click.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchModalCancel,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        public void TrackPatientMatchModalConfirm(ConversationIdentity conversationIdentity)
        {
            // The modal confirm is recorded separately from the plain match confirm click.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchModalConfirm,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The unmatch click, modal cancel and modal confirm are separate object names, so each
        /// step can be counted on its own.
        /// </summary>
        public void TrackPatientUnMatch(ConversationIdentity conversationIdentity)
        {
            // The unmatch click carries the conversation identity.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientUnMatch,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        public void TrackPatientUnMatchModalCancel(ConversationIdentity conversationIdentity)
        {
            // The unmatch modal cancel carries the conversation identity.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientUnMatchModalCancel,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        public void TrackPatientUnMatchModalConfirm(ConversationIdentity conversationIdentity)
        {
            // The unmatch modal confirm carries the conversation identity.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientUnMatchModalConfirm,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the start of changing an existing patient match.
        /// </summary>
        public void TrackPatientMatchChange(ConversationIdentity conversationIdentity)
        {
            // Global properties are added together with the conversation identity.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchChange,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the patient match search button click.
        /// </summary>
        public void TrackPatientMatchSearch(ConversationIdentity conversationIdentity)
        {
            // The conversation identity is taken from the caller.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchSearch,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }
        /// <summary>
        /// This records the same InboxConversationPatientMatchSearch click as
        /// TrackPatientMatchSearch.
        /// </summary>
        public void TrackClickedPatientMatchSearch(ConversationIdentity conversationIdentity)
        {
            // The same event object is recorded as in TrackPatientMatchSearch.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.InboxConversationPatientMatchSearch,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties()
                    .AddConversationIdentity(conversationIdentity),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the choice of a new organisation in the inbox switcher.
        /// </summary>
        public void TrackSelectedOrg(
            AnalyticPropertyValue.AppOrigin appOrigin,
            bool isCurrentOrgInPracticeGroup,
            bool isSelectedOrgInPracticeGroup,
            int? totalUnreadCount = null,
            int? selectedOrgUnreadCount = null)
        {
            // The two unread counts are optional and left out when null. The practice-group flags
            // are always sent.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientInboxOrganisationChange,
                    EventObjectType.MenuItem,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties()
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.IsCurrentOrgInPracticeGroup, isCurrentOrgInPracticeGroup)
                    .AddProperty(Properties.IsSelectedOrgInPracticeGroup, isSelectedOrgInPracticeGroup)
                    .AddPropertyIfValueNotNull(Properties.TotalUnreadCount, totalUnreadCount)
                    .AddPropertyIfValueNotNull(Properties.SelectedOrgUnreadCount, selectedOrgUnreadCount),
                AnalyticsTrackerScope.All);
        }

        public void TrackSelectedOrgDropdown(
            AnalyticPropertyValue.AppOrigin appOrigin,
            bool isOpening)
        {
            // This uses the same object name as TrackSelectedOrg. Button here and MenuItem there
            // tell the dropdown toggle apart from the organisation choice. IsOpening records which
            // direction the toggle went.
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientInboxOrganisationChange,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties()
                    .AddProperty(Properties.AppOrigin, appOrigin)
                    .AddProperty(Properties.IsOpening, isOpening),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the click on the attachment preview link, with only the global properties.
        /// </summary>
        public void TrackClickedPreviewAttachment()
        {
            // The preview is recorded as a Link type rather than a Button.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAttachmentPreview,
                    EventObjectType.Link,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// timeToRenderMs and webView2Version are always sent. Callers pass them when the view
        /// finishes rendering.
        /// </summary>
        public void TrackWebViewRendered(
            string webViewName,
            string webView2Version,
            double timeToRenderMs)
        {
            // The web view name is recorded under the AppOrigin property. This reuses the
            // AttachmentPreview object name, and the Page / View pair is what separates it from
            // the preview link click.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAttachmentPreview,
                    EventObjectType.Page,
                    EventAction.View),
                AnalyticsProperties.CreateWithGlobalProperties()
                .AddProperty(Properties.AppOrigin, webViewName)
                .AddProperty(Properties.TimeToRenderMs, timeToRenderMs)
                .AddProperty(Properties.WebView2Version, webView2Version),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the button that opens an attachment outside the preview.
        /// </summary>
        public void TrackClickedOpenAttachementInNewWindow()
        {
            // Only the global properties are sent.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationAttachmentExternalOpen,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Records the create-conversation button click, tagged with the app origin.
        /// </summary>
        public void TrackClickedPatientConversationCreate(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            // The app origin is always sent.
            _Track(UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientConversationCreate,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties()
                    .AddProperty(Properties.AppOrigin, appOrigin),
                AnalyticsTrackerScope.All);
        }
    }
}
