/*
 * Tracks actions on the message compose screen: scheduling, adding and removing messages, contact
 * options, assignee selection and the save-to-record toggle. Many methods send two events in a
 * fixed order. First comes a legacy event named by an Events entry's NameWithoutContext, with
 * string-keyed properties. Then comes a desktop UserAnalyticsEvent with global properties and
 * typed keys, and the method returns the tracker from that second call. The schedule and
 * message-list methods add TemplateName only when a preset template is in use and its name is
 * non-null.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    /// <summary>
    /// Passes "Compose" as the context to the patient-thread base class along with the wrapped
    /// tracker.
    /// </summary>
    public class AnalyticsComposeTracker : AnalyticsPatientThreadTrackerBase
    {
        public AnalyticsComposeTracker(IAnalyticsTracker tracker) : base(tracker, "Compose") { }

        /// <summary>
        /// Legacy only; the reasons string goes under the key "Reasons For Error", spaces included.
        /// </summary>
        public IAnalyticsTracker TrackSendButtonDisabled(string reasonsForError) =>
               _Track(Events.ComposeSendButtonDisabled.NameWithoutContext, AnalyticsProperties.Empty
                   .AddProperty("Reasons For Error", reasonsForError));

        public IAnalyticsTracker TrackConfirmedCustomDateAndTime() =>
           _Track(Events.ComposeScheduledCustomDateTime.NameWithoutContext);

        /// <summary>
        /// Marked Obsolete, so callers are warned when they use it, but it still sends the legacy
        /// drop-down event.
        /// </summary>
        [Obsolete]
        public IAnalyticsTracker TrackOpenedScheduleOptions() =>
            _Track(Events.ComposeOpenedScheduleDropDown.NameWithoutContext);

        /// <summary>
        /// Sends the legacy option "Now", then a menu-item click on PatientMessageSchedule with
        /// ScheduleType Now and the message index. TemplateName is attached only when
        /// isPresetTemplate is true and selectedTemplateName is non-null. So true with a null name
        /// adds none, and false with a name also adds none.
        /// </summary>
        public IAnalyticsTracker TrackClickedNowScheduleMenuOption(bool isPresetTemplate, string selectedTemplateName, int indexMessage)
        {
            _Track(Events.ComposeClickedScheduleDropDownOption.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("Option", "Now"));

            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                   2,
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(
                                   Properties.ScheduleType,
                                   AnalyticPropertyValue.ScheduleType.Now)
                               .AddProperty(Properties.IndexMessage, indexMessage);

            var isPresetTemplateSelected = isPresetTemplate && selectedTemplateName != null;

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageSchedule,
                    EventObjectType.MenuItem,
                    EventAction.Click),
                isPresetTemplateSelected
                    ? properties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The legacy event always records "Tomorrow at 8am". The new event records ScheduleType
        /// Custom and the caller's scheduledDate in "O" format, which keeps its offset. The
        /// template name follows the same preset-and-non-null rule.
        /// </summary>
        public IAnalyticsTracker TrackSmartDelayScheduleMenuOption(
            DateTimeOffset scheduledDate,
            bool isPresetTemplate,
            string selectedTemplateName,
            int indexMessage)
        {
            _Track(
                Events.ComposeClickedScheduleDropDownOption.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Option", "Tomorrow at 8am"));

            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                   2,
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(
                                   Properties.ScheduleType,
                                   AnalyticPropertyValue.ScheduleType.Custom)
                               .AddProperty(Properties.ScheduledTimestampUTC, scheduledDate.ToString("O"))
                               .AddProperty(Properties.IndexMessage, indexMessage);

            var isPresetTemplateSelected = isPresetTemplate && selectedTemplateName != null;

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageSchedule,
                    EventObjectType.MenuItem,
                    EventAction.Click),
                isPresetTemplateSelected
                    ? properties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Only the legacy option event is sent; the structured custom schedule event comes from
        /// TrackCustomScheduleMessageButtonClick instead.
        /// </summary>
        public IAnalyticsTracker TrackCustomScheduleMenuOption() =>
            _Track(
                Events.ComposeClickedScheduleDropDownOption.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Option", "Custom date and time"));

        /// <summary>
        /// No legacy event is sent. The properties match the menu-option variants, but the object
        /// type is Button instead of MenuItem.
        /// </summary>
        public IAnalyticsTracker TrackCustomScheduleMessageButtonClick(
            DateTimeOffset scheduledDate,
            bool isPresetTemplate,
            string selectedTemplateName,
            int indexMessage)
        {
            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                   2,
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.ScheduledTimestampUTC, scheduledDate.ToString("O"))
                               .AddProperty(Properties.ScheduleType, AnalyticPropertyValue.ScheduleType.Custom)
                               .AddProperty(Properties.IndexMessage, indexMessage);

            var isPresetTemplateSelected = isPresetTemplate && selectedTemplateName != null; 

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageSchedule,
                    EventObjectType.Button,
                    EventAction.Click
                    ),
                isPresetTemplateSelected
                    ? properties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The string messageNumber appears twice: as MessageNumber in the legacy event and as
        /// CountMessage in the new one, with indexMessage as IndexMessage. IsPresetTemplate is
        /// always added, while TemplateName follows the preset-and-non-null rule.
        /// </summary>
        public IAnalyticsTracker TrackClickedAddMessage(string messageNumber, bool isPresetTemplate, string templateName, int indexMessage)
        {
            _Track(Events.ComposeClickedAddMessageButton.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("MessageNumber", messageNumber));

            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                   1,
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CountMessage, messageNumber)
                               .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                               .AddProperty(Properties.IndexMessage, indexMessage);

            var isPresetTemplateSelected = isPresetTemplate && templateName != null;

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageAdd,
                    EventObjectType.Button,
                    EventAction.Click),
                isPresetTemplateSelected
                    ? properties.AddProperty(Properties.TemplateName, templateName)
                    : properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Here messageNumber goes to IndexMessage and totalMessageCount goes to CountMessage, the
        /// other way round from TrackClickedAddMessage. The legacy event still records
        /// MessageNumber.
        /// </summary>
        public IAnalyticsTracker TrackClickedRemoveMessage(
            string messageNumber, 
            bool isPresetTemplate, 
            string selectedTemplateName, 
            int totalMessageCount)
        {
            _Track(Events.ComposeClickedRemoveMessageButton.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("MessageNumber", messageNumber));

            var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                   2,
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                                .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                                .AddProperty(Properties.IndexMessage, messageNumber)
                                .AddProperty(Properties.CountMessage, totalMessageCount);

            var isPresetTemplateSelected = isPresetTemplate && selectedTemplateName != null;

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageRemove,
                    EventObjectType.Button,
                    EventAction.Click),
                isPresetTemplateSelected
                    ? properties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : properties,
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Sends the legacy drop-down click, then a Tab click on PatientMessageContactOption that
        /// carries only global properties.
        /// </summary>
        public IAnalyticsTracker TrackClickedContactDropdown()
        {
            _Track(Events.ComposeClickedContactDropDown.NameWithoutContext);

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageContactOption,
                    EventObjectType.Tab,
                    EventAction.Click),
                AnalyticsProperties
                   .CreateWithGlobalProperties(
                       2,
                       EventUserType.HealthcareProfessional,
                       EventUserLoggedInStatus.LoggedIn),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Marked Obsolete; records the option under the legacy key "Contact Type".
        /// </summary>
        [Obsolete]
        public IAnalyticsTracker TrackSelectedContactOptionOld(string optionType) =>
            _Track(Events.ComposeClickedContactOption.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("Contact Type", optionType));

        /// <summary>
        /// New event only; the contact option name and the app origin value are both added.
        /// </summary>
        public IAnalyticsTracker TrackSelectedContactOption(string optionName, AnalyticPropertyValue.AppOrigin origin) =>
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.PatientMessageContactOption,
                    EventObjectType.MenuItem,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        2,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ContactType, optionName)
                    .AddProperty(Properties.AppOrigin, origin),
                AnalyticsTrackerScope.All);

        /// <summary>
        /// Marked Obsolete; sends the legacy selection event, then a MenuItem click on
        /// AssigneeSelect.
        /// </summary>
        [Obsolete]
        public IAnalyticsTracker TrackSelectedAssignee()
        {
            _Track(Events.ComposeSelectedAssignee.NameWithoutContext);

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.AssigneeSelect,
                    EventObjectType.MenuItem,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Marked Obsolete; uses the same AssigneeSelect object name as selection, but with object
        /// type Button.
        /// </summary>
        [Obsolete]
        public IAnalyticsTracker TrackOpenedAssigneeSelector()
        {
            _Track(Events.ComposeOpenedAssigneeSelector.NameWithoutContext);

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.AssigneeSelect,
                    EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// The legacy call reuses the ComposeOpenedAssigneeSelector entry and stores the flag under
        /// "Should save to record". The new event's object name is chosen by the flag, so true
        /// gives PatientRecordToggleOn and false gives PatientRecordToggleOff, with action Select
        /// on an Option.
        /// </summary>
        public IAnalyticsTracker TrackToggleSaveToRecordCheckBox(bool doesSaveToRecord)
        {
            _Track(Events.ComposeOpenedAssigneeSelector.NameWithoutContext, AnalyticsProperties
                .Empty
                .AddProperty("Should save to record", doesSaveToRecord));

            return _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    doesSaveToRecord ? EventObjectName.PatientRecordToggleOn : EventObjectName.PatientRecordToggleOff,
                    EventObjectType.Option,
                    EventAction.Select),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn),
                AnalyticsTrackerScope.All);
        }

        /// <summary>
        /// Marked Obsolete; legacy only, sent through the entry's NameWithoutContext.
        /// </summary>
        [Obsolete]
        public IAnalyticsTracker TrackClickedOpenScheduledMessagesInWeb() =>
            _Track(Events.ComposeOpenWebScehduledMessages.NameWithoutContext);
    }
}
