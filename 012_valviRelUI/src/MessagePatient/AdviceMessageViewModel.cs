/*
 * Backs the editor for one advice message to a patient: body and sign-off text, an attachment
 * control, a send-time picker and a patient-response checkbox. User edits go out through typing
 * updaters and IMessagePatientService calls, each keyed by the session key and the message id.
 * State comes back from the message observable, the app settings and the feature limits. These are
 * merged in one Dispatcher subscription that refreshes the display properties. Update pushes
 * externally produced message state into the fields without writing it back, and Dispose tears
 * down every subscription and child view model the constructor built.
 */
namespace valviRel.UI.MessagePatient
{
	using Valvirel.Library.Extensions;
    using valviRel.Desktop.Shared.MessageValidation;
    using valviRel.ServiceLayer.Entities;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.Services;
    using valviRel.Shared.Attachments;
    using valviRel.Shared.Classes;
    using valviRel.Shared.Constants;
    using valviRel.UI.MessagePatient.Compose;
    using valviRel.UI.Shared;
    using valviRel.UI.Shared.Attachments;
    using valviRel.UI.Shared.Extensions;
    using Valvirel.Library.Extensions.Analytics;
    using Valvirel.Library.Extensions.Analytics.Trackers;
    using MahApps.Metro.Controls.Dialogs;
    using Serilog.Events;
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    public class AdviceMessageViewModel : ViewModelBase, IAdviceMessageViewModel, IDisposable
    {
        /// <summary>
        /// Filled with a feature name in the state subscription and shown only when the limits flag
        /// is on but the service reports no remaining count.
        /// </summary>
        private static readonly string _smsLimitWarningTemplate = "{0} will be limited to 20 per week from April 1st 2021. Upgrade to get unlimited.";
        /// <summary>
        /// Wraps a remaining count in brackets, so a remaining value of 5 gives "(5)".
        /// </summary>
        private static readonly string _counterLabelTemplate = "({0})";
        /// <summary>
        /// Static, so one tracker instance is shared by every message view model.
        /// </summary>
        private static readonly AnalyticsSmsTracker _analyticsSmsTracker = DesktopAnalytics.Tracker.Sms();

        /// <summary>
        /// Two typing updaters, one per editable text box, each pairing outgoing user text with
        /// incoming store text.
        /// </summary>
        private readonly TextBoxTypingUpdater _textBoxTypingUpdater;
        private readonly TextBoxTypingUpdater _textSignoffBoxTypingUpdater;
        private readonly IDisposable _disposable;
        private readonly IMessagePatientService _messagePatientService;
        private readonly IDialogService _dialogService;
        private readonly IUriOpenerService _uriOpenerService;
        /// <summary>
        /// Together with _id, this identifies the message that every service update call targets.
        /// </summary>
        private readonly SessionKey _sessionKey;
        private readonly string _id;
        private readonly bool _isQuickReply;

        private string _textMessageBody;
        private string _textMessageGeneratedLinks;
        private string _textMessageGeneratedHeader;
        private string _textMessageSignoff;
        private string _textMessageLetterInfoShort;
        private string _textMessageLetterInfoExtended;
        private string _textMessageTail;
        /// <summary>
        /// Starts true so the checkbox is usable before the first feature-limits value arrives.
        /// </summary>
        private bool _patientResponseCheckboxAvailable = true;
        /// <summary>
        /// Set only by the save callbacks of the two typing updaters and never reset, so it records
        /// whether the body or the sign-off was ever saved.
        /// </summary>
        private bool _didEditMessage;
        private bool _patientResponseFeatureEnabled;
        private bool _patientResponseCheckboxState;
        private string _patientResponseCheckboxRemainingText;
        private IRichLabelViewModel _patientResponseSmsLimitsLabel;
        private bool _documentsFeatureEnabled;
        private Brush _textMessageLetterInfoBrush;
        private readonly Action _onTextTyping;
        public AdviceMessageViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            ISettingsService settingsService,
            IClinicalSystemService clinicalSystemService,
            IAttachmentService attachmentService,
            IChainWebAppService chainWebAppService,
            PatientSessionKey sessionKey,
            AdviceMessage adviceMessage,
            AttachmentsFromProvider attachmentsFromProvider,
            Func<IObservable<AdviceMessage>> fnGetObservableAdviceMessageState,
            Func<IObservable<MessagePatientState>> fnGetObsPatientState,
            DateTime dateTimeNow,
            ISelectAssigneeViewModel assignTo,
            bool isQuickReply,
            Action onAddSelfBookLink,
            ISelfBookConfigurationService selfBookConfigurationService,
            Action onTextTyping)
        {
            _messagePatientService = messagePatientService;
            _dialogService = dialogService;
            _uriOpenerService = uriOpenerService;
            _sessionKey = sessionKey;
            _isQuickReply = isQuickReply;
            _id = adviceMessage.Id;
            _textMessageGeneratedHeader = adviceMessage.MessageGeneratedHeader;
            _textMessageBody = adviceMessage.MessageBody;
            _textMessageGeneratedLinks = adviceMessage.MessageGeneratedLinks;
            _textMessageSignoff = adviceMessage.MessageSignoff;
            _textMessageTail = adviceMessage.MessageTail;
            _patientResponseCheckboxState = adviceMessage.ShouldAllowPatientResponse;
            _onTextTyping = onTextTyping;
            // The first lambda saves user text to the service and marks the message edited. The
            // second writes store text straight to the backing field, bypassing the
            // TextMessageBody setter so incoming text is not routed back into UpdateText.
            _textBoxTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableAdviceMessageState().Select(x => x.MessageBody),
                msg =>
                {
                    _messagePatientService.UpdateSingleMessageBody(_sessionKey, _id, msg);
                    _didEditMessage = true;
                },
                msg => SetPropertyExplicit(ref _textMessageBody, msg, nameof(TextMessageBody)));

            // Same wiring as the body updater, but for the sign-off. Both updaters feed the same
            // _didEditMessage flag.
            _textSignoffBoxTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableAdviceMessageState().Select(x => x.MessageSignoff),
                msg =>
                {
                    _messagePatientService.UpdateSingleMessageSignoff(_sessionKey, _id, msg);
                    _didEditMessage = true;
                },
                msg => SetPropertyExplicit(ref _textMessageSignoff, msg, nameof(TextMessageSignoff)));

            var supportedFileExtensions = MessagePatientDocumentAttachConstants.SupportedFileExtensions;
            // Each supported extension yields two patterns: an extension e gives both "*e" and
            // "*e.xx2" in the one dialog filter.
            var supportedFileExtensionsFormatted = supportedFileExtensions.Select(x => $"*{x}").Concat(supportedFileExtensions.Select(x => $"*{x}.xx2"));
            var fileExtensionFilters = ImmutableArray.Create(new DialogFilter("Supported documents", supportedFileExtensionsFormatted.ToImmutableArray()));

            var sessionKeyPatientIdentity = sessionKey.PatientIdentity;
            // The lambdas below supply the attach-click tracking and the upload, remove and
            // preview handlers. The rest are positional options for the control.
            var attachFile = new AttachFileControlViewModel(
                schedulerProvider,
                clinicalSystemService,
                dialogService,
                attachmentService,
                attachmentsFromProvider,
                settingsService,
                systemCalls,
                uriOpenerService,
                sessionKeyPatientIdentity,
                1,
                3145728L,
                false,
                "Message Patient",
                fileExtensionFilters,
                () => _analyticsSmsTracker.TrackClickedAttachFile(),
                async (att, cancellationTokenSource) =>
                {
                    // Uploads go through the service for this message. A failed result shows a
                    // dialog with the error and helper text on separate lines, and the handler
                    // returns false.
                    var uploadResult = await _messagePatientService.UpdateSingleMessageUploadDocumentAsync(_sessionKey, _id, att);
                    if (!uploadResult.Success)
                    {
                        await _CreateMessageDialog("Upload failed", $"{uploadResult.Error}\n{uploadResult.HelperText}");
                        return false;
                    }

                    // Attachment analytics are recorded only after a successful upload, and the
                    // handler then returns true.
                    _analyticsSmsTracker.TrackAttachedFile(att.Type.GetDescription(), att.Size.ConvertToReadableFormat(), att.FileExtension, att.Checksum);
                    return true;
                },
                att =>
                {
                    _analyticsSmsTracker.TrackRemoveAttachedFile();
                    _messagePatientService.UpdateSingleMessageRemoveAttachment(_sessionKey, _id, att);
                },
                async att =>
                {
                    _analyticsSmsTracker.TrackClickedPreviewAttachment(att.Checksum, "Document");
                    // Template attachments are opened through the web app service by their
                    // template ids, with no temp file written.
                    if (att.Type == AttachmentSourceType.TemplateAttachment)
                    {
                        await chainWebAppService.OpenTemplateAttachment(att.TemplateId.Value, att.TemplateAttachmentId.Value);
                        return;
                    }

                    // Spaces are stripped from the name before DocmanExtensionHelper maps it, so
                    // "my file" becomes "myfile" before mapping.
                    var tempfileTitle = DocmanExtensionHelper.MapDocmanFileName(att.FileName.Replace(" ", string.Empty));
                    var downloadFilePath = attachmentService.GenerateDocumentPreviewTempFile(att.Contents, tempfileTitle);

                    // A failed temp-file write ends the preview with a dialog, and no process is
                    // started.
                    if (!downloadFilePath.Success)
                    {
                        await _CreateMessageDialog("Preview failed", "Failed to save the preview file to your computer, please check that you have enough available memory");
                        return;
                    }

                    // PerformWithBool turns a failure to start a viewer into false, logged at
                    // Information level with the extension. The user then sees a dialog that names
                    // the uppercased extension.
                    var previewSuccessful = PerformSafe.PerformWithBool(
                        () => systemCalls.StartProcess(downloadFilePath.Result),
                        $"MessagePatient: Unable to start process to preview document with extension: {att.FileExtension}",
                        LogEventLevel.Information);

                    if (!previewSuccessful)
                    {
                        await _CreateMessageDialog(
                            title: "You need a different program to preview this attachment",
                            message: $"To preview this attachment, you'll need to have another program installed that can open: {att.FileExtension.ToUpper()}");
                    }
                },
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                true,
                false,
                fnAddAttachment => new MessagePatientLinkSelectorViewModel(
                     schedulerProvider,
                     messagePatientService,
                     fnGetObservableAdviceMessageState().Select(x => x.Link),
                     link => messagePatientService.UpdatedSingleMessageNhsChoicesLink(_sessionKey, _id, link),
                     fnAddAttachment,
                     _GetAllLinks(),
                     _ClickLink),
                true,
                null,
                null,
                () => settingsService
                    .GetObservableAppSettings(true)
                    .Select(settings => settings.IsFeatureEnabled(FeatureName.SelfBookFromComposeSendLink))
                    .CombineLatest(
                        fnGetObsPatientState(),
                        selfBookConfigurationService.GetSelfBookScheduleAllowedWeeksIntoFuture().ToObservable(),
                        _ShouldShowSelfBookButton),
                onAddSelfBookLink,
                null);
            // Assigned before _HandlePreloadedAttachments, which uses the AttachFile property
            // rather than its parameter for the link and patient-response attachments.
            AttachFile = attachFile;

            _HandlePreloadedAttachments(attachFile, adviceMessage, _isQuickReply);

            var defaultNextMorningSendTime = _GetDefaultNextMorningSendTime(dateTimeNow, adviceMessage);

            var scheduleDateDropdownMenu = new FullScheduleDateDropdownMenu(
                adviceMessage.Order,
                adviceMessage.SelectedSchedule,
                defaultNextMorningSendTime,
                _dialogService,
                getSendTime: () => ScheduleDateViewModel.SendDateTime,
                fnUpdateMessageSendTime: _UpdateSendTime,
                schedulerProvider: schedulerProvider,
                fnGetState: fnGetObsPatientState,
                showScheduleSelector: true);
            ScheduleDateViewModel = new ScheduleDateViewModel(scheduleDateDropdownMenu, dateTimeNow, adviceMessage.SendDateTime, true, "Choose when to send this message");

            // The three feature flags travel as one tuple, and DistinctUntilChangedSafe keeps an
            // unchanged triple from re-triggering the state subscription.
            IObservable<(bool, bool, bool)> getObsSettingsTuple = settingsService
                .GetObservableAppSettings()
                .Select(settings => (
                    settings.IsFeatureEnabled(FeatureName.PatientResponse),
                    settings.IsFeatureEnabled(FeatureName.AllowDocumentAttachments),
                    settings.IsFeatureEnabled(FeatureName.SmsLimitsOnAttachmentsAndPatientResponse)))
                .DistinctUntilChangedSafe();

            // StartWith gives the attachment stream an initial value, so the combination can emit
            // before any attachment activity. ObserveOn moves the handler to the Dispatcher
            // because it sets bound properties.
            var subState = getObsSettingsTuple
                .CombineLatest(fnGetObservableAdviceMessageState(), attachFile.GetObservable().StartWith(AttachmentValidationNotification.NoWorkflowInProgress), _messagePatientService.GetObservableFeatureLimits(), (settings, adviceState, attachments, limits) => (settings, adviceState, attachments, limits))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(data =>
                {
                    // The attachment notification is discarded here. The limits are read later
                    // through data.limits.
                    var ((patientResponseEnabled, documentAttachmentEnabled, limitsEnabled), adviceState, _, _) = data;
                    DocumentsFeatureEnabled = documentAttachmentEnabled;
                    TextMessageTail = adviceState.MessageTail;
                    TextMessageGeneratedLinks = adviceState.MessageGeneratedLinks.WithContentOrNull();
                    TextMessageGeneratedHeader = adviceState.MessageGeneratedHeader.WithContentOrNull();
                    _UpdateTextMessageLetterInfo(adviceState.Validations);
                    // The backing field is set directly and change is raised explicitly, so
                    // store-originated values skip the setter's analytics and service write.
                    _patientResponseCheckboxState = adviceState.ShouldAllowPatientResponse;
                    OnPropertyChangedExplicit(nameof(PatientResponseCheckboxState));
                    PatientResponseFeatureEnabled = patientResponseEnabled;

                    var smsPatientResponseRemaining = data.limits.SmsPatientResponseRemaining;
                    // A null remaining count means no limit applies. The counter text is then
                    // cleared and the checkbox made available.
                    var shouldShowSmsLimitInfoForPatientResponse = smsPatientResponseRemaining.HasValue;
                    if (shouldShowSmsLimitInfoForPatientResponse)
                    {
                        PatientResponseCheckboxRemainingText = string.Format(_counterLabelTemplate, smsPatientResponseRemaining);
                        // Availability is recomputed only while unchecked. With 0 remaining and
                        // the box unchecked, it becomes unavailable. With 0 remaining and the box
                        // checked, the previous availability is kept.
                        if (!PatientResponseCheckboxState)
                        {
                            PatientResponseCheckboxAvailable = smsPatientResponseRemaining > 0;
                        }
                    }
                    else
                    {
                        PatientResponseCheckboxRemainingText = null;
                        PatientResponseCheckboxAvailable = true;
                    }

                    DocumentsFeatureEnabled = documentAttachmentEnabled;

                    var smsAttachmentsRemaining = data.limits.SmsAttachmentsRemaining;
                    var shouldShowSmsLimitInfoForAttachments = smsAttachmentsRemaining.HasValue;

                    // Attachments follow the same rule: a null remaining count clears the counter
                    // text, and the raw value is passed on as the limit.
                    AttachFile.SetButtonRemainingText(shouldShowSmsLimitInfoForAttachments ? string.Format(_counterLabelTemplate, smsAttachmentsRemaining) : null);
                    AttachFile.SetRemainingLimit(smsAttachmentsRemaining);

                    // Example: with the limits flag on and a null patient-response count, a
                    // warning label is built from the template with "Patient responses". With a
                    // count present, the label is created with a false flag.
                    PatientResponseSmsLimitsLabel = RichLabelViewModel.CreateLimitWarningLabel(limitsEnabled && !shouldShowSmsLimitInfoForPatientResponse, string.Format(_smsLimitWarningTemplate, "Patient responses"));
                    AttachFile.SetButtonLimitLabel(limitsEnabled && !shouldShowSmsLimitInfoForAttachments
                        ? RichLabelViewModel.CreateLimitWarningLabel(true, string.Format(_smsLimitWarningTemplate, "Attachments"))
                        : null);

                    // Keeps the schedule dropdown selection in step with the schedule stored for
                    // this message.
                    this.ScheduleDateViewModel.UpdateSelectedItem(adviceState.SelectedSchedule);
                });

            AssignTo = assignTo;
            AttachmentValidationObservable = attachFile.GetObservable();
            OpenWhatIsFragmentPage = new RelayCommand(_uriOpenerService.OpenWhatsAFragmentSupportPage);
            // Gathers every disposable created or received by the constructor, so one Dispose call
            // on this view model releases them all.
            _disposable = Disposable.Create(() =>
            {
                _textBoxTypingUpdater.Dispose();
                _textSignoffBoxTypingUpdater.Dispose();
                subState.Dispose();
                attachFile.Dispose();
                assignTo.Dispose();
                ScheduleDateViewModel.Dispose();
            });
        }

        /// <summary>
        /// Forwards to the onTextTyping callback given to the constructor.
        /// </summary>
        public void setTyping() {
            _onTextTyping.Invoke();
        }

        public IObservable<AttachmentValidationNotification> AttachmentValidationObservable { get; }

        /// <summary>
        /// True only when the feature flag is on and the eligibility check for the current state
        /// and allowed weeks succeeds.
        /// </summary>
        private static bool _ShouldShowSelfBookButton(
            bool hasSelfBookFeatureFlag,
            MessagePatientState state,
            int allowedScheduleWeeksIntoFuture)
            => hasSelfBookFeatureFlag
                && SelfBookEligibility.MessageIsEligibleForSelfBook(state, allowedScheduleWeeksIntoFuture).Success;

        private void _HandlePreloadedAttachments(AttachFileControlViewModel attachFile, AdviceMessage message, bool isQuickReply)
        {
            // Each saved attachment is added to the control and displayed.
            message.Attachments.ForEach(attachFile.AddAndDisplayLoadedAttachment);

            var nhsChoicesLink = message.Link;
            if (nhsChoicesLink != null)
            {
                void fnAddNhsChoices(PatientInformationLink link) => _messagePatientService.UpdatedSingleMessageNhsChoicesLink(_sessionKey, _id, link);
                AttachFile.CreateNhsChoicesAttachment(fnAddNhsChoices, nhsChoicesLink);
            }

            // Quick replies skip the patient-response attachment, both here and in the checkbox
            // setter.
            if (!isQuickReply)
            {
                AttachFile.HandlePatientResponseAttachment(message.ShouldAllowPatientResponse);
            }
        }

        /// <summary>
        /// Uses the message's SmartDelaySendTime when present. Otherwise, for a "today" of any time
        /// on day D, it yields the start of day D+1 plus ScheduleDefaultHour.
        /// </summary>
        private static DateTime _GetDefaultNextMorningSendTime(DateTime today, AdviceMessage adviceMessage) =>
            adviceMessage.SmartDelaySendTime ??
            today.Date.AddDays(1).Add(valviRel.Domain.SmartDelayConstants.ScheduleDefaultHour);

        public ScheduleDateViewModel ScheduleDateViewModel { get; }

        public ISelectAssigneeViewModel AssignTo { get; }

        public IAttachFileControlViewModel AttachFile { get; }

        public string TextMessageBody
        {
            get => _textMessageBody;
            // User edits go to the typing updater, whose save callback writes to the service and
            // sets _didEditMessage.
            set => SetPropertyWithAction(ref _textMessageBody, value, _textBoxTypingUpdater.UpdateText);
        }

        public string TextMessageLetterInfoShort
        {
            get => _textMessageLetterInfoShort;
            private set => SetProperty(ref _textMessageLetterInfoShort, value);
        }

        public string TextMessageLetterInfoExtended
        {
            get => _textMessageLetterInfoExtended;
            private set => SetProperty(ref _textMessageLetterInfoExtended, value);
        }

        public Brush TextMessageLetterInfoBrush
        {
            get => _textMessageLetterInfoBrush;
            private set => SetProperty(ref _textMessageLetterInfoBrush, value);
        }

        public string TextMessageGeneratedLinks
        {
            get => _textMessageGeneratedLinks;
            private set => SetProperty(ref _textMessageGeneratedLinks, value);
        }

        public string TextMessageGeneratedHeader
        {
            get => _textMessageGeneratedHeader;
            private set => SetProperty(ref _textMessageGeneratedHeader, value);
        }

        public string TextMessageSignoff
        {
            get => _textMessageSignoff;
            // Same path as the body: user sign-off edits go to the sign-off typing updater.
            set => SetPropertyWithAction(ref _textMessageSignoff, value, _textSignoffBoxTypingUpdater.UpdateText);
        }

        public string TextMessageTail
        {
            get => _textMessageTail;
            private set => SetProperty(ref _textMessageTail, value);
        }

        public bool PatientResponseFeatureEnabled
        {
            get => _patientResponseFeatureEnabled;
            private set => SetProperty(ref _patientResponseFeatureEnabled, value);
        }

        /// <summary>
        /// Background and opacity are derived from this flag, so the setter also raises change for
        /// both.
        /// </summary>
        public bool PatientResponseCheckboxAvailable
        {
            get => _patientResponseCheckboxAvailable;
            private set
            {
                SetProperty(ref _patientResponseCheckboxAvailable, value);
                OnPropertyChanged(nameof(PatientResponseBackground));
                OnPropertyChanged(nameof(PatientResponseOpacity));
            }
        }

        /// <summary>
        /// Returned as a string: "1" when available and "0.5" when not.
        /// </summary>
        public string PatientResponseOpacity => _patientResponseCheckboxAvailable ? "1" : "0.5";

        public Brush PatientResponseBackground => _patientResponseCheckboxAvailable ? Brushes.Transparent : BrushesHelper.GreyScale.Cloud;

        public bool PatientResponseCheckboxState
        {
            get => _patientResponseCheckboxState;
            // A user toggle tracks analytics, saves to the service and refreshes the derived
            // background, border and text. For messages that are not quick replies, it also adds
            // or removes the response attachment.
            set => SetPropertyWithAction(
                ref _patientResponseCheckboxState,
                value,
                shouldAttachPatientResponseLink =>
                {
                    _analyticsSmsTracker.TrackToggledAttachPatientResponse(shouldAttachPatientResponseLink);
                    _messagePatientService.UpdateSingleMessageAllowPatientResponse(_sessionKey, _id, shouldAttachPatientResponseLink);
                    OnPropertyChanged(nameof(PatientResponseBackground));
                    OnPropertyChanged(nameof(PatientResponseBorder));
                    OnPropertyChanged(nameof(PatientResponseCheckboxText));
                    if (!_isQuickReply)
                    {
                        AttachFile?.HandlePatientResponseAttachment(value);
                    }
                });
        }

        /// <summary>
        /// The colon form appears only when checked on a message that is not a quick reply.
        /// </summary>
        public string PatientResponseCheckboxText => _patientResponseCheckboxState && !_isQuickReply ? "Allow response to:" : "Allow response";

        public string PatientResponseCheckboxRemainingText
        {
            get => _patientResponseCheckboxRemainingText;
            private set => SetProperty(ref _patientResponseCheckboxRemainingText, value);
        }

        public Brush PatientResponseBorder => _patientResponseCheckboxState ? BrushesHelper.Blue.Intensity50 : BrushesHelper.GreyScale.Silver;

        public IRichLabelViewModel PatientResponseSmsLimitsLabel
        {
            get => _patientResponseSmsLimitsLabel;
            private set => SetProperty(ref _patientResponseSmsLimitsLabel, value);
        }

        public bool DocumentsFeatureEnabled
        {
            get => _documentsFeatureEnabled;
            private set => SetProperty(ref _documentsFeatureEnabled, value);
        }

        public ICommand OpenWhatIsFragmentPage { get; set; }

        /// <summary>
        /// Both queries delegate to the attachment control's current state.
        /// </summary>
        public bool AreDocumentsAttached() => AttachFile.HasAttachments;

        public bool AreDocumentsInErrorStateAttached() => AttachFile.HasAttachmentErrors;

        /// <summary>
        /// True once either the body or the sign-off has been saved through its typing updater.
        /// </summary>
        public bool EditedMessageBody()
        {
            return _didEditMessage;
        }

        /// <summary>
        /// Applies a message produced elsewhere. Header, links and tail go through the normal
        /// setters, which do not save, and the send time is set on the schedule view model.
        /// </summary>
        public void Update(AdviceMessage message, string messageTail)
        {
            TextMessageTail = messageTail;
            TextMessageGeneratedHeader = message.MessageGeneratedHeader;
            TextMessageGeneratedLinks = message.MessageGeneratedLinks;
            _UpdateTextMessageLetterInfo(message.Validations);

            //// This setPropery used explicitly to avoid it to save it back.
            SetPropertyExplicit(ref _textMessageBody, message.MessageBody, nameof(TextMessageBody));
            SetPropertyExplicit(ref _textMessageSignoff, message.MessageSignoff, nameof(TextMessageSignoff));
            SetPropertyExplicit(ref _patientResponseCheckboxState, message.ShouldAllowPatientResponse, nameof(PatientResponseCheckboxState));
            this.ScheduleDateViewModel.SendDateTime = message.SendDateTime;
        }

        private static SolidColorBrush _GetTextMessageLetterInfoBrush(MessageValidations<MessageValidity> validations)
        {
            // Red when any validation reports TooManyLetters. Otherwise the neutral grey.
            return validations.Validations.Any(x => x.Validity == MessageValidityType.TooManyLetters)
                ? BrushesHelper.Red.Intensity100
                : BrushesHelper.GreyScale.Zinc;
        }

        /// <summary>
        /// Called by the schedule menu. It updates the dropdown selection first, then saves the
        /// date and schedule for this message.
        /// </summary>
        private void _UpdateSendTime(DateTime? sendDate, SelectedSchedule selectedSchedule)
        {
            this.ScheduleDateViewModel.UpdateSelectedItem(selectedSchedule);
            _messagePatientService.UpdateSingleMessageSendDate(_sessionKey, _id, sendDate, selectedSchedule);
        }

        private void _UpdateTextMessageLetterInfo(MessageValidations<MessageValidity> validations)
        {
            // A null short count is shown as empty text, while the extended count is passed
            // through as is.
            TextMessageLetterInfoShort = validations.CharacterCountDisplayShort ?? string.Empty;
            TextMessageLetterInfoExtended = validations.CharacterCountDisplayExtended;
            TextMessageLetterInfoBrush = _GetTextMessageLetterInfoBrush(validations);
        }

        public void Dispose() => _disposable.Dispose();

        /// <summary>
        /// A single-button dialog with 12-point message text. The exception handler maps any error
        /// to Canceled.
        /// </summary>
        private Task _CreateMessageDialog(string title, string message) =>
            _dialogService.CreateMessageDialog(
                title,
                message,
                MessageDialogStyle.Affirmative,
                ex => MessageDialogResult.Canceled,
                new MetroDialogSettings { DialogMessageFontSize = 12 });

        /// <summary>
        /// An empty search query is used to list every link, and each item starts unselected with
        /// _ClickLink as its preview action.
        /// </summary>
        private ImmutableArray<MessageLinkComposeItemViewModel> _GetAllLinks() =>
            _messagePatientService.GetResultsForSearch(String.Empty)
                .Select(x =>
                    MessageLinkComposeItemViewModel.CreateLinkItem(
                        text: x.Name,
                        itemUrl: x.Url,
                        previewIconCommand: _ClickLink,
                        isSelected: false)
                ).ToImmutableArray();

        /// <summary>
        /// CreateLaunchableUrl can yield null or empty text, and in that case nothing is opened.
        /// </summary>
        private void _ClickLink(string linkUrl)
        {
            var uri = UrlMatches.CreateLaunchableUrl(linkUrl);

            if (!String.IsNullOrEmpty(uri))
            {
                _uriOpenerService.Open(uri);
            }
        }
    }
}
