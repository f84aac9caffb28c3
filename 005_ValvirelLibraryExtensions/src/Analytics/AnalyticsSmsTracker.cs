/*
 * Records analytics for SMS composing and for patient responses, on a base built with "Sms". Sends
 * are reported in two ways. TrackMessage gives a legacy success or failure event whose array
 * arguments are serialized into JSON strings. TrackMessageSend gives a structured desktop send
 * event with counts and template details. The remaining methods report dialog choices,
 * attachments, template and contact choices and delivery receipts, each passing one property chain
 * to an inherited _Track overload. TrackToggledAttachPatientResponse is the only method here that
 * sends both a legacy and a structured event.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions.Analytics.Casting;
using Valvirel.Library.Extensions.Attributes;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsSmsTracker : AnalyticsPatientThreadTrackerBase
    {
        public AnalyticsSmsTracker(IAnalyticsTracker tracker) : base(tracker, "Sms")
        {
        }

        public IAnalyticsTracker TrackSmsAdviceTabClicked()
        {
            return this._Track("Clicked", "Tab");
        }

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
            bool hasEmailAddress)
        {
            // sentSuccess picks SmsSentMessageSuccess or SmsSentMessageFailed, and FailMessage is
            // added only when failMessage is non-null. JSONHelpers.SerializeSimple turns each
            // ImmutableArray into one string property; for example, lengths 40, 120 and 80 become
            // one CustomMessageLengths value holding all three. The SMS and email consent pairs
            // are recorded separately, and their nullable flags are passed as given.
            return this._Track((sentSuccess ? Events.SmsSentMessageSuccess : Events.SmsSentMessageFailed).NameWithoutContext,
                AnalyticsProperties.Empty
                    .AddPropertyIfValueNotNull("FailMessage", failMessage)
                    .AddProperty("Template", templateDescription)
                    .AddProperty("Messages Scheduled", messagesWithDelay)
                    .AddProperty("DeliveryMethod", deliveryMethod)
                    .AddProperty("Attached Conditions",
                    JSONHelpers.SerializeSimple(messagesWithNhsChoices))
                    .AddProperty("CustomMessageLengths",
                    JSONHelpers.SerializeSimple(customMessageLengths))
                    .AddProperty("FullSmsMessageLengths",
                    JSONHelpers.SerializeSimple(fullSmsMessageLengths))
                    .AddProperty("SMS Consent Load Type", consentLoadType)
                    .AddProperty("Has Consented to SMS", hasConsented)
                    .AddProperty("Email Consent Load Type", emailConsentLoadType)
                    .AddProperty("Has Consented to email", emailHasConsented)
                    .AddProperty("Attached patient response links",
                    JSONHelpers.SerializeSimple(messagesWithResponseLinks))
                    .AddProperty("AssignedOnCompose", hasAssigneeSet)
                    .AddProperty("Attached documents",
                    JSONHelpers.SerializeSimple(messagesWithDocuments))
                    .AddProperty("Message Count", messageCount)
                    .AddProperty("IsPartOfExistingTicket", isPartOfExistingTicket)
                    .AddProperty("ConversationId", conversationId)
                    .AddProperty("Should save to record", saveToRecord)
                    .AddProperty("EditedMessages", JSONHelpers.SerializeSimple(messagesEditState))
                    .AddProperty("Changed contact details", changedContactDetails)
                    .AddProperty("Has Email Address", hasEmailAddress)
                    .AddMetric("RequestTimeMs", requestTime.TotalMilliseconds));
        }

        public IAnalyticsTracker TrackMessageSend(int messagesWithDelay, int messageCount, bool saveToRecord,
            string messageType, int countAttachment, int countReplyLink, int countNhsAdviceLink, AnalyticPropertyValue.AppOrigin origin,
            string templateType, string templateName, bool? isCustomTemplate, string templateSource, string templateGroup,
            Enum appointmentType, string conditionId, string templateId, string conversationDescription, ConversationIdentity conversationIdentity, int countFragment, bool withUnicodeCharacter)
        {
            // A null, empty or whitespace group becomes "None", so the TemplateGroup property
            // below is always added; for example, "  " becomes "None".
            templateGroup = templateGroup.IsNullEmptyOrWhiteSpace() ? "None" : templateGroup;
            // This is a structured PatientMessageSend button click; this method sends no legacy
            // event.
            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageSend, EventObjectType.Button, EventAction.Click);

            // The conversation identity is added first. Counts and flags are always added, while
            // template fields are added only when non-null. IsPresetTemplate is the inverse of
            // isCustomTemplate: false gives true, true gives false, and null stays null so the
            // property is skipped. templateSource is stored under TemplateLevel.
            var userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(5, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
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
                .AddPropertyIfValueNotNull(Properties.ConversationDescription, conversationDescription);

            return this._Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackAddPatientMessage(string templateName)
        {
            // The template name is recorded under "Template".
            return this._Track("Add", "Message", AnalyticsProperties.Empty.AddProperty("Template", templateName));
        }

        public IAnalyticsTracker TrackRemovePatientMessage(string templateName)
        {
            return this._Track("Remove", "Message");
        }

        public IAnalyticsTracker TrackFinishedPatientResponse(int? organisationId, string applicationUserId,
            int enrolmentId, TimeSpan elapsed, string completionType, int imageCountAttachment, string messageContext, int? patientId)
        {
            // Elapsed and ImagesAttached are metrics, and elapsed uses TotalSeconds, so 45 seconds
            // becomes 45. The nullable organisationId goes through AddAppInsightsOrganisationId
            // and the nullable patientId through AddContextlessProperty.
            return this._Track(Events.SmsFinishedPatientResponse.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("ApplicationUserId", applicationUserId)
                .AddProperty("EnrolmentId", enrolmentId)
                .AddProperty("CompletionType", completionType)
                .AddProperty("MessageContext", messageContext)
                .AddMetric("Elapsed (seconds)", elapsed.TotalSeconds)
                .AddMetric("ImagesAttached", imageCountAttachment)
                // For the organisation id
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("CurrentPatientId", patientId));
        }

        public IAnalyticsTracker TrackToggledAttachPatientResponse(bool enabled)
        {
            // The legacy toggle event is sent first and its result is dropped; the structured
            // event's tracker is the one returned.
            this._Track("Toggled", "Attach Patient Response Checkbox",
                AnalyticsProperties.Empty.AddProperty("Enabled", enabled));

            // The checkbox state picks the object name: true gives
            // AttachPatientResponseLinkCheckboxSelect and false gives
            // AttachPatientResponseLinkCheckboxDeselect.
            var eventObjectName = enabled ? EventObjectName.AttachPatientResponseLinkCheckboxSelect : EventObjectName.AttachPatientResponseLinkCheckboxDeselect;
            var userAnalyticsEvent = UserAnalyticsEvent.CreateForDesktop(eventObjectName, EventObjectType.Option, EventAction.Select);

            var userAnalyticsProperties = AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

            return this._Track(userAnalyticsEvent, userAnalyticsProperties);
        }

        public IAnalyticsTracker TrackSelectedContactMethod(string contactMethodType, string contactMethodSource)
        {
            // Both strings are recorded as given, under "Type" and "Source".
            return this._Track(Events.SmsContactMethodSelected.NameWithoutContext, AnalyticsProperties.Empty
                .AddProperty("Type", contactMethodType)
                .AddProperty("Source", contactMethodSource));
        }

        public IAnalyticsTracker TrackSendMessageWithDocumentDialogChoice(bool didApproveSend)
        {
            // The four dialog methods follow one pattern: an event name describing the dialog plus
            // the user's DidApproveSend choice. Only the name differs between them.
            return this._Track("Dialog to confirm send with document attached",
                AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
        }

        public IAnalyticsTracker TrackSendMessageWithErrorAttachmentDialogChoice(bool didApproveSend)
        {
            return this._Track("Dialog to confirm send message with attachments in error state",
                AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
        }

        public IAnalyticsTracker TrackSendMessageWithProfaneLanguageDialogChoice(bool didApproveSend)
        {
            return this._Track("Dialog to confirm send with profane language",
                AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
        }

        public IAnalyticsTracker TrackConsentDeclinedDialogChoice(bool didApproveSend)
        {
            return this._Track("Dialog to confirm send given consent declined",
                AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend));
        }

        public IAnalyticsTracker TrackEditedMessageBody(bool didEditMessage)
        {
            // The flag picks only the first string; the second is always "Message" and no
            // properties are added.
            return this._Track(didEditMessage ? "Edited" : "Did not Edit", "Message");
        }

        public IAnalyticsTracker TrackClickedAttachFile()
        {
            return this._Track("Clicked", "Attach file");
        }

        public IAnalyticsTracker TrackAttachedFile(string attachmentType, string attachmentSize, string attachmentExtension, string attachmentChecksum)
        {
            // attachmentSize is a string and is recorded as given. AttachmentChecksum and
            // AttachmentType are also keys on TrackClickedPreviewAttachment, so the same keys
            // appear on both events.
            return this._Track("Add", "Attached file",
                AnalyticsProperties.Empty
                .AddProperty("AttachmentType", attachmentType)
                .AddProperty("AttachmentSize", attachmentSize)
                .AddProperty("AttachmentExtension", attachmentExtension)
                .AddProperty("AttachmentChecksum", attachmentChecksum)
            );
        }

        public IAnalyticsTracker TrackRemoveAttachedFile()
        {
            return this._Track("Remove", "Attached file");
        }

        public IAnalyticsTracker TrackFailedDeliveryReceiptReceived(int organisationId, string communicationType)
        {
            // Only the organisation id, through AddAppInsightsOrganisationId, and the contextless
            // "Type" property are attached.
            return this._Track(Events.SmsFailedDeliveryReceiptReceived.NameWithoutContext, AnalyticsProperties.Empty
                // For the organisation id
                .AddAppInsightsOrganisationId(organisationId)
                .AddContextlessProperty("Type", communicationType));
        }

        public IAnalyticsTracker TrackClickedPreviewAttachment(string attachmentChecksum, string attachmentType)
        {
            return this._Track("Clicked", "Preview attachment",
                AnalyticsProperties.Empty
                .AddProperty("AttachmentChecksum", attachmentChecksum)
                .AddProperty("AttachmentType", attachmentType)
            );
        }

        public IAnalyticsTracker TrackShownPricipalSystemChangedWarningDialog(bool userChoseToSendMessage)
        {
            // This passes the Events member itself rather than its NameWithoutContext, which
            // selects a different _Track overload from most methods here; TrackSelectedPatient
            // does the same.
            return this._Track(Events.ShowPrincipalSystemChangedWarning,
                AnalyticsProperties.Empty.AddProperty("UserContinuedWithSendingMessage", userChoseToSendMessage));
        }

        public void TrackSelectedPatient()
        {
            // The method returns void, so the tracker returned by _Track is dropped.
            this._Track(Events.SmsPatientSelected);
        }

        public void TrackSelectedMessageTemplate(string templateDescription)
        {
            // This uses the same "Selected"/"Template" pair and "Template" key as the Florey
            // tracker's template selection, and returns nothing.
            this._Track("Selected", "Template", AnalyticsProperties.Empty.AddProperty("Template", templateDescription));
        }
    }

}
