/*
 * Records SMS and messaging analytics under the "Sms" context and inherits the patient-view events
 * of AnalyticsPatientThreadTrackerBase. Each method builds an AnalyticsProperties chain and hands
 * it to a _Track overload, using one of three forms: verb/noun strings, a name taken from an
 * Events constant's NameWithoutContext, or a desktop UserAnalyticsEvent. Most methods return the
 * tracker from _Track so callers can chain further events. TrackSelectedPatient and
 * TrackSelectedMessageTemplate discard it. The class holds no fields, so calls need no particular
 * order.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

using System;
using System.Collections.Immutable;
using static AnalyticsPropertiesAppInsightsExtensions;

public class AnalyticsSmsTracker(IAnalyticsTracker tracker) : AnalyticsPatientThreadTrackerBase(tracker, "Sms")
{
    public IAnalyticsTracker TrackSmsAdviceTabClicked() => _Track("Clicked", "Tab");

    /// <summary>
    /// Picks the success or failed event name from sentSuccess, and adds FailMessage only when it
    /// is not null. Per-message arrays such as attached conditions and edit state are flattened
    /// with SerializeSimple into one property each. Request time is sent as a metric in
    /// milliseconds, so 1.5 seconds becomes 1500.
    /// </summary>
    public IAnalyticsTracker TrackMessage(
        bool sentSuccess,
        string failMessage,
        TimeSpan requestTime,
        string templateDescription,
        int messagesWithDelay,
        string deliveryMethod,
        ImmutableArray<bool> messagesWithNhsChoices,
        ImmutableArray<int> customMessageLengths,
        ImmutableArray<int> fullSmsMessageLengths,
        string consentLoadType,
        bool? hasConsented,
        string emailConsentLoadType,
        bool? emailHasConsented,
        ImmutableArray<bool> messagesWithResponseLinks,
        bool hasAssigneeSet,
        ImmutableArray<bool> messagesWithDocuments,
        bool isPartOfExistingTicket,
        int messageCount,
        string conversationId,
        bool saveToRecord,
        ImmutableArray<bool> messagesEditState,
        bool changedContactDetails,
        bool hasEmailAddress
    ) =>
        _Track(sentSuccess ? Events.SmsSentMessageSuccess.NameWithoutContext : Events.SmsSentMessageFailed.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddPropertyIfValueNotNull("FailMessage", failMessage)
                .AddProperty("Template", templateDescription)
                .AddProperty("Messages Scheduled", messagesWithDelay)
                .AddProperty("DeliveryMethod", deliveryMethod)
                .AddProperty("Attached Conditions", messagesWithNhsChoices.SerializeSimple())
                .AddProperty("CustomMessageLengths", customMessageLengths.SerializeSimple())
                .AddProperty("FullSmsMessageLengths", fullSmsMessageLengths.SerializeSimple())
                .AddProperty("SMS Consent Load Type", consentLoadType)
                .AddProperty("Has Consented to SMS", hasConsented)
                .AddProperty("Email Consent Load Type", emailConsentLoadType)
                .AddProperty("Has Consented to email", emailHasConsented)
                .AddProperty("Attached patient response links", messagesWithResponseLinks.SerializeSimple())
                .AddProperty("AssignedOnCompose", hasAssigneeSet)
                .AddProperty("Attached documents", messagesWithDocuments.SerializeSimple())
                .AddProperty("Message Count", messageCount)
                .AddProperty("IsPartOfExistingTicket", isPartOfExistingTicket)
                .AddProperty("ConversationId", conversationId)
                .AddProperty("Should save to record", saveToRecord)
                .AddProperty("EditedMessages", messagesEditState.SerializeSimple())
                .AddProperty("Changed contact details", changedContactDetails)
                .AddProperty("Has Email Address", hasEmailAddress)
                .AddMetric("RequestTimeMs", requestTime.TotalMilliseconds)
        );

    /// <summary>
    /// Records the structured send-button event with global properties, conversation identity,
    /// message counts and template details. The template fields are added only when present.
    /// </summary>
    public IAnalyticsTracker TrackMessageSend(
        int messagesWithDelay,
        int messageCount,
        bool saveToRecord,
        string messageType,
        int countAttachment,
        int countReplyLink,
        int countNhsAdviceLink,
        AnalyticPropertyValue.AppOrigin origin,
        string templateType,
        string templateName,
        bool? isCustomTemplate,
        string templateSource,
        string templateGroup,
        Enum appointmentType,
        string conditionId,
        string templateId,
        string conversationDescription,
        ConversationIdentity conversationIdentity,
        int countFragment,
        bool withUnicodeCharacter
    )
    {
        // Replaces a blank template group with "None", so the TemplateGroup property carries
        // "None" rather than an empty value.
        templateGroup = templateGroup.IsNullEmptyOrWhiteSpace() ? "None" : templateGroup;
        var smsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageSend, EventObjectType.Button,
            EventAction.Click);
        // IsPresetTemplate is the inverse of isCustomTemplate: true becomes false, false becomes
        // true, and null stays null and is omitted. The scope is passed as All.
        return _Track(smsEvent, AnalyticsProperties
            .CreateWithGlobalProperties(5, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
            .AddConversationIdentity(conversationIdentity)
            .AddProperty(Properties.MessageType, messageType)
            .AddProperty(Properties.CountMessage, messageCount)
            .AddProperty(Properties.CountAttachment, countAttachment)
            .AddProperty(Properties.CountReplyLink, countReplyLink)
            .AddProperty(Properties.CountNhsAdviceLink, countNhsAdviceLink)
            .AddProperty(Properties.CountMessageScheduled, messagesWithDelay)
            .AddProperty(Properties.EnabledSaveToMedicalRecord, saveToRecord)
            .AddProperty(Properties.AppOrigin, origin)
            .AddProperty(Properties.AppointmentType, appointmentType)
            .AddProperty(Properties.CountFragment, countFragment)
            .AddProperty(Properties.WithUnicodeCharacter, withUnicodeCharacter)
            .AddPropertyIfValueNotNull(Properties.TemplateType, templateType)
            .AddPropertyIfValueNotNull(Properties.TemplateName, templateName)
            .AddPropertyIfValueNotNull(Properties.IsPresetTemplate, isCustomTemplate == null ? null : !isCustomTemplate)
            .AddPropertyIfValueNotNull(Properties.TemplateGroup, templateGroup)
            .AddPropertyIfValueNotNull(Properties.TemplateLevel, templateSource)
            .AddPropertyIfValueNotNull(Properties.ConditionId, conditionId)
            .AddPropertyIfValueNotNull(Properties.TemplateId, templateId)
            .AddPropertyIfValueNotNull(Properties.ConversationDescription, conversationDescription)
            , AnalyticsTrackerScope.All);
    }

    

    public IAnalyticsTracker TrackAddPatientMessage(string templateName)
    {
        return _Track("Add", "Message", AnalyticsProperties.Empty.AddProperty("Template", templateName));
    }

    public IAnalyticsTracker TrackRemovePatientMessage(string templateName)
    {
        return _Track("Remove", "Message");
    }

    /// <summary>
    /// Records two events: a verb/noun toggle event with the Enabled flag, then a desktop
    /// option-select event. The second call's tracker is returned.
    /// </summary>
    public IAnalyticsTracker TrackToggledAttachPatientResponse(bool enabled)
    {
        _Track("Toggled", "Attach Patient Response Checkbox",
            AnalyticsProperties.Empty.AddProperty("Enabled", enabled));
        // The object name follows the new state, attach when enabled and detach when disabled.
        var smsEvent = UserAnalyticsEvent.CreateForDesktop(enabled
                ? EventObjectName.AttachPatientResponseCheck
                : EventObjectName.DetachPatientResponseCheck,
            EventObjectType.Option,
            EventAction.Select);
        return _Track(smsEvent, AnalyticsProperties.CreateWithGlobalProperties(1,
            EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn));
    }

    public IAnalyticsTracker TrackSelectedContactMethod(string contactMethodType, string contactMethodSource)
    {
        // Passes the constant's NameWithoutContext as the name string, as the send-result and
        // failed-receipt methods also do.
        return _Track(Events.SmsContactMethodSelected.NameWithoutContext,
            AnalyticsProperties.Empty.AddProperty("Type", contactMethodType).AddProperty("Source", contactMethodSource));
    }

    /// <summary>
    /// This and the three dialog methods below share the DidApproveSend property; only the event
    /// name tells which dialog was answered.
    /// </summary>
    public IAnalyticsTracker TrackSendMessageWithDocumentDialogChoice(bool didApproveSend)
    {
        return _Track("Dialog to confirm send with document attached",
            AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
    }

    public IAnalyticsTracker TrackSendMessageWithErrorAttachmentDialogChoice(bool didApproveSend)
    {
        return _Track("Dialog to confirm send message with attachments in error state",
            AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
    }

    public IAnalyticsTracker TrackSendMessageWithProfaneLanguageDialogChoice(bool didApproveSend)
    {
        return _Track("Dialog to confirm send with profane language",
            AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
    }

    public IAnalyticsTracker TrackConsentDeclinedDialogChoice(bool didApproveSend)
    {
        return _Track("Dialog to confirm send given consent declined",
            AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
    }

    public IAnalyticsTracker TrackEditedMessageBody(bool didEditMessage)
    {
        // Chooses between two event names for the same "Message" noun, depending on whether the
        // body was edited.
        return _Track(didEditMessage ? "Edited" : "Did not Edit", "Message");
    }

    public IAnalyticsTracker TrackClickedAttachFile()
    {
        return _Track("Clicked", "Attach file");
    }

    public IAnalyticsTracker TrackAttachedFile(string attachmentType, string attachmentSize,
        string attachmentExtension, string attachmentChecksum)
    {
        // All attachment details, including size, are sent as strings exactly as the caller
        // formats them.
        return _Track("Add", "Attached file",
            AnalyticsProperties.Empty.AddProperty("AttachmentType", attachmentType)
                .AddProperty("AttachmentSize", attachmentSize).AddProperty("AttachmentExtension", attachmentExtension)
                .AddProperty("AttachmentChecksum", attachmentChecksum));
    }

    public IAnalyticsTracker TrackRemoveAttachedFile()
    {
        return _Track("Remove", "Attached file");
    }

    public IAnalyticsTracker TrackFailedDeliveryReceiptReceived(int organisationId, string communicationType)
    {
        // Adds the organisation through the App Insights helper and the type through
        // AddContextlessProperty, unlike the AddProperty calls elsewhere in this tracker.
        return _Track(Events.SmsFailedDeliveryReceiptReceived.NameWithoutContext,
            AnalyticsProperties.Empty
                .AddAppInsightsOrganisationId(organisationId, false)
                .AddContextlessProperty("Type", communicationType)
        );
    }

    public IAnalyticsTracker TrackClickedPreviewAttachment(string attachmentChecksum, string attachmentType)
    {
        return _Track("Clicked", "Preview attachment",
            AnalyticsProperties.Empty.AddProperty("AttachmentChecksum", attachmentChecksum)
                .AddProperty("AttachmentType", attachmentType));
    }

    public IAnalyticsTracker TrackShownPricipalSystemChangedWarningDialog(bool userChoseToSendMessage)
    {
        // Passes the Events constant itself rather than its name string.
        return _Track(Events.ShowPrincipalSystemChangedWarning, AnalyticsProperties.Empty
            .AddProperty("UserContinuedWithSendingMessage", userChoseToSendMessage)
        );
    }

    /// <summary>
    /// Raises the patient-selected event with no properties and drops the returned tracker.
    /// </summary>
    public void TrackSelectedPatient()
    {
        _Track(Events.SmsPatientSelected);
    }

    /// <summary>
    /// Records the chosen template's description under the "Template" property. Nothing is
    /// returned.
    /// </summary>
    public void TrackSelectedMessageTemplate(string templateDescription)
    {
        _Track("Selected", "Template", AnalyticsProperties.Empty.AddProperty("Template", templateDescription));
    }
}
