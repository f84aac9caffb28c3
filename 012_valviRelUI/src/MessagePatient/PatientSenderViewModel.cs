/*
 * Runs the send action of a patient message compose view: derived classes supply the real send,
 * the profanity check and the attachment state, while this base runs a chain of pre-send
 * confirmation dialogs and then hands the send to a workflow delegate that may also write to the
 * record. The send button calls the stored send function, which marks the session's send as in
 * progress through the message service. It then runs the checks in a fixed order: principal system
 * change, consent, attachments, failed attachments and profanity. The in-progress flag is cleared
 * whenever the chain does not succeed. Static helpers build the ordered, de-duplicated contact
 * list, map message validations to button statuses, pick the letter-count brush and filter
 * templates for quick reply.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using MessageTemplate = valviRel.ServiceLayer.Entities.MessageTemplate;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using Serilog.Events;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// Base view model for sending a message to a patient; subclasses provide SendBar, _Send and
    /// the profanity check, and may override the attachment and timer hooks.
    /// </summary>
    public abstract class PatientSenderViewModel : ViewModelBase, IPatientSenderViewModel
    {
        /// <summary>
        /// Description texts shown beside each contact option; conversation and patient-submitted
        /// entries are told apart by the item's PatientSubmitted flag.
        /// </summary>
        private const string _fromConversation = "From this current conversation";
        private const string _fromMedicalRecord = "From medical record";
        private const string _fromPatientSubmission = "Submitted by patient";
        /// <summary>
        /// Static trackers are shared by every instance, so dialog choices from all senders go to
        /// the same analytics trackers.
        /// </summary>
        protected static readonly AnalyticsSmsTracker _smsTracker = DesktopAnalytics.Tracker.Sms();
        protected static readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();

        private bool _showSpinner;
        protected readonly IMessagePatientService _messagePatientService;
        protected readonly IDialogService _dialogService;
        protected readonly SessionKey _sessionKey;
        /// <summary>
        /// Called on every send attempt, not at construction, so consent and archetype reflect the
        /// state at the moment of sending.
        /// </summary>
        private readonly GetPreSendParams _fnGetPreSendParams;
        /// <summary>
        /// Saves to the record whenever SendBar.ShouldSaveToRecord is true, without consulting
        /// whether writing is currently allowed.
        /// </summary>
        protected readonly Func<Task> _fnSendMessage;
        /// <summary>
        /// Saves only when both the caller's canWriteToRecord and SendBar.ShouldSaveToRecord are
        /// true; this is the variant given to the send button.
        /// </summary>
        protected readonly Func<bool, Task> _fnSendMessageOptionalSave;
        protected readonly AnalyticPropertyValue.AppOrigin _appOrigin;
        private PatientThreadTicket _patientThreadTicket;
        protected readonly bool _isQuickReply;
        /// <summary>
        /// Fixed text used for the TooManyLetters validation instead of the validation's own
        /// message.
        /// </summary>
        protected static string ReduceMessageLengthError = "Your message is too long to send via SMS";
        /// <summary>
        /// Ignores its argument and logs a warning naming the runtime type of the subclass.
        /// </summary>
        protected readonly Action<AnalyticPropertyValue.AppOrigin> _fnWarnOnInvocation;

        /// <summary>
        /// Abstract, and read only inside the send lambdas when they run, so a subclass may create
        /// it after this base constructor has finished.
        /// </summary>
        public abstract valviRel.UI.MessagePatient.Compose.ISendBarViewModel SendBar { get; }
        public PatientAdviceButtonViewModel SendMessage { get; }

        public bool ShowSpinner
        {
            get => _showSpinner;
            set => this.SetProperty(ref _showSpinner, value, nameof(ShowSpinner));
        }

        public PatientThreadTicket PatientThreadTicket
        {
            get => _patientThreadTicket;
            set => this.SetProperty(ref _patientThreadTicket, value, nameof(PatientThreadTicket));
        }

        protected abstract bool _MessageContainsProfaneLanguage();

        /// <summary>
        /// Stores the services and wires the send functions and the send button; nothing here calls
        /// into the service.
        /// </summary>
        protected PatientSenderViewModel
        (
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            CompleteWorkflowDelegate completeWithSendAndWriteToRecord,
            SessionKey sessionKey,
            GetPreSendParams fnGetPreSendParams,
            AnalyticPropertyValue.AppOrigin appOrigin,
            IObservable<bool> obsCanWriteToRecord,
            IDesktopSchedulerProvider schedulerProvider
        )
        {
            _messagePatientService = messagePatientService;
            _dialogService = dialogService;
            _sessionKey = sessionKey;
            _fnGetPreSendParams = fnGetPreSendParams;
            // SendBar is read when the lambda runs, not here, so the save choice is taken at the
            // moment of each send.
            _fnSendMessage = () => _SendMessage(completeWithSendAndWriteToRecord, SendBar.ShouldSaveToRecord);
            _fnSendMessageOptionalSave = async canWriteToRecord => await _SendMessage(completeWithSendAndWriteToRecord, canWriteToRecord && SendBar.ShouldSaveToRecord);
            _appOrigin = appOrigin;
            _isQuickReply = appOrigin == AnalyticPropertyValue.AppOrigin.QuickReply;
            // The button gets the variant that also requires obsCanWriteToRecord's value, and
            // presumably uses the scheduler provider for that observable.
            SendMessage = PatientAdviceButtonViewModel.Create(_fnSendMessageOptionalSave, obsCanWriteToRecord, schedulerProvider);
            _fnWarnOnInvocation = _ => Log.Warning("Unexpected invocation. Type: {Type}", GetType().FullName);
        }

        /// <summary>
        /// Defaults to false, so the attachment confirmation dialog is skipped unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual bool _AreDocumentsAttached() => false;

        /// <summary>
        /// Defaults to false, so the failed-attachment dialog is skipped unless overridden.
        /// </summary>
        protected virtual bool _AreDocumentsInErrorStateAttached() => false;

        /// <summary>
        /// Performs the actual send; only Success and Error of the result are read, inside the
        /// workflow callback.
        /// </summary>
        protected abstract Task<Result> _Send();

        /// <summary>
        /// Hook run right after the send is marked in progress, before any dialog; empty by
        /// default.
        /// </summary>
        protected virtual void _TrackActionTimer()
        {
        }

        /// <summary>
        /// Sets the delivery type first and then the matching address; an unknown type throws only
        /// after the delivery type has already been updated.
        /// </summary>
        protected void _UpdateServiceLayerContactDetails(ContactMethodListItem value)
        {
            _messagePatientService.UpdateMessageDeliveryType(_sessionKey, value.Type);
            switch (value.Type)
            {
                case PatientAdviceMessageDelivery.Sms:
                    _messagePatientService.UpdateMobileNumber(_sessionKey, value.ContactAddress);
                    break;
                case PatientAdviceMessageDelivery.Email:
                    _messagePatientService.UpdateEmailAddress(_sessionKey, value.ContactAddress);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds the selectable contact list: medical record SMS and email first, then
        /// conversation items, then sorts and removes duplicates by address.
        /// </summary>
        protected static ImmutableArray<ContactMethodListItem> _BuildContactList(string smsNumber, string emailAddress, bool patientAdviceOnEmailEnabled, ImmutableArray<PatientThreadTicket.ContactItem> contactItems)
        {
            var list = new System.Collections.Generic.List<ContactMethodListItem>();

            // The sanitised number, not the raw input, is stored, so a record number and a
            // conversation number in different formats can collapse into one entry.
            var sanitisedMedicalRecordNumber = MobileNumberHelper.SanitiseUkMobileNumber(smsNumber);

            if (sanitisedMedicalRecordNumber.Success)
            {
                list.Add(new ContactMethodListItem(sanitisedMedicalRecordNumber.Result, _fromMedicalRecord, ContactMethodSource.MedicalRecord, PatientAdviceMessageDelivery.Sms, false, null));
            }

            // Record email appears only when the address is valid and email advice is enabled;
            // invalid or disabled email is silently left out.
            if (EmailHelper.IsValidEmailAddress(emailAddress) && patientAdviceOnEmailEnabled)
            {
                list.Add(new ContactMethodListItem(emailAddress, _fromMedicalRecord, ContactMethodSource.MedicalRecord, PatientAdviceMessageDelivery.Email, false, null));
            }

            // Conversation items that fail validation map to null and are removed by WhereNotNull,
            // so bad entries never reach the list.
            list.AddRange(contactItems.Select(contactItem =>
            {
                switch (contactItem.ContactMethodType)
                {
                    case PatientAdviceMessageDelivery.Sms:

                        var sanitisedContactAddress = MobileNumberHelper.SanitiseUkMobileNumber(contactItem.ContactAddress);

                        if (sanitisedContactAddress.Success == false)
                        {
                            // An unparseable mobile number is dropped rather than shown.
                            return null;
                        }

                        // Patient-submitted SMS items get their own description and source; email
                        // items are always labelled as coming from the conversation.
                        var description = contactItem.PatientSubmitted
                            ? _fromPatientSubmission
                            : _fromConversation;

                        var source = contactItem.PatientSubmitted
                            ? ContactMethodSource.PatientSubmission
                            : ContactMethodSource.Conversation;

                        var isPreferred = contactItem.IsPreferred;

                        return new ContactMethodListItem(sanitisedContactAddress.Result, description, source, PatientAdviceMessageDelivery.Sms, isPreferred, contactItem.LastCreatedAt);
                    case PatientAdviceMessageDelivery.Email:

                        // Email items require the feature flag just as record email does, so
                        // disabling it removes every email option.
                        if (patientAdviceOnEmailEnabled == false || EmailHelper.IsValidEmailAddress(contactItem.ContactAddress) == false)
                        {
                            return null;
                        }

                        return new ContactMethodListItem(contactItem.ContactAddress, _fromConversation, ContactMethodSource.Conversation, PatientAdviceMessageDelivery.Email, false, contactItem.LastCreatedAt);
                    default:
                        // Unknown delivery types are logged and dropped instead of throwing,
                        // unlike _UpdateServiceLayerContactDetails.
                        Log.Error("Unexpected PatientThreadTicket.ContactMethodType: {contactMethodType}", contactItem.ContactMethodType);
                        return null;
                }
            }).WhereNotNull());

            // Sort order is preferred first, then most recent LastCreatedAt (null, as on record
            // entries, sorts as smallest and so comes last), then Source order. Duplicates by
            // address are collapsed after this sort, so which entry survives depends on it.
            return list
                .OrderByDescending(x => x.IsPreferred)
                .ThenByDescending(x => x.LastCreatedAt)
                .ThenBy(x => x.Source)
                .DistinctByField(x => x.ContactAddress).ToImmutableArray();
        }

        /// <summary>
        /// Turns each validation into button statuses, then adds a contact or consent status. For
        /// example, a single Valid validation adds nothing in the switch, so it adds either an
        /// empty-text error (when the incoming status text is one of the invalid-contact messages)
        /// or the consent-coded status.
        /// </summary>
        protected ImmutableArray<AdviceButtonStatus> _MapValidationsToButtonStatuses(AdviceButtonStatus buttonStatus, MessageValidations<MessageValidity> validations, CommunicationConsent communicationConsent)
        {
            var buttonStatuses = new System.Collections.Generic.List<AdviceButtonStatus>();

            foreach (var validation in validations.Validations)
            {
                switch (validation.Validity)
                {
                    case MessageValidityType.NoContent:
                    case MessageValidityType.IncompleteTemplate:
                    case MessageValidityType.InvalidClinicianMobile:
                    case MessageValidityType.DocumentUploadInProgress:
                    case MessageValidityType.PatientMissingDateOfBirth:
                    case MessageValidityType.InvalidFloreyTemplate:
                        // A null message becomes an empty string, so the error status still
                        // carries text.
                        buttonStatuses.Add(AdviceButtonStatus.CreateError(validation.Message ?? string.Empty, _appOrigin));
                        break;
                    case MessageValidityType.FloreyWarning:
                        buttonStatuses.Add(AdviceButtonStatus.CreateVisible(validation.Message ?? string.Empty, AdviceButtonStatusTextType.Info, true, _appOrigin));
                        break;
                    case MessageValidityType.TooManyLetters:
                        buttonStatuses.Add(AdviceButtonStatus.CreateError(ReduceMessageLengthError, _appOrigin));
                        break;
                    case MessageValidityType.Valid:
                        break;
                    default:
                        // A validity type not listed here throws, so new types must be mapped
                        // before they are produced.
                        throw new ArgumentOutOfRangeException(nameof(validation.Validity), validation.Validity, null);
                }

                // Runs once per validation and only while no collected status is disabled, so an
                // earlier blocking error suppresses the contact or consent status.
                if (buttonStatuses.None(x => !x.IsEnabled))
                {
                    buttonStatuses.Add(_IsInvalidContactMessage(buttonStatus.StatusText) ? AdviceButtonStatus.CreateError(string.Empty, _appOrigin) : ConsentCodeViewModelValidity.WithConsentCode(buttonStatus, communicationConsent, _appOrigin));
                }
            }

            // Distinct removes statuses equal under AdviceButtonStatus equality, which can arise
            // because the contact status may be added once per validation.
            return buttonStatuses.Distinct().ToImmutableArray();
        }

        /// <summary>
        /// Red when any validation reports too many letters, otherwise the neutral grey.
        /// </summary>
        protected static SolidColorBrush _GetTextMessageLetterInfoBrush(ImmutableArray<MessageValidity> validitations)
        {
            return validitations.Any(x => x.Validity == MessageValidityType.TooManyLetters) ? BrushesHelper.Red.Intensity100 : BrushesHelper.GreyScale.Zinc;
        }

        /// <summary>
        /// Exact text comparison, so any change to these validation messages elsewhere stops this
        /// match.
        /// </summary>
        protected static bool _IsInvalidContactMessage(string message)
        {
            return message == "Please enter a valid UK mobile number" || message == "Please enter a valid email address";
        }

        /// <summary>
        /// Clears the in-progress flag only on failure; on a successful send it is cleared inside
        /// the send callback.
        /// </summary>
        private async Task _SendMessage(CompleteWorkflowDelegate completeWithSendAndWriteToRecord, bool willAttemptWriteToRecord)
        {
            var sendSucceeded = await _PerformPreSendChecksThenSend(willAttemptWriteToRecord, completeWithSendAndWriteToRecord);

            if (sendSucceeded == false)
            {
                // Also runs when the user backs out of any dialog, so the send button is not left
                // in its busy state.
                _messagePatientService.UpdateIsSendInProgress(_sessionKey, false);
            }
        }

        /// <summary>
        /// Returns false when the user backs out of any dialog or the send fails, and true only
        /// when the workflow delegate reports success.
        /// </summary>
        private async Task<bool> _PerformPreSendChecksThenSend(bool willAttemptWriteToRecord, CompleteWorkflowDelegate completeWithSendAndWriteToRecord)
        {
            _messagePatientService.UpdateIsSendInProgress(_sessionKey, true);

            _TrackActionTimer();

            // Local copy captured by the send callback below.
            var sessionKey = _sessionKey;

            if (await _WarnIfPrincipleSystemInstanceHasChanged(sessionKey) == false)
            {
                return false;
            }

            // Null means no consent prompt is needed.
            var consentWarning = _GetConsentWarning();


            if (consentWarning.HasValue)
            {
                var (headerOption, messageOption, affirmativeOption, negativeOption) = consentWarning.Value;

                // Only an Affirmative result counts as consent; closing the dialog yields Negative
                // through DialogResultOnCancel and returns to compose.
                var didPatientConsent = await _dialogService.CreateMessageDialog(headerOption, messageOption, MessageDialogStyle.AffirmativeAndNegative,
                    ex => MessageDialogResult.Affirmative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = affirmativeOption,
                        NegativeButtonText = negativeOption,
                        DefaultButtonFocus = MessageDialogResult.Affirmative,
                        DialogResultOnCancel = MessageDialogResult.Negative
                    }) == MessageDialogResult.Affirmative;

                _smsTracker.TrackConsentDeclinedDialogChoice(didPatientConsent);

                //patient does not want the modality - return to compose message
                if (didPatientConsent == false)
                {
                    return false;
                }
            }


            if (_AreDocumentsAttached())
            {
                // Affirmative is "Send message" here; cancelling maps to Negative and returns to
                // the message.
                var shouldSendWithDocument = await _dialogService.CreateMessageDialog("Are you sure you're sending this attachment to the right patient?", "You've attached a document, which could contain sensitive patient information.\n\nIf you're not sure, you can go back to the message and click ‘Preview’ to check that the attachment is for the right patient.", MessageDialogStyle.AffirmativeAndNegative,
                    ex => MessageDialogResult.Negative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Send message",
                        NegativeButtonText = "Back to message",
                        DefaultButtonFocus = MessageDialogResult.Affirmative,
                        DialogResultOnCancel = MessageDialogResult.Negative
                    }) == MessageDialogResult.Affirmative;

                _smsTracker.TrackSendMessageWithDocumentDialogChoice(shouldSendWithDocument);

                if (shouldSendWithDocument == false)
                {
                    return false;
                }
            }

            if (_AreDocumentsInErrorStateAttached())
            {
                // Buttons are reversed: Negative is "Send anyway", so sending continues only on
                // Negative, and cancel gives Affirmative, meaning back to the message.
                var shouldSendWithErrorAttachment = await _dialogService.CreateMessageDialog("Document not attached - do you want to try again?", "It looks like you tried to add an attachment, but it failed to attach.\n\nWould you like to go back to your message and try to add the attachment again?", MessageDialogStyle.AffirmativeAndNegative,
                    ex => MessageDialogResult.Negative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Back to message",
                        NegativeButtonText = "Send anyway",
                        DefaultButtonFocus = MessageDialogResult.Negative,
                        DialogResultOnCancel = MessageDialogResult.Affirmative
                    }) == MessageDialogResult.Negative;

                _smsTracker.TrackSendMessageWithErrorAttachmentDialogChoice(shouldSendWithErrorAttachment);

                if (shouldSendWithErrorAttachment == false)
                {
                    return false;
                }
            }

            // Also reversed: Negative is "Send message" and is the default focus, while cancel
            // returns to the message.
            if (_MessageContainsProfaneLanguage())
            {
                var shouldSendWithProfanity = await _dialogService.CreateMessageDialog("Check your spelling", "Potentially offensive language. Continue send?\n\nIt looks like there is potentially offensive or inappropriate language in your message. Please review your message and spelling before sending."
                    , MessageDialogStyle.AffirmativeAndNegative, ex => MessageDialogResult.Affirmative, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Back to message",
                        NegativeButtonText = "Send message",
                        DefaultButtonFocus = MessageDialogResult.Negative,
                        DialogResultOnCancel = MessageDialogResult.Affirmative
                    }) == MessageDialogResult.Negative;

                _smsTracker.TrackSendMessageWithProfaneLanguageDialogChoice(shouldSendWithProfanity);

                if (shouldSendWithProfanity == false)
                {
                    return false;
                }
            }

            // The delegate receives the save decision and a send callback; its returned bool
            // becomes this method's result.
            return await completeWithSendAndWriteToRecord(willAttemptWriteToRecord, async () =>
            {
                // The spinner is shown only around _Send itself, after all dialogs have been
                // answered.
                ShowSpinner = true;

                var result = await _Send();

                // Cleared before the result is checked, on both success and failure; on failure
                // _SendMessage clears it again.
                _messagePatientService.UpdateIsSendInProgress(sessionKey, false);

                ShowSpinner = false;

                if (result.Success)
                {
                    return true;
                }

                // A null, empty or whitespace error is replaced by a generic retry message.
                var errorMessage = result.Error.IsNullEmptyOrWhiteSpace() ? "An error occurred when trying to send your message. Please go back to your message and try sending it again.\n\n If this keeps happening, please get in touch with our support team." : result.Error;

                await _dialogService.CreateMessageDialog("We couldn't send your message", errorMessage, MessageDialogStyle.Affirmative,
                    ex => MessageDialogResult.Canceled, new MetroDialogSettings
                    {
                        AffirmativeButtonText = "Back to message",
                    });

                // Returns false after the error dialog so the caller knows the send did not
                // happen.
                return false;
            });
        }

        /// <summary>
        /// Returns header, message, affirmative and negative button texts for the consent dialog,
        /// or null when no prompt is needed.
        /// </summary>
        private (string, string, string, string)? _GetConsentWarning()
        {
            var (consent, shouldPromptBannerHandlerPhoneMessage, archetype) = _fnGetPreSendParams();

            // When the pre-send parameters say not to prompt, consent is not examined at all.
            if (!shouldPromptBannerHandlerPhoneMessage)
                return null;

            var messageModeString = archetype?.GetDescription();

            // Any archetype other than Sms, including null, is checked against email consent.
            var modeConsent = archetype == PatientAdviceMessageDelivery.Sms ? consent.SmsConsent : consent.EmailConsent;

            // Missing or still-loading consent still prompts, with a distinct loading message.
            if (modeConsent == null || !modeConsent.IsLoaded)
            {
                return ($"Patient consent information hasn't loaded yet",
                    $"Information about whether this patient has consented to receiving messages is still loading from the clinical system.\n\nDo you still want to send this message or go back and check the consent information?",
                    $"Send message",
                    "Back to message");
            }

            switch (modeConsent.GetAggregate())
            {
                case CommunicationConsent.ConsentAggregate.AllDeclined:

                    return ($"Patient may not want to receive this message",
                        $"This patient has previously declined consent to receive {messageModeString} messages.\n\nDo you still want to send this message?",
                        "Send message",
                        "Back to message");

                case CommunicationConsent.ConsentAggregate.Mixed:

                    return ($"Patient may not want to receive this message",
                        $"This patient has both given and declined consent to receive {messageModeString} messages.\n\nDo you still want to send this message?",
                        "Send message",
                        "Back to message");

                // Any other aggregate needs no prompt.
                default:

                    return null;

            }
        }

        /// <summary>
        /// Returns false only when the principal system instance changed and the user chose to go
        /// back.
        /// </summary>
        private async Task<bool> _WarnIfPrincipleSystemInstanceHasChanged(SessionKey sessionKey)
        {
            var (principalSystemInstanceHasChanged, principalSystemType) = _messagePatientService.GetPrincipalSystemInstanceChangeInfo(sessionKey);

            if (principalSystemInstanceHasChanged)
            {
                // No cancel result is set, so any result other than Affirmative, including a
                // cancelled dialog, counts as choosing to send.
                var shouldSend = await _dialogService.CreateMessageDialog("Do we still have the right patient open?",
                                     "Our connection to " + principalSystemType.GetDescription() +
                                     " was interrupted, so we can't check if the patient you're currently messaging is the right one.\n\nIf you intended to message a different patient, please close and re-open this window.", MessageDialogStyle.AffirmativeAndNegative,
                                     ex => MessageDialogResult.Affirmative, new MetroDialogSettings
                                     {
                                         AffirmativeButtonText = "Back to message",
                                         NegativeButtonText = "Send message",
                                         DialogMessageFontSize = 12
                                     }) != MessageDialogResult.Affirmative;

                _smsTracker.TrackShownPricipalSystemChangedWarningDialog(shouldSend);

                if (shouldSend == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Filters templates for the compose view; Florey templates are identified by their source.
        /// </summary>
        protected static ImmutableArray<MessageTemplate> _GetMessageTemplates(bool isQuickReply, bool onlyShowSelfBookCompatible, ImmutableArray<MessageTemplate> messageTemplates)
        {
            var floreyMessageTemplates = messageTemplates.Where(x => MessageTemplate.IsFloreyTemplate(x.Source)).Select(_AppendHeadingToTitle);
            var customMessageTemplates = messageTemplates.Where(template => MessageTemplate.IsFloreyTemplate(template.Source) == false).ToImmutableArray();
            var customMessageTemplatesWithoutSelfBook = customMessageTemplates.Where(x => !x.HasSelfBookTemplateSnomed);

            // Outside quick reply every non-Florey template is returned, self-book ones included,
            // and Florey ones never.
            if (isQuickReply == false)
            {
                return customMessageTemplates;
            }

            // With onlyShowSelfBookCompatible true, only non-Florey templates without the
            // self-book flag are returned and Florey is excluded. Otherwise self-book templates
            // are dropped except the custom template's id, and the Florey templates follow with
            // prefixed titles.
            return onlyShowSelfBookCompatible
                ? customMessageTemplatesWithoutSelfBook.ToImmutableArray()
                : customMessageTemplates
                    .Where(template => !template.HasSelfBookTemplateSnomed || template.Id == valviRel.Domain.MultiMessageTemplate.CustomTemplate.Id)
                    .Concat(floreyMessageTemplates)
                    .ToImmutableArray();
        }

        /// <summary>
        /// Builds a copy with "Florey - " prefixed to the title, keeping id, source, path and
        /// availability state.
        /// </summary>
        private static MessageTemplate _AppendHeadingToTitle(MessageTemplate template)
        {
            return new MessageTemplate(template.Id, "Florey - " + template.Title, template.Source, template.Path, template.FloreyAvailabilityState, false);
        }

        /// <summary>
        /// Opens template management through PerformSafe, which is given a failure message and the
        /// Error log level.
        /// </summary>
        protected static Task _OpenManageTemplates(IChainWebAppService chainWebAppService)
        {
            return PerformSafe.PerformTask(chainWebAppService.OpenManageUserTemplates, "Failed to open manage user templates", LogEventLevel.Error);
        }
    }
}
