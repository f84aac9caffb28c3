/*
 * Composes an email about a patient to an external recipient, sends it, and can also write it to
 * the patient's medical record. The email is either the first message of a new thread or a reply
 * in an existing conversation. The constructor builds a default body from a header and signature,
 * wires up a template picker, a recipient view model and an attachment control, and subscribes to
 * the attachment control's notifications. Each attachment is uploaded as soon as its download
 * finishes, and the returned ID is kept so the send request can refer to it; in attach-first mode
 * the upload responses also return email addresses found in the documents. Sending runs a fixed
 * chain of checks before the request, and the outcomes are reported to the analytics tracker.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Validation;
using valviRel.UI.Shared.Attachments;
using Valvirel.Desktop.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using MahApps.Metro.Controls.Dialogs;
using valviRel.Shared.Extensions;
using valviRel.Shared.Email;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Serilog;
using Serilog.Events;
using static Valvirel.Library.Extensions.Analytics.Events;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// Owns the SendTo, AttachFile and TemplateBoxWithPopOver child view models created in its
    /// constructor; Dispose must be called to release them and the subscriptions made there.
    /// </summary>
    public class ExternalEmailComposeViewModel : ViewModelBase, IExternalEmailComposeViewModel, IDisposable
    {
        /// <summary>
        /// Reported to analytics as the template title and type whenever no template is selected.
        /// </summary>
        private const string _noTemplate = "No template";

        /// <summary>
        /// Compared case-insensitively, so "letter.PDF" and "letter.pdf" both count; only
        /// clinical-record downloads with one of these extensions start email address scanning.
        /// </summary>
        private readonly ImmutableHashSet<string> _scannableFileExtensions = ImmutableHashSet.Create(StringComparer.OrdinalIgnoreCase, ".rtf", ".pdf");
        
        private readonly IExternalEmailService _externalEmailService;
        private readonly IClinicianMessagingService _clinicianMessagingService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Built at the end of the constructor; tears down every subscription and child view model
        /// created there in one call.
        /// </summary>
        private readonly IDisposable _disposable;
        private readonly IAttachmentService _attachmentService;
        private readonly ISecureEmailAddressValidator _secureEmailAddressValidator;
        /// <summary>
        /// Called once after a successful send, with the case reference, the recipient, the
        /// record-write outcome and whether a test template was used.
        /// </summary>
        private readonly OnSendAndSaveEmailCompleteDelegate _fnOnSendComplete;
        private readonly PatientEmailConversation _conversation;
        /// <summary>
        /// The no-template body built at construction; the current body is compared against it to
        /// decide whether the user has written anything.
        /// </summary>
        private readonly string _defaultBody;
        /// <summary>
        /// Passed only to the reply record write, which decides whether incoming attachments are
        /// saved with the conversation.
        /// </summary>
        private readonly bool _saveIncomingAttachmentsToRecord;
        /// <summary>
        /// Recomputed from the current recipient address on each read, so analytics carry the hash
        /// of the address as it is at the moment of tracking.
        /// </summary>
        private string _recipientEmailAddressHash => EmailHelper.GetEmailAddressHashHex(SendTo.EmailAddress);
        private readonly string _userEmailAddress;

        private string _body;
        private bool _isSending;
        private bool _generateReplyLinkFeatureIsEnabled;
        private bool _displayTestFlow;
        private bool _displayConsultationsWarning;
        private bool _displayUploadInProgressWarning;
        /// <summary>
        /// Holds the selected template, or null for none; it starts as null and changes only
        /// through SelectedTemplate.
        /// </summary>
        private readonly LatestValueObservable<Template> _latestSelectedTemplate;

        /// <summary>
        /// Net count of attachment notifications that report a workflow in progress minus those
        /// that report none; zero means no upload is running.
        /// </summary>
        private int _attachmentWorkflowsInProgress;
        /// <summary>
        /// Set when a send is attempted while uploads are running and cleared when the workflow
        /// count returns to zero; it feeds the send command's CanExecute.
        /// </summary>
        private bool _isSendingDisabled;
        /// <summary>
        /// Becomes true on the first qualifying key press in the body and stays true, so the typing
        /// event is tracked at most once per compose window.
        /// </summary>
        private bool _trackedBodyKeyDown;
        private readonly bool _isAttachFirstFeatureEnabled;
        /// <summary>
        /// True only when the reply-link feature is on, the recipient is allowed to reply through
        /// the web link, and this is a new conversation rather than a reply.
        /// </summary>
        private bool WillGenerateReplyFromWebEmail => GenerateReplyLinkFeatureIsEnabled && EmailHelper.IsAllowedToReceiveReplyFromWebLink(SendTo.EmailAddress) && !_IsReply;

        /// <summary>
        /// Matches whole words such as "refer", "referral", "referred" and "reffer"; the second f
        /// and the final r are optional, so "refe" also matches. No IgnoreCase option is set, so
        /// "Referral" with a capital R is not matched. Used only for the isLikelyReferral analytics
        /// flag.
        /// </summary>
        private readonly Regex _referralPattern = new Regex(@"\breff?er?(ral|red)?\b", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// Addresses returned by attachment uploads during scanning; the set is replaced rather
        /// than mutated, and its default string comparer is ordinal, so checks against the
        /// recipient address are case-sensitive.
        /// </summary>
        private ImmutableHashSet<string> _scannedAttachmentEmailAddresses = ImmutableHashSet<string>.Empty;

        /// <summary>
        /// Set once the attach-first modal has been awaited to completion; after that, new
        /// clinical-record downloads no longer start address scanning.
        /// </summary>
        private bool _attachFirstModalShown;
        /// <summary>
        /// Set by either attach-first entry point; it turns on address scanning and is reported to
        /// analytics.
        /// </summary>
        private bool _attachFirst;
        /// <summary>
        /// Drives the empty-body warning; it starts true so no warning shows before the first send
        /// attempt.
        /// </summary>
        private bool _bodyHasContent;
        /// <summary>
        /// Maps each attachment to the ID the server returned when it was uploaded after its
        /// download; _SendEmail looks up every successful attachment here, so each one must have
        /// completed an upload first.
        /// </summary>
        private readonly Dictionary<Attachment, string> _preUploadedAttachmentIdsByAttachment = new Dictionary<Attachment, string>();
        private readonly ILocalPersistence _localPersistence;
        /// <summary>
        /// Static, so all compose windows report through one tracker instance.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();
        private ImmutableArray<string> _snomedCodeTexts = ImmutableArray<string>.Empty;

        /// <summary>
        /// The header, signature and organisation identity are fetched once and captured by the
        /// template callbacks, so every later template choice rebuilds the body from the same
        /// parts.
        /// </summary>
        public ExternalEmailComposeViewModel(
            IExternalEmailService externalEmailService,
            IClinicianMessagingService clinicianMessagingService,
            IClinicalSystemService clinicalSystemService,
            IDesktopSchedulerProvider schedulerProvider,
            IDialogService dialogService,
            ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            IAttachmentService attachmentService,
            AttachmentsFromProvider attachmentsFromProvider,
            ISettingsService settingsService,
            ISecureEmailAddressValidator secureEmailAddressValidator,
            IClinicianMessagingDomainValidator clinicianMessagingDomainValidator,
            IRecordViewService recordViewService,
            IFuzzySearchService fuzzySearchService,
            IChainWebAppService chainWebAppService,
            ILocalPersistence localPersistence,
            IContactSearchService contactSearchService,
            OnSendAndSaveEmailCompleteDelegate fnOnSendComplete,
            Action fnOpenDirectory,
            PatientThreadPatient patient,
            PatientIdentity identity,
            PatientEmailConversation conversation,
            bool saveIncomingAttachmentsToRecord,
            PatientContactDetails patientContactDetails,
            string userEmailAddress,
            IEmailable initialRecipient = null,
            Template initialTemplate = null
        )
        {
            _externalEmailService = externalEmailService;
            _clinicianMessagingService = clinicianMessagingService;
            _dialogService = dialogService;
            _attachmentService = attachmentService;
            _fnOnSendComplete = fnOnSendComplete;
            _conversation = conversation;
            _latestSelectedTemplate = LatestValueObservable.CreateObjectEquality<Template>(null);
            _saveIncomingAttachmentsToRecord = saveIncomingAttachmentsToRecord;
            _userEmailAddress = userEmailAddress;
            _secureEmailAddressValidator = secureEmailAddressValidator;
            _localPersistence = localPersistence;
            _isSending = false;
            _bodyHasContent = true;
            var header = _externalEmailService.GetDefaultEmailHeader(patient.PatientInfo);
            var signature = _externalEmailService.GetDefaultEmailSignature();
            var organisationIdentity = _externalEmailService.GetOrganisationIdentity();
            
            // The default body uses no template, so the header and signature are separated only by
            // line breaks; see _GenerateEmailBody for the count.
            _defaultBody = _GenerateEmailBody(header, signature, null, patientContactDetails, organisationIdentity);
            _body = _defaultBody;

            Patient = patient;
            InitialTemplate = initialTemplate;
            // With a null initial template this yields an empty array; a non-null one is applied
            // again through _SelectTemplate below.
            SnomedCodeTexts = _GenerateSnomedTexts(initialTemplate);
            
            // LastOrDefault takes the latest matching message in the conversation's list order;
            // both values are null for a new conversation.
            var lastReceivedEmailMessage = conversation?.Emails.LastOrDefault(x => x.EmailMessageType == EmailMessageType.Incoming);
            var lastEmailMessage = conversation?.Emails.LastOrDefault(x => x.EmailMessageType == EmailMessageType.Outgoing);
            // The bool? parameter carries whether a keyboard shortcut triggered the send, and a
            // null parameter counts as false; _CanSendAndSaveEmail decides whether the command can
            // run.
            SendCommand = new AsyncRelayCommand<bool?>(usedKeyboardShortcut => _SendAndSaveEmail(usedKeyboardShortcut: usedKeyboardShortcut ?? false), _CanSendAndSaveEmail);
            // Clearing calls _SelectTemplate with a null template, which resets the body to the
            // no-template form and discards any typed text.
            ClearTemplateCommand = new RelayCommand(() => _SelectTemplate(null, header, signature, patientContactDetails, organisationIdentity));
            DismissUploadInProgressWarningCommand = new RelayCommand(() => DisplayUploadInProgressWarning = false);

            // An unmatched patient cannot be saved to the record, and saving is on by default
            // whenever it is possible.
            CanSaveToRecord = !Patient.PatientIdentity.IsUnmatched();
            SaveToRecord = CanSaveToRecord;

            TemplateBoxWithPopOver = new TemplateBoxWithPopOverViewModel(
                schedulerProvider,
                externalEmailService,
                chainWebAppService,
                template => _SelectTemplate(template, header, signature, patientContactDetails, organisationIdentity)
            );

            // The recipient is pre-filled from the last incoming sender, else the last outgoing
            // recipient, else the initial recipient's address; the body lambda lets the recipient
            // view model read the current text at any time.
            var sendToViewModel = new SendToViewModel(
                schedulerProvider,
                settingsService,
                externalEmailService,
                secureEmailAddressValidator,
                clinicianMessagingDomainValidator,
                uriOpenerService,
                fuzzySearchService,
                initialRecipient as EmailContact,
                lastReceivedEmailMessage?.SenderEmail ?? lastEmailMessage?.RecipientEmail ?? initialRecipient?.EmailAddress,
                isInitialEmail: lastEmailMessage == null && lastReceivedEmailMessage == null,
                canShowEmailInDocumentMessage: initialTemplate?.UseCase == UseCase.Referral,
                _OnEditEmailAddress,
                () => _body,
                _dialogService,
                contactSearchService,
                fnOpenDirectory
            );
            SendTo = sendToViewModel;
            
            // The attach-first flag is read once from the current settings snapshot, so
            // UseReferralView does not change later; the reply-link flag below follows live
            // updates instead.
            var settings = settingsService.GetAppSettings();
            _isAttachFirstFeatureEnabled = settings.IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.AttachFirstClinicianMessage);
            // Allows at most 20 files of up to 20 * 1024 * 1024 = 20,971,520 bytes each;
            // postAttach uploads each finished download, and the consultations callback drives
            // DisplayConsultationsWarning.
            var attachFile = new AttachFileControlViewModel(
                schedulerProvider,
                clinicalSystemService,
                _dialogService,
                _attachmentService,
                attachmentsFromProvider,
                settingsService,
                systemCalls,
                uriOpenerService,
                patientIdentity: identity,
                maximumAttachmentCount: 20,
                maximumAttachmentFileSizeBytes: 20 * 1024L *1024L,
                includePatientRecordSummaryButton: true,
                context: "ClinicianMessage",
                supportedAttachmentTypes: ImmutableArray<DialogFilter>.Empty,
                postAttach: _OnAttachmentDownloadCompleted,
                preAttach: null,
                fnPreviewAttachment: async attachment =>
                    {
                        _tracker.TrackClickedPreviewAttachment(attachment.Checksum);
                        
                        // Spaces are stripped from the file name and the result goes through the
                        // Docman name mapping before the temporary preview file is written.
                        var tempFilename = DocmanExtensionHelper.MapDocmanFileName(attachment.FileName.Replace(" ", string.Empty));
                        var tempfileCreationResult = _attachmentService.GenerateDocumentPreviewTempFile(attachment.Contents, tempFilename);
                        if (!tempfileCreationResult.Success)
                        {
                            await _CreateMessageDialog("Preview failed", "Failed to save the preview file to your computer, please check that you have enough available memory");
                            return;
                        }
                        
                        // If no program starts for the file, the failure is logged at Information
                        // level and a dialog names the file extension.
                        var startPreviewFileSuccess = PerformSafe.PerformWithBool(
                            () => systemCalls.StartProcess(tempfileCreationResult.Result),
                            "ExternalEmail: Unable to start process to preview document with extension: " + attachment.FileExtension,
                            LogEventLevel.Information);
                            
                        if (startPreviewFileSuccess)
                        {
                            return;
                        }

                        await _CreateMessageDialog("Preview failed", "Failed to open the file preview, please check you have a program installed for this file type: " + attachment.FileExtension);
                    },
                onAttachPatientRecordSummary: (success, sectionsIncluded) =>
                    _tracker.TrackPatientRecordPdfCreated(success, sectionsIncluded),
                onPreviewPatientRecordSummary: () => _tracker.TrackPatientRecordPdfPreviewed(),
                defaultBrowserHelper: new DefaultBrowserHelper(),
                onAttachButtonClick: () => _tracker.TrackExternalEmailClickedAttach(),
                onAttachFromDesktopButtonClick: () => _tracker.TrackExternalEmailClickedAttachFromDesktop(),
                onAttachFromClinicalRecordButtonClick: () => _tracker.TrackExternalEmailClickedAttachFromClinicalRecord(),
                onAttachmentDownloadsFromClinicalRecordStarted: _OnAttachmentDownloadsFromClinicalRecordStarted,
                patient: Patient,
                recordViewService: recordViewService,
                setDisplayLatestConsultationsWarning: includesConsultations => DisplayConsultationsWarning = includesConsultations
            );
            AttachFile = attachFile;

            // Notifications with no workflow in progress are moved to the dispatcher and pass the
            // scanned addresses so far to SendTo; this runs for each such notification, not only
            // for the last one.
            var attachmentStateChangeObserver =
                attachFile.GetObservable()
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Where(x => !x.HasWorkflowInProgress)
                    .Subscribe(_ => _OnAllAttachmentDownloadsCompleted());

            // This second subscription stays off the dispatcher; it keeps the in-progress counter
            // up to date and re-enables sending when the counter reaches zero.
            var attachmentValidationUnsubscriber = attachFile.GetObservable().Subscribe(OnNextAttachmentValidation);

            // Applied only after TemplateBoxWithPopOver exists, because _SelectTemplate writes the
            // template title into it.
            if (initialTemplate != null)
            {
                _SelectTemplate(initialTemplate, header, signature, patientContactDetails, organisationIdentity);
            }

            // Keeps GenerateReplyLinkFeatureIsEnabled in step with each settings update for the
            // life of this view model.
            var subSettings = settingsService.GetObservableAppSettings(true).Subscribe(data => GenerateReplyLinkFeatureIsEnabled = data.IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.GenerateLinkToReplyFromWebEmail));
            // The child view models and subscriptions are released together; the services passed
            // into the constructor are not disposed here.
            _disposable = Disposable.Create(() =>
            {
                _latestSelectedTemplate.Dispose();
                subSettings.Dispose();
                attachmentValidationUnsubscriber.Dispose();
                attachFile.Dispose();
                sendToViewModel.Dispose();
                attachmentStateChangeObserver.Dispose();
            });
        }

        public void Dispose()
        {
            // Runs the composite disposable built at the end of the constructor.
            _disposable.Dispose();
        }

        /// <summary>
        /// Null for a new conversation.
        /// </summary>
        public string CaseReference => _conversation?.CaseReference;
        /// <summary>
        /// The referral view is used only for a referral template, and only while the attach-first
        /// feature is off.
        /// </summary>
        public bool UseReferralView => InitialTemplate?.UseCase == UseCase.Referral && !_isAttachFirstFeatureEnabled;
        public PatientThreadPatient Patient { get; }
        public ISendToViewModel SendTo { get; }
        public Template InitialTemplate { get; }
        /// <summary>
        /// Reads and writes go through the latest-value holder; the setter raises PropertyChanged
        /// on every assignment, even when the template is unchanged.
        /// </summary>
        public Template SelectedTemplate
        {
            get => _latestSelectedTemplate.LatestValue;
            set
            {
                _latestSelectedTemplate.Update(value);
                OnPropertyChanged();
            }
        }

        public AsyncRelayCommand<bool?> SendCommand { get; }
        public RelayCommand ClearTemplateCommand { get; }
        public ICommand DismissUploadInProgressWarningCommand { get; }
        public bool CanSaveToRecord { get; }
        /// <summary>
        /// Defaults to CanSaveToRecord; a send checks it for the conversation warning and again for
        /// the record write.
        /// </summary>
        public bool SaveToRecord { get; set; }
        public IAttachFileControlViewModel AttachFile { get; }

        public bool DisplayTestFlow
        {
            get => _displayTestFlow;
            private set => SetProperty(ref _displayTestFlow, value);
        }
        
        public bool DisplayConsultationsWarning
        {
            get => _displayConsultationsWarning;
            private set => SetProperty(ref _displayConsultationsWarning, value);
        }

        public bool DisplayUploadInProgressWarning
        {
            get => _displayUploadInProgressWarning;
            private set => SetProperty(ref _displayUploadInProgressWarning, value);
        }

        public bool IsSendingDisabled
        {
            get => _isSendingDisabled;
            // Raising CanExecuteChanged lets the send button re-read _CanSendAndSaveEmail whenever
            // this flag flips.
            private set => SetPropertyWithAction(ref _isSendingDisabled, value, _ => SendCommand.RaiseCanExecuteChanged());
        }
        
        public string Body
        {
            get => _body;
            // Any edit clears the empty-body warning; the body is re-validated only when a send is
            // attempted.
            set => SetPropertyWithAction(ref _body, value, _ => _ClearBodyHasContentValidation());
        }

        public bool IsSending
        {
            get => _isSending;
            // While sending, adding, removing and previewing attachments and editing the recipient
            // are disabled, and the send command re-evaluates CanExecute; all of these are
            // restored when the flag is cleared.
            private set => SetPropertyWithAction(ref _isSending, value, x =>
                {
                    AttachFile.SetIsAddEnabled(!x);
                    AttachFile.SetIsRemoveEnabled(!x);
                    AttachFile.SetIsPreviewEnabled(!x);
                    SendCommand.RaiseCanExecuteChanged();
                    SendTo.IsEnabled = !x;
                }
            );
        }

        public bool BodyHasContent
        {
            get => _bodyHasContent;
            private set => SetProperty(ref _bodyHasContent, value);
        }
        
        public bool GenerateReplyLinkFeatureIsEnabled
        {
            get => _generateReplyLinkFeatureIsEnabled;
            private set => SetProperty(ref _generateReplyLinkFeatureIsEnabled, value);
        }

        /// <summary>
        /// Each notification moves the counter by one: up when a workflow is in progress, down
        /// otherwise. For example, two downloads starting give 2, one finishing gives 1, and the
        /// second finishing gives 0, which re-enables sending and hides the upload warning.
        /// Reaching zero only clears that state; it does not resume a send that was blocked.
        /// </summary>
        public void OnNextAttachmentValidation(AttachmentValidationNotification avn)
        {
            _attachmentWorkflowsInProgress += avn.HasWorkflowInProgress ? 1 : -1;
            if (_attachmentWorkflowsInProgress == 0)
            {
                IsSendingDisabled = false;
                DisplayUploadInProgressWarning = false;
            }
        }

        public TemplateBoxWithPopOverViewModel TemplateBoxWithPopOver { get; }

        public void OnBodyTextBoxMouseDown(MouseButton button)
        {
            if (button == MouseButton.Left)
            {
                _tracker.TrackExternalEmailClickedInMessageField();
            }
        }

        /// <summary>
        /// Key presses with modifiers other than Shift, as reported by KeyHelpers, are ignored;
        /// only the first character or digit typed after that is tracked.
        /// </summary>
        public void OnBodyTextBoxKeyDown(Key key, ModifierKeys modifierKeys)
        {
            if (KeyHelpers.ModifiersKeysOtherThanShift(modifierKeys))
            {
                return;
            }

            if (KeyHelpers.IsCharacterOrDigit(key) && _trackedBodyKeyDown == false)
            {
                _tracker.TrackExternalEmailTypedInMessageField();
                _trackedBodyKeyDown = true;
            }
        }

        /// <summary>
        /// Set only by keyboard input through OnBodyTextBoxKeyDown; template changes do not set it.
        /// </summary>
        public bool BodyContentHasBeenManuallyAmended => _trackedBodyKeyDown;

        /// <summary>
        /// _attachFirst is set before the modal opens so downloads started inside it begin address
        /// scanning; once the modal has been awaited, _attachFirstModalShown stops later downloads
        /// from starting a scan.
        /// </summary>
        public async Task AttachFirst()
        {
            _attachFirst = true;
            await AttachFile.DisplayAttachmentsModal("ClinicianMessage - Attach first");
            _attachFirstModalShown = true;
        }

        /// <summary>
        /// Turns on attach-first scanning without awaiting a modal, so _attachFirstModalShown is
        /// left as it was.
        /// </summary>
        public void AttachPatientRecordFirst()
        {
            _attachFirst = true;
            AttachFile.DisplayPreAttachPatientRecordModal();
        }

        public ImmutableArray<string> SnomedCodeTexts
        {
            get => _snomedCodeTexts;
            // Each change also raises HasSnomedCodeTexts, which is computed from this array.
            private set =>
                SetPropertyWithAction(ref _snomedCodeTexts, value, _ => OnPropertyChanged(nameof(HasSnomedCodeTexts)));
        }
        
        public bool HasSnomedCodeTexts => SnomedCodeTexts.Any();

        private string _TemplateTitle => _latestSelectedTemplate.LatestValue?.Title ?? _noTemplate;
        /// <summary>
        /// Any existing conversation makes this a reply.
        /// </summary>
        private bool _IsReply => _conversation != null;
        private int _AttachmentCount => AttachFile.SuccessfulAttachments.Length;
        /// <summary>
        /// Entries can be null when a successful attachment has no Attachment object.
        /// </summary>
        private ImmutableArray<string> _AttachmentFileTypes => AttachFile.SuccessfulAttachments.Select(a => a.Attachment?.FileExtension).ToImmutableArray();

        /// <summary>
        /// With no template the middle section is five line breaks, so header and signature are
        /// separated by 2 + 5 + 2 = 9. Merge fields are replaced only when the template reports
        /// that it has them, and a missing value becomes an empty string: "Tel:
        /// %PATIENT_PHONE_NUMBER%" with no contact details becomes "Tel: ". Tokens other than the
        /// four listed are left as written.
        /// </summary>
        private static string _GenerateEmailBody(string header, string signature, Template template, PatientContactDetails patientContactDetails, OrganisationIdentity organisationIdentity)
        {
            var templateWithMergeFieldsSubstituted = template == null
                ? "\n\n\n\n\n"
                : template.HasMergeField
                    ? template.Content
                        .Replace("%PATIENT_PHONE_NUMBER%", patientContactDetails?.PhoneNumber ?? String.Empty)
                        .Replace("%PATIENT_ADDRESS%", patientContactDetails?.Address ?? String.Empty)
                        .Replace("%GP_PHONE_NUMBER%", organisationIdentity?.PhoneNumber ?? String.Empty)
                        .Replace("%GP_ADDRESS%", organisationIdentity?.AddressDisplay ?? String.Empty)
                    : template.Content;

            var body = header + "\n\n" + templateWithMergeFieldsSubstituted + "\n\n" + signature;

            return body;
        }

        /// <summary>
        /// A reply with a non-blank address passes without running the recipient view model's
        /// validation, so no message is shown in that case; otherwise validation runs and displays
        /// its message.
        /// </summary>
        private bool _IsToFieldValid()
        {
            return (_IsReply && !SendTo.EmailAddress.IsNullEmptyOrWhiteSpace()) ||
                   SendTo.ValidateToFieldAndDisplayValidationMessage();
        }

        /// <summary>
        /// Called by SendTo on each edit; validation runs for any value other than the empty
        /// string, so the message updates as the user types.
        /// </summary>
        private void _OnEditEmailAddress()
        {
            if (SendTo.EmailAddress != string.Empty)
            {
                _IsToFieldValid();
            }
        }

        /// <summary>
        /// Valid when the body is not blank and either differs from the default body or there is at
        /// least one attachment or attachment error; the outcome is stored in BodyHasContent so the
        /// view can show the warning.
        /// </summary>
        private bool _ValidateBodyHasContent()
        {
            BodyHasContent = _ValidateBodyNotEmpty(_body) && _EmailBodyHasChangedOrAnyAttachmentsAreValid(_defaultBody, _body);
            return BodyHasContent;
        }

        private static bool _ValidateBodyNotEmpty(string body) => !body.IsNullEmptyOrWhiteSpace();

        /// <summary>
        /// Attachment errors count here too, so after the user chooses to send anyway past failed
        /// attachments, an unchanged body is not rejected.
        /// </summary>
        private bool _EmailBodyHasChangedOrAnyAttachmentsAreValid(string initialBody, string body) =>
            !_AreContentSame(initialBody, body) || AttachFile.HasAttachments ||
            AttachFile.HasAttachmentErrors;

        /// <summary>
        /// Ignores all whitespace and letter case, so "Dear Dr X" and "dear  dr x\n" are the same;
        /// adding only blank lines or changing case does not count as new content.
        /// </summary>
        private static bool _AreContentSame(string text1, string text2) =>
            _RemoveWhiteSpaceAndMakeLowercase(text1).EqualsSafe(_RemoveWhiteSpaceAndMakeLowercase(text2));

        private void _ClearBodyHasContentValidation()
        {
            BodyHasContent = true;
        }

        private static string _RemoveWhiteSpaceAndMakeLowercase(string text) => text?.RemoveAllWhitespace()?.ToLower();

        /// <summary>
        /// Initials come from each whitespace-separated first name plus the surname. The NHS number
        /// is formatted with a non-breaking space separator, or shown as "Unknown" when absent.
        /// Without initials the result starts at "NHS No".
        /// </summary>
        private static string _GenerateInitialsWithNhsNumber(PatientInfo patientInfo)
        {
            var initals = PersonNameParser.AsInitials(
                (patientInfo.FirstNames?.SplitOnWhitespace() ?? Array.Empty<string>()).ConcatItems(patientInfo.Surname)
            );
            var nhsNumber = NhsNumberHelper.ToDisplay(patientInfo.PatientIdentity?.GetNhsNumber(), "\u00A0") ?? "Unknown";

            return initals.IsNullEmptyOrWhiteSpace() ? $"NHS No {nhsNumber}" : $"{initals}, NHS No {nhsNumber}";
        }

        /// <summary>
        /// Replaces the whole body with the template's content, discarding any text already typed,
        /// and updates the test-flow flag, SNOMED lines and picker text to match; a null template
        /// resets all of them.
        /// </summary>
        private void _SelectTemplate(Template template, string header, string signature, PatientContactDetails patientContactDetails, OrganisationIdentity organisationIdentity)
        {
            SelectedTemplate = template;
            Body = _GenerateEmailBody(header, signature, template, patientContactDetails, organisationIdentity);
            DisplayTestFlow = template?.UseCase == UseCase.Test;
            SnomedCodeTexts = _GenerateSnomedTexts(template);
            TemplateBoxWithPopOver.Text = template?.Title;
        }

        /// <summary>
        /// Checks run in this order: re-entry, attachment errors, recipient, body, uploads in
        /// progress, then the save warning. The recipient, body and upload checks record a
        /// pre-request failure to analytics when they stop the send.
        /// </summary>
        private async Task _SendAndSaveEmail(bool usedKeyboardShortcut)
        {
            // Stops a second send while a previous one is still waiting for its result.
            if (_isSending)
            {
                Log.Error("ExternalEmailComposeViewModel: Attempted to submit whilst already submitting");
                _TrackClickedSendAndSaveToRecordPreRequestFailure("Already sending");
                return;
            }

            if (AttachFile.HasAttachmentErrors)
            {
                // Chooses the wording: one failed document gives "A document ... without it", more
                // than one gives "Some documents ... without them".
                bool multipleAttachmentsFailed = AttachFile.AttachmentErrorCount > 1;
                // The buttons are swapped on purpose. Affirmative is "Cancel" and Negative is
                // "Send anyway", and focus starts on "Send anyway". Dismissing the dialog, or
                // failing to show it, yields Affirmative, which means do not send.
                var choice = await _dialogService.CreateMessageDialog("Check attachments", $"{(multipleAttachmentsFailed ? "Some" : "A")} document{(multipleAttachmentsFailed ? "s" : "")} failed to attach so this email will be sent without {(multipleAttachmentsFailed ? "them" : "it")}. Do you want to continue sending?", MessageDialogStyle.AffirmativeAndNegative, onExceptionDefaultResult: _ => MessageDialogResult.Affirmative, dialogSettings: new MetroDialogSettings
                {
                    AffirmativeButtonText = "Cancel",
                    NegativeButtonText = "Send anyway",
                    DefaultButtonFocus = MessageDialogResult.Negative,
                    DialogResultOnCancel = MessageDialogResult.Affirmative
                });

                // Only the Negative button, labelled "Send anyway", lets the send continue.
                bool sendAnyway = choice == MessageDialogResult.Negative;
                _tracker.TrackSendEmailWithErrorAttachmentDialogChoice(sendAnyway);
                if (!sendAnyway)
                {
                    return;
                }
            }

            if (!_IsToFieldValid())
            {
                _TrackClickedSendAndSaveToRecordPreRequestFailure(SendTo.ValidationMessage);
                return;
            }

            if (!_ValidateBodyHasContent())
            {
                _TrackClickedSendAndSaveToRecordPreRequestFailure("No body content");
                return;
            }

            // Sending stays blocked until the counter returns to zero; OnNextAttachmentValidation
            // then re-enables the button and hides this warning.
            if (_attachmentWorkflowsInProgress > 0)
            {
                IsSendingDisabled = true;
                DisplayUploadInProgressWarning = true;
                _TrackClickedSendAndSaveToRecordPreRequestFailure("Attaching in progress");
                return;
            }

            // Only a reply with at least one outgoing message not yet written to the record
            // triggers the warning, since writing the reply writes the whole conversation.
            if (SaveToRecord && _conversation?.Emails.Any(e => e.EmailMessageType == EmailMessageType.Outgoing && e.HasWrittenToRecord == false) == true)
            {
                var choice = await _CreateMessageDialog("Save warning",
                    "By saving this message to the record, you will also save the full conversation. This includes any unsaved messages.", "Send and save to record");

                // Canceled is the result _CreateMessageDialog returns when the dialog throws; any
                // other result continues the send.
                if (choice == MessageDialogResult.Canceled)
                {
                    return;
                }
            }

            // Set before temp files are cleared or requests are made, so the attachment and
            // recipient controls stay locked for the whole send.
            IsSending = true;

            // Both results are only reported to analytics; a failed clear does not stop the send.
            var sentPatientRecordCleared = _attachmentService.ClearPatientRecordSummaryTempFiles();
            var sentDocumentPreviewCleared = _attachmentService.ClearDocumentPreviewTempFiles();

            var sendResult = await _SendEmail();
            // On failure the error is shown, the controls are unlocked and nothing is written to
            // the record.
            if (!sendResult.Success)
            {
                await _CreateMessageDialog("Failed to send message", sendResult.Error);

                IsSending = false;
                _TrackClickedSendAndSaveToRecord(
                    false,
                    false,
                    sentPatientRecordCleared,
                    sentDocumentPreviewCleared,
                    Patient.PatientIdentity,
                    sendResult.Result,
                    usedKeyboardShortcut);
                return;
            }

            // Null means no write was attempted because saving was off, which is reported
            // differently from a failed write.
            bool? writeSuccess = null;
            if (SaveToRecord)
            {
                writeSuccess = await _WriteToRecord(sendResult.Result);
            }

            _TrackClickedSendAndSaveToRecord(
                sendSuccess: true,
                writeSuccess,
                sentPatientRecordCleared,
                sentDocumentPreviewCleared,
                Patient.PatientIdentity,
                sendResult.Result,
                usedKeyboardShortcut);
            // The recipient address passed is the selected contact's, falling back to the typed
            // address; the final flag marks a send made from a test template.
            _fnOnSendComplete(Patient, sendResult.Result.CaseReference, SendTo.SelectedContact, SendTo.SelectedContact?.EmailAddress ?? SendTo.EmailAddress, writeSuccess, InitialTemplate?.UseCase == UseCase.Test);

            IsSending = false;
        }

        /// <summary>
        /// Send is possible only while no send is running and uploads have not blocked it.
        /// </summary>
        private bool _CanSendAndSaveEmail() => !IsSending && !IsSendingDisabled;

        /// <summary>
        /// An unmatched patient returns false without a dialog. A new conversation writes only this
        /// message. A reply writes the conversation together with the reply and, if configured, its
        /// incoming attachments. Medical codes come from the selected template, or are empty when
        /// none is selected.
        /// </summary>
        private async Task<bool> _WriteToRecord(ExternalEmailSentResponse sendResponse)
        {
            if (Patient.PatientIdentity.IsUnmatched())
            {
                return false;
            }

            // Only attachment file names are written; successful entries without an attachment are
            // skipped.
            var attachmentNames = AttachFile.SuccessfulAttachments
                .Select(x => x.Attachment?.FileName)
                .WhereNotNull()
                .ToImmutableArray();

            var writeResult = _conversation == null
                ? await _externalEmailService.WriteOutgoingMessageToRecord(sendResponse, Patient.PatientIdentity, SendTo.EmailAddress, _body, attachmentNames, _latestSelectedTemplate.LatestValue?.MedicalCodes ?? ImmutableArray<MedicalCodeIdentity>.Empty)
                : await _externalEmailService.WriteConversationWithReplyToRecord(sendResponse, _conversation, SendTo.EmailAddress, _body, attachmentNames, _saveIncomingAttachmentsToRecord, _latestSelectedTemplate.LatestValue?.MedicalCodes ?? ImmutableArray<MedicalCodeIdentity>.Empty);

            if (!writeResult.Success)
            {
                // The email has already been sent at this point, so the dialog reports only the
                // record failure.
                await _CreateMessageDialog("Oops! Failed to save to record", "Your email has sent, but we've been unable to save it to the medical record this time.\n\nAs a back up you can always copy it from your sent messages in valviRel and paste it into the record.");
            }

            return writeResult.Success;
        }

        /// <summary>
        /// Called for each check that stops a send before the request; it reads the current
        /// recipient, template and attachment state at that moment.
        /// </summary>
        private void _TrackClickedSendAndSaveToRecordPreRequestFailure(string preRequestErrorReason)
        {
            _tracker.TrackSendAndSaveErrorBeforeSend(
                _IsReply,
                _TemplateTitle,
                AttachFile.AttachmentsContainsPatientRecord,
                _AttachmentCount,
                _AttachmentFileTypes,
                _body.Length,
                _recipientEmailAddressHash,
                SendTo.PickedContactFromDirectory,
                _secureEmailAddressValidator.IsValidSecureEmailAddress(SendTo.EmailAddress),
                _scannedAttachmentEmailAddresses.Count,
                _scannedAttachmentEmailAddresses.Contains(SendTo.EmailAddress),
                SendTo.MarkedUrgent,
                preRequestErrorReason,
                WillGenerateReplyFromWebEmail);
        }

        private void _TrackClickedSendAndSaveToRecord(
            bool sendSuccess,
            bool? writeSuccess,
            bool clearedLocalPatientRecord,
            bool clearedPreviewDocumentFiles,
            PatientIdentity patient,
            ExternalEmailSentResponse sendResult,
            bool usedKeyboardShortcut)
        {
            // isLikelyReferral runs _referralPattern over the body; the template code count, type
            // and merge-field flag fall back to 0, "No template" and false when no template is
            // selected.
            _tracker.TrackClickedSendAndSaveToRecord(
                _IsReply,
                sendSuccess,
                _TemplateTitle,
                writeSuccess,
                AttachFile.AttachmentsContainsPatientRecord,
                AttachFile.HasUsedPatientRecordPreview,
                clearedLocalPatientRecord,
                clearedPreviewDocumentFiles,
                AttachFile.HasAttachments,
                _AttachmentCount,
                _AttachmentFileTypes,
                _body.Length,
                sendResult?.EmailConversationId,
                sendResult?.Id,
                sendResult?.ExternalEmailContactId,
                _recipientEmailAddressHash,
                SendTo.PickedContactFromDirectory,
                SendTo.AllContactsCount,
                SendTo.FilteredContactsCountWhenContactSelected,
                isLikelyReferral: _referralPattern.IsMatch(Body),
                isToAddressOnAllowList: _secureEmailAddressValidator.IsValidSecureEmailAddress(SendTo.EmailAddress),
                isAttachFirst: _attachFirst,
                scannedEmailAddressCount: _scannedAttachmentEmailAddresses.Count,
                clickedScannedEmailAddress: SendTo.ScannedEmailAddressClicked,
                sentToScannedEmailAddress: _scannedAttachmentEmailAddresses.Contains(SendTo.EmailAddress),
                isUrgent: SendTo.MarkedUrgent,
                isMatchedToPatient: !patient.IsUnmatched(),
                canReplyFromWeb: WillGenerateReplyFromWebEmail,
                ndrWarningVisible: SendTo.NdrReceivedWarning != null,
                _userEmailAddress,
                _latestSelectedTemplate.LatestValue?.MedicalCodes.Length ?? 0,
                _latestSelectedTemplate.LatestValue?.Type.ToString() ?? _noTemplate,
                _latestSelectedTemplate.LatestValue?.HasMergeField ?? false,
                usedKeyboardShortcut
                );
        }

        private async Task<WrappedResult<ExternalEmailSentResponse>> _SendEmail()
        {
            // Maps each successful attachment to its pre-upload ID; Distinct keeps one copy when
            // two attachments share an ID.
            var attachmentIds = AttachFile
                .SuccessfulAttachments
                .Select(a => a.Attachment)
                .WhereNotNull()
                .Select(attachment => _preUploadedAttachmentIdsByAttachment[attachment])
                .Distinct()
                .ToImmutableArray();

            // A reply uses the conversation's case reference and subject; a new message sends a
            // null case reference and a generated subject.
            var emailResult = await _clinicianMessagingService.SendMessage(
                _conversation?.CaseReference,
                Patient.PatientIdentity,
                SendTo.EmailAddress,
                _conversation?.Subject ?? _GenerateSubject(),
                _body, attachmentIds,
                AttachFile.AttachmentsContainsPatientRecord,
                SelectedTemplate);

            if (emailResult.Success)
            {
                // Records locally that the user has sent an external email; only a successful send
                // sets it.
                _localPersistence.SetUserExternalEmailFeatureUsed(true);
            }

            return emailResult;
        }

        private string _GenerateSubject()
        {
            // The [URGENT] prefix is added only to subjects built here, because _SendEmail passes
            // an existing conversation subject straight through; a generated subject S becomes
            // "[URGENT] S" when the message is marked urgent.
            var subject = _conversation?.Subject ?? _GenerateInitialsWithNhsNumber(Patient.PatientInfo);
            return SendTo.MarkedUrgent ? $"[URGENT] {subject}" : subject;
        }

        /// <summary>
        /// Each template medical code is looked up; codes the service cannot find are dropped, and
        /// the rest become lines of the form "SNOMED code: &lt;term&gt; - &lt;code&gt;".
        /// </summary>
        private ImmutableArray<string> _GenerateSnomedTexts(Template template) =>
            template == null
                ? ImmutableArray<string>.Empty
                : template.MedicalCodes
                    .Select(code => _externalEmailService.GetMedicalCode(code))
                    .Select(fullCode => fullCode != null ? $"SNOMED code: {fullCode.Term} - {fullCode.Code}" : null)
                    .FilterNotNullImmutableArray();

        /// <summary>
        /// Single-button dialog whose result is Canceled if showing it throws; the button text
        /// defaults to "OK".
        /// </summary>
        private Task<MessageDialogResult> _CreateMessageDialog(
            string title,
            string message,
            string affirmativeButtonText = "OK")
        {
            return _dialogService.CreateMessageDialog(title, message,
                MessageDialogStyle.Affirmative,
                _ => MessageDialogResult.Canceled,
                dialogSettings: new MetroDialogSettings
                    { DialogMessageFontSize = 12d, AffirmativeButtonText = affirmativeButtonText }
            );
        }

        /// <summary>
        /// Address scanning is tied to attach-first mode.
        /// </summary>
        private bool _ScanAttachmentsForEmailAddresses => _attachFirst;

        private void _OnAttachmentDownloadsFromClinicalRecordStarted(ImmutableArray<string> fileNames)
        {
            // Scanning starts only in attach-first mode and only before the attach-first modal has
            // finished.
            if (!_ScanAttachmentsForEmailAddresses || _attachFirstModalShown) { return; }

            // At least one file must end in .rtf or .pdf: ["scan.PDF", "photo.jpg"] starts
            // scanning, ["photo.jpg"] does not.
            if (fileNames.Any(n => _scannableFileExtensions.Contains(Path.GetExtension(n))))
            {
                SendTo.EmailAddressScanningStarted();
            }
        }

        /// <summary>
        /// Runs after each attachment download: it uploads the file, records its ID for sending,
        /// and adds any addresses found in it while scanning is on. It returns false only when the
        /// upload fails and true otherwise, whether or not addresses were found.
        /// </summary>
        private async Task<bool> _OnAttachmentDownloadCompleted(Attachment attachment, CancellationTokenSource cts)
        {
            // A null token source means the upload cannot be cancelled.
            var uploadResult = await _externalEmailService.UploadAttachment(attachment, cts?.Token ?? CancellationToken.None);

            if (!uploadResult.Success)
            {
                Log.Warning("ExternalEmail: Failed to pre-upload document");
                return false;
            }

            var uploadResponse = uploadResult.Result;

            _preUploadedAttachmentIdsByAttachment[attachment] = uploadResponse.ExternalEmailAttachmentId;
            var foundEmailAddresses = uploadResponse.EmailAddresses;

            // Addresses returned outside a scan are discarded; the attachment ID above is kept
            // either way.
            if (!SendTo.EmailAddressScanningInProgress)
            {
                return true;
            }

            if (foundEmailAddresses.Any())
            {
                // AddRange on the immutable set ignores duplicates, so an address found in two
                // documents counts once in the scanned total.
                _scannedAttachmentEmailAddresses = _scannedAttachmentEmailAddresses.AddRange(foundEmailAddresses);
                return true;
            }

            return true;
        }

        private void _OnAllAttachmentDownloadsCompleted()
        {
            // Runs on the dispatcher through the constructor's filtered subscription and hands
            // SendTo every address gathered so far.
            SendTo.EmailAddressScanningFinished(_scannedAttachmentEmailAddresses);
        }
    }
}
