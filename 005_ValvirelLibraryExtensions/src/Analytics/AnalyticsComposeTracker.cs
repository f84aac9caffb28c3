/*
 * Records compose-screen interactions for analytics by building property sets and passing them to
 * the inherited _Track overloads. Most interactions are reported twice. First comes a legacy named
 * event with free-text properties, whose returned tracker is ignored. Then comes a structured
 * desktop UserAnalyticsEvent with global properties, whose tracker is returned. The template name
 * goes only on the structured event, and only when the template is preset and the name is
 * non-null. The class has no fields of its own, so every event is built from the method's
 * arguments alone.
 */
using System;
using Valvirel.Library.Extensions.Analytics.Casting;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsComposeTracker : AnalyticsPatientThreadTrackerBase
    {
        /// <summary>
        /// The wrapped tracker and the "Compose" string go to the base constructor, and every
        /// _Track call below goes through that base.
        /// </summary>
        public AnalyticsComposeTracker(IAnalyticsTracker tracker) : base(tracker, "Compose")
        {
        }

        public IAnalyticsTracker TrackSendButtonDisabled(string reasonsForError)
        {
            // Only a legacy event is sent here. All reasons have to arrive already combined in
            // this one string, which is stored unchanged under "Reasons For Error".
            return this._Track(Events.ComposeSendButtonDisabled.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Reasons For Error", reasonsForError));
        }

        /// <summary>
        /// This method and TrackOpenedScheduleOptions each send only a legacy event with no
        /// properties; neither has a structured counterpart.
        /// </summary>
        public IAnalyticsTracker TrackConfirmedCustomDateAndTime()
        {
            return base._Track(Events.ComposeScheduledCustomDateTime.NameWithoutContext);
        }

        public IAnalyticsTracker TrackOpenedScheduleOptions()
        {
            return base._Track(Events.ComposeOpenedScheduleDropDown.NameWithoutContext);
        }

        public IAnalyticsTracker TrackClickedNowScheduleMenuOption(bool isPresetTemplate, string selectedTemplateName, int indexMessage)
        {
            // The legacy option event is sent first and its returned tracker is dropped, so
            // callers only ever receive the tracker from the structured event below.
            _Track(Events.ComposeClickedScheduleDropDownOption.NameWithoutContext, AnalyticsProperties.Empty.AddProperty("Option", "Now"));

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageSchedule, EventObjectType.MenuItem, EventAction.Click);

            // The leading argument is 2 for the schedule events, 1 for the add-message, assignee
            // and save-to-record events, and 5 in the SMS send event, and it is passed unchanged.
            // This option adds no ScheduledTimestampUTC, unlike the two scheduled variants below.
            AnalyticsProperties userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.ScheduleType, AnalyticPropertyValue.ScheduleType.Now)
                .AddProperty(Properties.IndexMessage, indexMessage);

            // Example: isPresetTemplate true with the name "Flu" adds TemplateName "Flu".
            // isPresetTemplate false with any name, or true with a null name, passes the
            // properties on without TemplateName.
            var containTemplateProperties = isPresetTemplate && selectedTemplateName != null;

            return _Track(userAnalyticsEvent, containTemplateProperties
                ? userAnalyticsProperties.AddProperty(Properties.TemplateName, selectedTemplateName)
                : userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackSmartDelayScheduleMenuOption(
            DateTimeOffset scheduledDate, bool isPresetTemplate, string selectedTemplateName, int indexMessage)
        {
            // The legacy stream labels this option "Tomorrow at 8am", while the structured event
            // records ScheduleType.Custom plus the concrete timestamp, so the two streams describe
            // it differently.
            _Track(Events.ComposeClickedScheduleDropDownOption.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Option", "Tomorrow at 8am"));

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageSchedule, EventObjectType.MenuItem, EventAction.Click);

            AnalyticsProperties userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.ScheduleType, AnalyticPropertyValue.ScheduleType.Custom)
                .AddProperty(Properties.ScheduledTimestampUTC, scheduledDate.ToString("O"))
                .AddProperty(Properties.IndexMessage, indexMessage);

            var containTemplateProperties = isPresetTemplate && selectedTemplateName != null;

            return _Track(userAnalyticsEvent, containTemplateProperties
                ? userAnalyticsProperties.AddProperty(Properties.TemplateName, selectedTemplateName)
                : userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackCustomScheduleMenuOption()
        {
            // Only the legacy option event is sent. The structured event for custom scheduling,
            // with the chosen time, comes from TrackCustomScheduleMessageButtonClick.
            return _Track(Events.ComposeClickedScheduleDropDownOption.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Option", "Custom date and time"));
        }

        public IAnalyticsTracker TrackCustomScheduleMessageButtonClick(
            DateTimeOffset scheduledDate, bool isPresetTemplate, string selectedTemplateName, int indexMessage)
        {
            // No legacy event is sent here. EventObjectType.Button is what separates this event
            // from the menu-item schedule events above, which share PatientMessageSchedule.
            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageSchedule, EventObjectType.Button, EventAction.Click);

            AnalyticsProperties userAnalyticsProperties =
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ScheduledTimestampUTC, scheduledDate.ToString("O"))
                    .AddProperty(Properties.ScheduleType, AnalyticPropertyValue.ScheduleType.Custom)
                    .AddProperty(Properties.IndexMessage, indexMessage);

            var containsTemplateProperties = isPresetTemplate && selectedTemplateName != null;

            return _Track(
                userAnalyticsEvent,
                containsTemplateProperties
                    ? userAnalyticsProperties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackClickedAddMessage(string messageNumber, bool isPresetTemplate, string templateName, int indexMessage)
        {
            // messageNumber is a string and goes unchanged into both the legacy "MessageNumber"
            // property and the structured CountMessage property.
            _Track(Events.ComposeClickedAddMessageButton.NameWithoutContext, 
                AnalyticsProperties.Empty.AddProperty("MessageNumber", messageNumber));

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageAdd, EventObjectType.Button, EventAction.Click);

            // IsPresetTemplate is recorded whatever its value, while TemplateName is added below
            // only for a preset template with a non-null name.
            AnalyticsProperties userAnalyticsProperties =
                AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.CountMessage, messageNumber)
                    .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                    .AddProperty(Properties.IndexMessage, indexMessage);

            var containTemplateProperties = isPresetTemplate && templateName != null;

            return _Track(userAnalyticsEvent, containTemplateProperties
                ? userAnalyticsProperties.AddProperty(Properties.TemplateName, templateName)
                : userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackClickedRemoveMessage(string messageNumber, bool isPresetTemplate, string selectedTemplateName, int totalMessageCount)
        {
            _Track(Events.ComposeClickedRemoveMessageButton.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("MessageNumber", messageNumber));

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageRemove, EventObjectType.Button, EventAction.Click);

            // Unlike TrackClickedAddMessage, here messageNumber goes under IndexMessage and
            // totalMessageCount goes under CountMessage.
            AnalyticsProperties userAnalyticsProperties =
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                .AddProperty(Properties.IndexMessage, messageNumber)
                .AddProperty(Properties.CountMessage, totalMessageCount);

            var containsTemplateProperties = isPresetTemplate && selectedTemplateName != null;

            return _Track(
                userAnalyticsEvent,
                containsTemplateProperties
                    ? userAnalyticsProperties.AddProperty(Properties.TemplateName, selectedTemplateName)
                    : userAnalyticsProperties
                );
        }

        public IAnalyticsTracker TrackClickedContactDropdown()
        {
            // The legacy event is sent first and its result is dropped. The structured event
            // records the dropdown as a Tab object with only the global properties.
            base._Track(Events.ComposeClickedContactDropDown.NameWithoutContext);

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageContactOption, EventObjectType.Tab, EventAction.Click);

            var userAnalyticsProperties =
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            return _Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackSelectedContactOptionOld(string optionType)
        {
            // This method sends only the legacy event, keyed "Contact Type".
            // TrackSelectedContactOption is the structured-only counterpart, adding ContactType
            // and AppOrigin.
            return this._Track(Events.ComposeClickedContactOption.NameWithoutContext,
                AnalyticsProperties.Empty.AddProperty("Contact Type", optionType));
        }

        public IAnalyticsTracker TrackSelectedContactOption(string optionName, AnalyticPropertyValue.AppOrigin origin)
        {
            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageContactOption, EventObjectType.MenuItem, EventAction.Click);

            var userAnalyticsProperties =
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ContactType, optionName)
                    .AddProperty(Properties.AppOrigin, origin);

            return _Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackSelectedAssignee()
        {
            // Selecting an assignee and opening the selector share the AssigneeSelect object name;
            // they differ only by MenuItem versus Button.
            base._Track(Events.ComposeSelectedAssignee.NameWithoutContext);

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.AssigneeSelect, EventObjectType.MenuItem, EventAction.Click);

            var userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            return _Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackOpenedAssigneeSelector()
        {
            base._Track(Events.ComposeOpenedAssigneeSelector.NameWithoutContext);

            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.AssigneeSelect, EventObjectType.Button, EventAction.Click);

            var userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            return _Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackToggleSaveToRecordCheckBox(bool doesSaveToRecord)
        {
            _Track(Events.ComposeOpenedAssigneeSelector.NameWithoutContext, AnalyticsProperties.Empty.AddProperty("Should save to record", doesSaveToRecord));

            // The checked state picks the object name: true gives SaveToRecordSelect and false
            // gives SaveToRecordDeselect, both as an Option with a Select action.
            var eventObjectName = doesSaveToRecord ? EventObjectName.SaveToRecordSelect : EventObjectName.SaveToRecordDeselect;
            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(eventObjectName, EventObjectType.Option, EventAction.Select);

            var userAnalyticsProperties = 
                AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            return _Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackClickedOpenScheduledMessagesInWeb()
        {
            // This method sends only a legacy event with no properties, and returns its tracker.
            return base._Track(Events.ComposeOpenWebScehduledMessages.NameWithoutContext);
        }
    }
}
