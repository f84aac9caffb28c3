/*
 * Declares a catalogue of product analytics events as public static readonly fields, each built
 * from three strings: a group label shared by related events, a short event name, and a sentence
 * saying when the event applies. Feature comments only sort the fields for reading; the group
 * string alone decides which group an event belongs to. At the end, a Lazy gathers every public
 * static field and property of the event type by reflection, so AllEvents follows whatever the
 * class declares without a hand-kept list. The reflection runs on the first read of AllEvents, and
 * the Lazy then holds the result for later reads.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// Static holder: each event object is created once during type initialisation, and field
/// initialisers run in declaration order, so every event field is assigned before _lazyAllEvents at
/// the bottom.
/// </summary>
public static class Events
{
    // Attachments
    public static readonly ProductAnalyticsEvent AttachmentsFailedToAttachDialogDisplayed = new(
        "Attachments",
        "[Failed to Attach] displayed",
        "The [Failed to Attach] pop-up dialog was displayed to the user");

    /// <summary>
    /// Shares the "Attachments" group string with the dialog event above; group strings are
    /// compared as plain text, so "Attachment" or "attachments" would form a separate group.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachFromProviderNotSupported = new(
        "Attachments",
        "Attach from provider not supported",
        "Attach from provider not supported was displayed to the user in the attachments modal");

    /// <summary>
    /// Describes a failed fetch from the provider, which differs from
    /// AttachmentsNoDocumentsDisplayed: there the fetch returns nothing, while
    /// AttachmentsDocumentAttachedUnsuccessfully covers one document shown in an error state.
    /// </summary>
    public static readonly ProductAnalyticsEvent FailedToGetAttachmentsFromProvider = new(
        "Attachments",
        "Failed to get attachments from provider",
        "Failed to get attachments from provider error was displayed to the user in the attachments modal");

    /// <summary>
    /// This and the next two modal-button events share the name pattern "Clicked [label] from
    /// Modal", with the bracketed text matching the button caption, so a new modal-button event
    /// fits the group by following the same shape.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachmentsUserClickedAttachFromModal = new(
        "Attachments",
        "Clicked [Attach] from Modal",
        "The user clicked on the [Attach] button in the Attachment modal");

    public static readonly ProductAnalyticsEvent AttachmentsUserClickedCancelFromModal = new(
        "Attachments",
        "Clicked [Cancel] from Modal",
        "The user clicked on the [Cancel] button in the Attachment modal");

    public static readonly ProductAnalyticsEvent AttachmentsUserClickedGetHelpFromModal = new(
        "Attachments",
        "Clicked [Get Help] from Modal",
        "The user clicked on the [Get Help] button in the Attachment modal");

    /// <summary>
    /// Covers the empty case in the modal, where the list loads but contains no documents, which
    /// differs from a failed fetch from the provider.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachmentsNoDocumentsDisplayed = new(
        "Attachments",
        "No Documents displayed",
        "No documents were found was displayed in the Attachment modal");

    /// <summary>
    /// Success and failure for a single document are defined by its displayed state, loaded versus
    /// error, as the next event's description shows, not by any result returned here.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachmentsDocumentAttachedSuccessfully = new(
        "Attachments",
        "Document attached successfully",
        "The document was displayed in a loaded state");

    public static readonly ProductAnalyticsEvent AttachmentsDocumentAttachedUnsuccessfully = new(
        "Attachments",
        "Document attached unsuccessfully",
        "The document was displayed in an error state");

    /// <summary>
    /// Pairs with the attach events above: a document that is attached and then removed produces
    /// both an attached event and this one.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachmentsDocumentRemoved = new(
        "Attachments",
        "Document removed",
        "The user clicked on the remove icon on this document");

    /// <summary>
    /// This and the dropdown event describe the attach button and its menu rather than the modal;
    /// the dropdown event has one entry for every option, so the strings do not say which option
    /// was picked.
    /// </summary>
    public static readonly ProductAnalyticsEvent AttachmentsClickedAttachButton = new(
        "Attachments",
        "User Clicked On Attach",
        "User clicked on the attach button");

    public static readonly ProductAnalyticsEvent AttachmentsClickedAttachDropDownOption = new(
        "Attachments",
        "User Clicked On Attach Dropdown Option",
        "User clicked one of the attach dropdown options");

    // Content
    public static readonly ProductAnalyticsEvent ClickedContentSearchOnToolbar =
        new("Content", "Clicked Search On Toolbar",
            "Chain Desktop user has clicked on the content search box (syneNor) from the Toolbar.");

    /// <summary>
    /// Category "Content" groups the syneNor search and card events.
    /// </summary>
    public static readonly ProductAnalyticsEvent StartedCreateCard = new("Content", "Started Create Card",
        "Chain Desktop user has started to create a new syneNor card");

    /// <summary>
    /// Pairs with StartedCreateCard: both use the "Content" group, so create starts and edit starts
    /// share a label and differ only in their second string.
    /// </summary>
    public static readonly ProductAnalyticsEvent StartedEditCard = new("Content", "Started Edit Card",
        "Chain Desktop user has started to edit an syneNor card");

    /// <summary>
    /// Its description ties it to a single typed character or digit, so a ten-letter search term
    /// matches ten occurrences rather than one search.
    /// </summary>
    public static readonly ProductAnalyticsEvent TypedInSyneNorSearchBar = new("Content",
        "Typed in syneNor search bar", "A user has typed a character or digit in the syneNor search bar");

    // External Email (outside Chain)
    public static readonly ProductAnalyticsEvent EmailClickedInEmailToField = new("ExternalEmail",
        "Clicked in [Send to] field", "A user clicked in the [Send to] field to enter an email address");

    /// <summary>
    /// Has the same trigger wording, a click in the [Send to] field, as EmailClickedInEmailToField;
    /// the two are told apart only by their second strings, "Viewed Directory" and "Clicked in
    /// [Send to] field".
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailViewedDirectory = new("ExternalEmail", "Viewed Directory",
        "A user clicked in the [Send to] field to view the directory");

    public static readonly ProductAnalyticsEvent EmailClickedClearIcon = new("ExternalEmail",
        "Clicked [clear icon]", "A user clicked on the [clear icon] in the directory text box");

    /// <summary>
    /// The second string "Selected patient" and the description are identical to those of
    /// PatientThreadPatientSelected and SmsPatientSelected, so only the group string
    /// ("ExternalEmail", "Patient Thread", "Sms") separates these three events.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailPatientSelected = new("ExternalEmail",
        "Selected patient", "User selected a patient from the search for patient pop-up window.");

    public static readonly ProductAnalyticsEvent EmailClickedContactsButton = new("ExternalEmail",
        "Clicked Contacts", "A user clicked on the \"Contacts\" button on the solveLin compose screen");

    public static readonly ProductAnalyticsEvent EmailViewedOnboardingPopup = new("ExternalEmail",
        "Viewed Onboarding Popup", "A user viewed one of the onboarding popups");

    /// <summary>
    /// Covers picking a contact straight from the compose screen; EmailSelectedContactCard below
    /// covers picking an address from inside an opened contact card.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailSelectedContact = new("ExternalEmail",
        "Selected Contact", "A user select a contact on the solveLin compose screen");

    public static readonly ProductAnalyticsEvent EmailViewedContactCard = new("ExternalEmail",
        "Viewed Contact Card", "A user viewed a contact card");

    public static readonly ProductAnalyticsEvent EmailSelectedContactCard = new("ExternalEmail",
        "Selected Address from Contact Card", "A user selected a contact from the contact card");

    public static readonly ProductAnalyticsEvent EmailBackFromContactCard = new("ExternalEmail",
        "Clicked Back from Contact Card", "A user clicked back from a contact card");

    /// <summary>
    /// Records opening edit on a card; the three events that follow record which edit-menu choice
    /// was taken: description, details or reporting an invalid address.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailEditContactCard = new("ExternalEmail",
        "Clicked Edit on Contact Card", "A user clicked edit from a contact card");

    public static readonly ProductAnalyticsEvent EmailEditContactDescription = new("ExternalEmail",
        "Clicked Edit Contact Description", "A user clicked update description from the edit menu");

    public static readonly ProductAnalyticsEvent EmailEditContactDetails = new("ExternalEmail",
        "Clicked Edit Contact Details", "A user clicked update details from the edit menu");

    public static readonly ProductAnalyticsEvent EmailClickedReportInvalidEmail = new("ExternalEmail",
        "Clicked Report Invalid Email", "A user clicked report email address as invalid from the edit menu");

    /// <summary>
    /// The field name says Hide while both strings say Delete; code refers to the field name and
    /// the event carries the strings, so renaming one leaves the other unchanged.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailHideContactCard = new("ExternalEmail",
        "Clicked Delete on Contact Card", "A user clicked delete from a contact card");

    /// <summary>
    /// Cancel and save on a contact card are separate events, so one edit session that ends in
    /// either choice produces EmailEditContactCard followed by one of these two.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailEditContactCardCancelled = new("ExternalEmail",
        "Clicked Cancel changes on Contact Card", "A user clicked cancel changes from a contact card");

    public static readonly ProductAnalyticsEvent EmailContactCardSavedChanges = new("ExternalEmail",
        "Clicked Save changes on Contact Card", "A user saved changes to a contact card");

    /// <summary>
    /// Starts the Add a contact wizard sequence: continue and cancel events follow for each step,
    /// and ContactAdded marks completion. These field names have no Email prefix but still use the
    /// "ExternalEmail" group.
    /// </summary>
    public static readonly ProductAnalyticsEvent AddContactFlowStarted = new("ExternalEmail",
        "Clicked Add Contact", "A user opened the Add a contact wizard");

    public static readonly ProductAnalyticsEvent ClickedContinueInAddContactFlow = new("ExternalEmail",
        "Clicked Continue In Add Contact", "A user clicked continue in the Add a contact wizard");

    public static readonly ProductAnalyticsEvent ClickedCancelInAddContactFlow = new("ExternalEmail",
        "Clicked Cancel In Add Contact", "A user clicked cancel in the Add a contact wizard");

    /// <summary>
    /// Belongs to the edit-contact view, not the add wizard, even though it sits among the wizard
    /// events; only its strings show the difference.
    /// </summary>
    public static readonly ProductAnalyticsEvent ClickedBackInEditContactFlow = new("ExternalEmail",
        "Clicked Back In Edit Contact", "A user clicked back on the Edit contact details view");

    /// <summary>
    /// Uses the "ExternalEmail" group even though the field name has no prefix, so the group cannot
    /// be inferred from the name alone.
    /// </summary>
    public static readonly ProductAnalyticsEvent ToggledMessageHistory = new("ExternalEmail",
        "Toggled Message History", "A user clicked on the ellipsis for a message in the thread view");

    public static readonly ProductAnalyticsEvent ContactAdded = new("ExternalEmail", "Contact Added",
        "A user clicked Add from the Add a contact wizard");

    /// <summary>
    /// Reply and Send variants are separate events: this one is for replying within a thread, and
    /// the next one is for sending a new message. Both save to the record.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailClickedReplyAndSaveToRecord =
        new("ExternalEmail", "Clicked Reply and Save to record",
            "A user clicked the [Reply and Save to record] button in solveLin");

    public static readonly ProductAnalyticsEvent EmailClickedSendAndSaveToRecord = new("ExternalEmail",
        "Clicked Send and Save to record", "A user clicked the [Send and Save to record] button in solveLin");

    /// <summary>
    /// The failure variant keeps the "ExternalEmail" group and adds "[Error]" to the start of the
    /// success event's name, so it stays next to its success counterpart instead of forming a group
    /// of its own.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailClickedSendAndSaveToRecordError = new("ExternalEmail",
        "[Error] Clicked Send and Save to record",
        "A user clicked the [Send and Save to record] button in solveLin but an error occurred");

    public static readonly ProductAnalyticsEvent EmailClickedAttach = new("ExternalEmail", "Clicked [Attach]",
        "A user clicked the [Attach] button on solveLin compose screen");

    /// <summary>
    /// The bracketed arrow in the name follows the menu path: [Attach] opens the menu and this item
    /// is picked from it, so a desktop attach is usually preceded by EmailClickedAttach.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailClickedAttachFromDesktop = new("ExternalEmail",
        "Clicked [Attach -> From Desktop]",
        "A user clicked the [Attach -> From Desktop] menu item on solveLin compose screen");

    public static readonly ProductAnalyticsEvent EmailClickedAttachFromClinicalRecord = new("ExternalEmail",
        "Clicked [Attach -> From Clinical Record]",
        "A user clicked the [Attach -> From Clinical Record] menu item on solveLin compose screen");

    public static readonly ProductAnalyticsEvent EmailClickedInMessageField = new("ExternalEmail",
        "Clicked in [Message] field", "A user clicked in the email message field on solveLin compose screen");

    public static readonly ProductAnalyticsEvent EmailClickedSpecificUseCase = new("ExternalEmail",
        "Clicked Specific Use Case", "A user clicked on one of the options in the [Contact a service] dropdown menu");

    /// <summary>
    /// Like the message-field event below, it is tied to a single typed character, so its count
    /// follows keystrokes rather than completed addresses.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailTypedInSendToField = new("ExternalEmail",
        "Typed in [Send to] field", "A user has typed a character or digit in the [Send to] field");

    public static readonly ProductAnalyticsEvent EmailTypedInMessageField = new("ExternalEmail",
        "Typed in [Message] field", "A user has typed a character or digit in the [Message] field");

    /// <summary>
    /// The four address-feedback events from here differ in severity: the nhs.uk address and the
    /// address that may no longer be in use are warnings, while insecure and invalid addresses are
    /// errors.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailNhsUkAddressWarningDisplayed = new("ExternalEmail",
        "nhs.uk Warning Displayed", "A user has typed an nhs.uk email address");

    public static readonly ProductAnalyticsEvent EmailNotSecureToAddressErrorDisplayed = new("ExternalEmail",
        "Not Secure Email Error Displayed", "A user has typed an insecure email address");

    public static readonly ProductAnalyticsEvent EmailAddressValidationErrorDisplayed = new("ExternalEmail",
        "Email Validation Error Displayed", "A user has typed an invalid email address");

    public static readonly ProductAnalyticsEvent EmailNotInUseValidationWarningDisplayed = new("ExternalEmail",
        "Email No Longer In Use Warning Displayed", "A user has typed an email that may no longer be in use");

    /// <summary>
    /// Unlike the UI events around it, its description names no user action; it describes an
    /// incoming message matched to an existing conversation.
    /// </summary>
    public static readonly ProductAnalyticsEvent EmailReceivedAndMatchedToConversation = new("ExternalEmail",
        "Email Received And Matched To Conversation",
        "The message has successfully been matched to an existing conversation.");

    // Florey

    public static readonly ProductAnalyticsEvent FloreySentMessageSuccess = new("Florey", "Sent Message",
        "Chain Desktop user sent a Florey.");

    /// <summary>
    /// The description allows either the patient or a staff user to open the link, so this event
    /// does not by itself show that a patient took part.
    /// </summary>
    public static readonly ProductAnalyticsEvent FloreyOpened = new("Florey", "Opened Survey Link",
        "Florey survey link has been opened e.g. could be patient or user following the link.");

    public static readonly ProductAnalyticsEvent FloreyDoBEntered = new("Florey", "Entered Survey Date of Birth",
        "Florey survey link has been opened e.g. could be patient or user following the link.");

    /// <summary>
    /// Its description allows a question to be answered again, so the count for one survey can
    /// exceed its number of questions.
    /// </summary>
    public static readonly ProductAnalyticsEvent FloreyQuestionAnswered = new("Florey", "Answered Survey Question",
        "Florey survey question has been answered, could be being reanswered");

    /// <summary>
    /// Pairs with FloreySentMessageSuccess, whose second string "Sent Message" is shared with the
    /// Sms and Videoconsult groups; the group string is what tells these send events apart.
    /// </summary>
    public static readonly ProductAnalyticsEvent FloreySentMessageFailed = new("Florey", "Failed To Send Message",
        "Chain Desktop user tried to send a Florey but it failed, e.g. due to server failure.");

    // Patient Thread
    public static readonly ProductAnalyticsEvent PatientThreadMarkedDone =
        new("Patient Thread", "Clicked Done", "A user marked this conversation done");

    public static readonly ProductAnalyticsEvent PatientThreadMarkedOpen =
        new("Patient Thread", "Clicked Open", "A user re-opened this conversation");

    public static readonly ProductAnalyticsEvent PatientThreadReadConversation = new("Patient Thread",
        "Read Conversation", "A user has opened this conversation and it has been marked as read");

    /// <summary>
    /// The field name mentions adding a note with assignment, while the description refers to the
    /// assign button in the assign pane; both refer to the same event.
    /// </summary>
    public static readonly ProductAnalyticsEvent PatientThreadClickedAddNoteWithAssignment = new("Patient Thread",
        "Clicked Add Patient Note with Assignment", "A user clicked on the assign button from the assign conversation pane");

    public static readonly ProductAnalyticsEvent PatientThreadClickedSendSms = new("Patient Thread",
        "Clicked Send SMS", "A user clicked on the Send button from the Reply to Patient view in the conversation pane");

    public static readonly ProductAnalyticsEvent PatientThreadClickedMarkUrgent = new("Patient Thread",
        "Clicked Mark Urgent", "A user clicked on the mark urgent button");

    public static readonly ProductAnalyticsEvent PatientThreadClickedMarkNonUrgent = new("Patient Thread",
        "Clicked Mark Non-Urgent", "A user clicked on the mark non-urgent button");

    public static readonly ProductAnalyticsEvent PatientThreadClickedConversationPaneReplyToPatient = new("Patient Thread",
        "Clicked Reply to Patient", "A user clicked on the reply to patient button in the conversation pane");

    public static readonly ProductAnalyticsEvent PatientThreadClickedConversationPaneAddNote = new("Patient Thread",
        "Clicked Add Note", "A user clicked on the add note button in the conversation pane");

    public static readonly ProductAnalyticsEvent PatientThreadClickedConversationPaneAssign = new("Patient Thread",
        "Clicked Assign", "A user clicked on the assign patient button in the conversation pane");

    /// <summary>
    /// The description says the folder name is in a "FolderType" property; nothing in this class
    /// defines or sets that property.
    /// </summary>
    public static readonly ProductAnalyticsEvent PatientThreadClickedFolder = new("Patient Thread",
        "Clicked Folder", "A user clicked on a folder in the folder (left) pane in the Inbox. Folder name available in \"FolderType\" property.");

    public static readonly ProductAnalyticsEvent PatientThreadClickedSmsLimitsWarningLink = new("Patient Thread",
        "Clicked SMS limits warning link", "User clicked the link to the SMS limits information page in notion.");

    /// <summary>
    /// Like the folder event, it refers to a property, here "SubfolderType", that this class
    /// neither defines nor sets.
    /// </summary>
    public static readonly ProductAnalyticsEvent PatientThreadClickedSubfolder = new("Patient Thread",
        "Clicked Subfolder", "A user clicked on a subfolder in the summary (middle) pane in the Inbox. Subfolder name available in \"SubfolderType\" property.");

    /// <summary>
    /// Closed and opened section events come in pairs, as do the join and leave team events and the
    /// notification toggles below; every state change has its own event rather than one event with
    /// a flag.
    /// </summary>
    public static readonly ProductAnalyticsEvent PatientThreadFolderSectionClosed = new("Patient Thread",
        "Folder section closed", "A section containing folders in the inbox was un-expanded.");

    public static readonly ProductAnalyticsEvent PatientThreadFolderSectionOpened = new("Patient Thread",
        "Folder section opened", "A section containing folders in the inbox was expanded.");

    public static readonly ProductAnalyticsEvent PatientThreadJoinTeam = new("Patient Thread",
        "Clicked join team", "User clicked the join team button in the inbox.");

    public static readonly ProductAnalyticsEvent PatientThreadLeaveTeam = new("Patient Thread",
        "Clicked leave team", "User clicked the leave team button in the inbox.");

    public static readonly ProductAnalyticsEvent PatientThreadPatientSelected = new("Patient Thread",
        "Selected patient", "User selected a patient from the search for patient pop-up window.");

    public static readonly ProductAnalyticsEvent PatientThreadTeamNotificationsOn = new("Patient Thread",
        "Clicked notifications on for team", "User clicked the notifications toggle for a team on.");

    public static readonly ProductAnalyticsEvent PatientThreadTeamNotificationsOff = new("Patient Thread",
        "Clicked notifications off for team", "User clicked the notifications toggle for a team off.");

    /// <summary>
    /// The field is named PracticeMessaging but its group string is "Patient Thread", so it falls
    /// among the thread events whatever its name suggests.
    /// </summary>
    public static readonly ProductAnalyticsEvent PracticeMessagingConversationCreated = new("Patient Thread",
        "Created new conversation", "A user created a new practice messaging conversation");

    // Sms

    public static readonly ProductAnalyticsEvent SmsSentMessageSuccess = new("Sms", "Sent Message",
        "Chain Desktop user sent SMS.");

    public static readonly ProductAnalyticsEvent SmsSentMessageFailed =
        new("Sms", "Failed to Send Message",
            "Chain Desktop user tried to send an SMS but it failed, e.g. due to server failure.");

    /// <summary>
    /// Differs from SmsSentMessageFailed: that covers a failed send, while this covers a delivery
    /// failure reported after a successful send, so one message can yield SmsSentMessageSuccess and
    /// then this event.
    /// </summary>
    public static readonly ProductAnalyticsEvent SmsFailedDeliveryReceiptReceived =
        new("Sms", "Inbox Failed Delivery",
            "The message failed to be delivered after successfully being sent, e.g. due to the phone number no " +
            "longer being active");

    public static readonly ProductAnalyticsEvent SmsPatientSelected = new("Sms",
        "Selected patient", "User selected a patient from the search for patient pop-up window.");

    /// <summary>
    /// The description lists SMS or email as the contact methods, even though the group string is
    /// "Sms".
    /// </summary>
    public static readonly ProductAnalyticsEvent SmsContactMethodSelected = new("Sms",
        "Selected Contact Method", "User selected a contact method for patient (sms or email).");

    // Compose

    public static readonly ProductAnalyticsEvent ComposeSendButtonDisabled = new("Compose",
        "User Unable To Click To Send And Save Message", "Compose send and save button is disabled");

    public static readonly ProductAnalyticsEvent ComposeOpenedTemplateSelector = new("Compose",
        "User Opened Template Selector", "User opened template selector dropdown");

    /// <summary>
    /// One event covers both entry points, the button and the template preview, so its strings do
    /// not show which one opened the browser.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposeOpenedTemplateBrowser = new("Compose",
        "User Opened Template Browser", "User opened template browser via button or template preview");

    public static readonly ProductAnalyticsEvent ComposeClosedTemplateBrowser = new("Compose",
        "User Closed Template Browser", "User closed the template browser");

    /// <summary>
    /// The field name says Create while the strings say Manage templates; reports carry the
    /// strings, and code refers to the field name.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposeCreateTemplate = new("Compose",
        "User Clicked Manage Template", "User the clicked manage templates button");

    /// <summary>
    /// Covers selection from either the dropdown or the browser; ComposeOpenedTemplateSelector and
    /// ComposeOpenedTemplateBrowser above show which one was opened.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposeSelectTemplate = new("Compose",
        "User Selected A Template", "User selected a template from dropdown or browser");

    public static readonly ProductAnalyticsEvent ComposeClearTemplate = new("Compose",
        "User Cleared Selected Template", "User removed the currently selected template");

    public static readonly ProductAnalyticsEvent ComposeFilterTemplates = new("Compose",
        "User Applied Template Filter", "User removed the currently selected template");

    public static readonly ProductAnalyticsEvent ComposeViewQuestionnaire = new("Compose",
        "User Clicked View Questionnaire Button", "User clicked the preview questionnaire hyperlink");

    /// <summary>
    /// Differs from ComposeViewQuestionnaire by its "Preview" name and its description of opening
    /// into the browser.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposePreviewQuestionnaire = new("Compose",
        "User Clicked Preview Questionnaire Button",
        "User clicked the preview questionnaire hyperlink into browser");

    public static readonly ProductAnalyticsEvent ComposeUpgradeToPlus = new("Compose",
        "User Clicked Upgrade To Plus", "User clicked upgrade to plus");

    /// <summary>
    /// Confirming a custom date and time comes after ComposeOpenedScheduleDropDown and
    /// ComposeClickedScheduleDropDownOption below, even though it is declared first.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposeScheduledCustomDateTime = new("Compose",
        "User Confirmed Custom Date Time", "User clicked the confirm button in the date time scheduler");

    public static readonly ProductAnalyticsEvent ComposeOpenedScheduleDropDown = new("Compose",
        "User Clicked On Schedule Button", "User clicked the schedule button in the compose screen");

    public static readonly ProductAnalyticsEvent ComposeClickedScheduleDropDownOption = new("Compose",
        "User Clicked On Schedule Dropdown Option", "User clicked one of the scheduler dropdown options");

    public static readonly ProductAnalyticsEvent ComposeClickedAddMessageButton = new("Compose",
        "User Clicked On Add Message", "User clicked the add message button");

    public static readonly ProductAnalyticsEvent ComposeClickedRemoveMessageButton = new("Compose",
        "User Clicked On Remove Message Button", "User clicked the remove message button");

    public static readonly ProductAnalyticsEvent ComposeClickedContactDropDown = new("Compose",
        "User Clicked On Contact Drop Down", "User clicked the email / sms dropdown");

    public static readonly ProductAnalyticsEvent ComposeClickedContactOption = new("Compose",
        "User Clicked On Contact Option", "User clicked the email address or mobile number");

    /// <summary>
    /// Pairs with ComposeOpenedAssigneeSelector: opening the dropdown and picking an assignee or
    /// user group are separate events.
    /// </summary>
    public static readonly ProductAnalyticsEvent ComposeSelectedAssignee = new("Compose",
        "User Selected Assignee", "User picked an assignee or user group");

    public static readonly ProductAnalyticsEvent ComposeOpenedAssigneeSelector = new("Compose",
        "User Clicked To Open Assignee Selector", "User clicked the select assignee dropdown");

    public static readonly ProductAnalyticsEvent ComposeOpenWebScehduledMessages = new("Compose",
        "User Clicked To Open Scheduled Messages", "User clicked the link from thread to open scheduled messages web page");

    // Support

    public static readonly ProductAnalyticsEvent SupportResentVerifyEmail = new("Support",
        "Resent Verify Email", "An caltetoRxer has resent verify email to a Chain user.");

    /// <summary>
    /// Three support resend events differ only in the kind of email resent: verify, password reset,
    /// magic link.
    /// </summary>
    public static readonly ProductAnalyticsEvent SupportResentPasswordResetEmail = new("Support",
        "Resent Reset Password", "An caltetoRxer has resent password reset email to a Chain user.");

    public static readonly ProductAnalyticsEvent SupportResentMagicLinkEmail = new("Support",
        "Resent Magic Link Email", "An caltetoRxer has resent magic link email to a Chain user.");

    /// <summary>
    /// Declared after the Support events, but its group string is "Patient Thread"; position in
    /// this class has no effect on the group.
    /// </summary>
    public static readonly ProductAnalyticsEvent TicketAssignmentChanged = new("Patient Thread",
        "Changed assignment", "A conversation was assigned to a different user or team.");

    //Videoconsult

    public static readonly ProductAnalyticsEvent VideoConsultSentMessageSuccess = new("Videoconsult",
        "Sent Message", "Chain Desktop user sent a video consultation invitation.");

    /// <summary>
    /// Mirrors VideoConsultSentMessageSuccess: the "Sent Message" / "Failed to Send Message" pair
    /// reuses the names of the Sms pair, and only the "Videoconsult" group string separates them.
    /// </summary>
    public static readonly ProductAnalyticsEvent VideoConsultSentMessageFailed = new("Videoconsult",
        "Failed to Send Message",
        "Chain Desktop user tried to send a video consultation invitation but it failed, e.g. due to server failure.");

    /// <summary>
    /// Declared after the video events, but its group string is "Sms". The long description is
    /// joined with + from string literals, which the compiler combines into one constant.
    /// </summary>
    public static readonly ProductAnalyticsEvent ShowPrincipalSystemChangedWarning = new("Sms",
        "Shown principal system instance changed warning dialog",
        "The user was shown a dialog warning them that the instance of the medical record system has changed while " +
        "they were writing their message (e.g. this could happen if Altatec crashed and was restarted).");

    // AzureMonitor aggregated events

    public static readonly ProductAnalyticsEvent SmsStatusReport5MinRollingWindow =
        new("5minRollingWindow", "5minRollingWindow", "Sms Status Report 5 min Rolling Window");

    /// <summary>
    /// Each aggregated-window event uses the same text for group and name, so each forms a group on
    /// its own, separate from the "Sms" group.
    /// </summary>
    public static readonly ProductAnalyticsEvent SmsStatusReport1DayRollingWindow =
        new("1DayRollingWindow", "1DayRollingWindow", "Sms Status Report 1 day Rolling Window");

    // PatientRecordView
    public static readonly ProductAnalyticsEvent RecordViewOptIn = new("Record View Opt-in",
        "Clicked On Opt-in Button", "A user enabled Record View for their practice");

    /// <summary>
    /// "Record View" and "Record View Opt-in" are different group strings, so this download event
    /// and RecordViewOptIn do not share a group.
    /// </summary>
    public static readonly ProductAnalyticsEvent RecordViewPdfDownload = new("Record View",
        "Patient PDF downloaded", "A patient downloaded the record view info PDF");

    // Self-book (solicited appointment booking)
    public static readonly ProductAnalyticsEvent AppointmentPatientBookingInEMR = new("SolicitedAppointmentBooking", "Appointment patient booking in EMR", "A self-booked appointment was written to the clinical system");
    /// <summary>
    /// From here each event is declared on a single line. All of them use the
    /// "SolicitedAppointmentBooking" group, including the SetupPopup and AddSelfBookLinkResult
    /// fields, whose names lack that prefix.
    /// </summary>
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingComposeSectionLoaded = new("SolicitedAppointmentBooking", "Compose section loaded", "The booking link section of compose was loaded");
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingClickSendButton = new("SolicitedAppointmentBooking", "Clicked send button", "The user clicked send on a booking link message");
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingSendMessageSuccess = new("SolicitedAppointmentBooking", "Send message success", "A booking link message was sent");
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingSendMessageFail = new("SolicitedAppointmentBooking", "Send message fail", "A booking link message failed to send");
    /// <summary>
    /// Its description says the server sent the link; the compose send events above it describe
    /// user clicks and send results.
    /// </summary>
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingLinkAddedToTicket = new("SolicitedAppointmentBooking", "Link added to ticket", "The server sent a booking link in a conversation");
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingLinkSentFromBatch = new("SolicitedAppointmentBooking", "Link sent from batch", "A booking link was sent in a batch message");
    /// <summary>
    /// Describes a report of an organisation's slot availability rather than a user action, so it
    /// is not part of the compose send sequence.
    /// </summary>
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingSlotsAvailabilityReport = new("SolicitedAppointmentBooking", "Slots availability report", "The organisation's self-book slot availability was reported");
    public static readonly ProductAnalyticsEvent SolicitedAppointmentBookingDeclineWriteToRecordResult = new("SolicitedAppointmentBooking", "Decline write to record result", "A declined booking was written to the record");
    public static readonly ProductAnalyticsEvent SetupPopupOpened = new("SolicitedAppointmentBooking", "Setup popup opened", "The self-book setup popup was opened");
    public static readonly ProductAnalyticsEvent SetupPopupClosed = new("SolicitedAppointmentBooking", "Setup popup closed", "The self-book setup popup was closed");
    /// <summary>
    /// Records an attempt to move between steps of the setup popup; the description says tried, so
    /// the event alone does not show that the step changed.
    /// </summary>
    public static readonly ProductAnalyticsEvent SetupPopupUserTriedToMoveStep = new("SolicitedAppointmentBooking", "Setup popup user tried to move step", "The user tried to move a step in the self-book setup popup");
    public static readonly ProductAnalyticsEvent SetupPopupSlotTypesLoaded = new("SolicitedAppointmentBooking", "Setup popup slot types loaded", "The slot types of the self-book setup popup were loaded");
    public static readonly ProductAnalyticsEvent SetupPopupNewSlotTypeSaved = new("SolicitedAppointmentBooking", "Setup popup new slot type saved", "A new slot type was saved in the self-book setup popup");
    /// <summary>
    /// One event covers both outcomes, a link added or a failure to add it; its strings do not show
    /// which outcome occurred.
    /// </summary>
    public static readonly ProductAnalyticsEvent AddSelfBookLinkResult = new("SolicitedAppointmentBooking", "Add self-book link result", "A self-book link was added to the message, or failed to be");

    /// <summary>
    /// Built from two reflection passes over Events: public static fields first, then public static
    /// properties, both of type ProductAnalyticsEvent, joined with AddRange and projected through
    /// Item2 to the events themselves. Because this field is declared after every event field and
    /// the factory runs only when Value is first read, every field is assigned by then. A new event
    /// appears in AllEvents only if it is declared as a public static field or property of this
    /// type; a private or instance member is not picked up.
    /// </summary>
    private static readonly Lazy<ImmutableArray<ProductAnalyticsEvent>> _lazyAllEvents = LazyHelper.Create<ImmutableArray<ProductAnalyticsEvent>>(
        () => ReflectionHelper.GetAllStaticPublicFieldsOfType<ProductAnalyticsEvent>(typeof(Events))
            .AddRange(ReflectionHelper.GetAllStaticPublicPropertiesOfType<ProductAnalyticsEvent>(typeof(Events)))
            .ToImmutableArray(x => x.Item2),
        true
    );

    /// <summary>
    /// Every read returns the Lazy's value, so the reflection runs on the first read only. The
    /// ImmutableArray cannot be changed by callers, and its order is the helper's output, with
    /// fields ahead of properties.
    /// </summary>
    public static ImmutableArray<ProductAnalyticsEvent> AllEvents => _lazyAllEvents.Value;
}
