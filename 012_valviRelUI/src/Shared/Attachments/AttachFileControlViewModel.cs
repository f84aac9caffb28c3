/*
 * Manages the attachment list of a message: it adds files picked from disk, documents downloaded
 * from the clinical system, a generated patient record summary, one NHS.UK advice link and a
 * patient response placeholder, and removes them again. Each add flow runs inside
 * _WithWorkflowInProgress, which disables the add button and publishes a validation notification
 * before and after the work. Every list change goes through the AttachmentListItems setter, which
 * recomputes button state and raises change events for the derived properties. A running byte
 * total grows when an item reaches the loaded state and shrinks when a loaded item is removed.
 * That total and the document count decide whether more can be added. Optional constructor
 * callbacks let the host react to attach, upload, remove and preview events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Entities;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.Shared.Attachments
{
    using valviRel.UI.ExternalEmail.RecordView;
    using valviRel.UI.MessagePatient;

    /// <summary>
    /// Dispose must be called to release the two settings subscriptions and the notification
    /// subject, and to clear the temporary files written for previews.
    /// </summary>
    public class AttachFileControlViewModel :
        ViewModelBase,
        IAttachFileControlViewModelForDesigner,
        IAttachFileControlViewModel,
        IDisposable
    {
        /// <summary>
        /// These two button labels are also passed to the tracker in
        /// _HandleFailedAttachmentDialogResult, so the recorded value is the label of the button
        /// that was clicked.
        /// </summary>
        private const string _attachFailureDialogNegativeButtonText = "OK";
        private const string _attachFailureDialogAffirmativeButtonText = "Get help";
        /// <summary>
        /// Shared tooltip for the desktop and clinical system menu items, which are enabled and
        /// disabled together in _UpdateAddAttachmentButtonState.
        /// </summary>
        private const string _documentAlreadyAttachedTooltipMessage = "You can only attach one document";
        /// <summary>
        /// Static trackers shared by every instance; the attachments tracker records attach clicks,
        /// failures and removals, and the SMS tracker records NHS.UK link previews.
        /// </summary>
        private static readonly AnalyticsAttachmentsTracker _tracker = DesktopAnalytics.Tracker.Attachments();
        private static readonly AnalyticsSmsTracker _analyticsSmsTracker = DesktopAnalytics.Tracker.Sms();
        /// <summary>
        /// Remaining allowance pushed in by SetRemainingLimit. Null means no limit is enforced;
        /// zero or a negative value blocks new files through _WithinAttachmentLimit.
        /// </summary>
        private int? _remainingLimit;
        /// <summary>
        /// Backing array. The count helpers read it directly, while all writes go through the
        /// AttachmentListItems setter so that button state is recomputed.
        /// </summary>
        private ImmutableArray<AttachmentViewModel> _attachmentListItems = ImmutableArray<AttachmentViewModel>.Empty;
        private readonly int _maximumAttachmentCount;
        /// <summary>
        /// Serves both as the limit for a single file and as the limit for the summed size of all
        /// loaded files.
        /// </summary>
        private readonly long _maximumAttachmentFileSizeBytes;
        /// <summary>
        /// Sum of Attachment.Size over items that reached the loaded state through the desktop or
        /// clinical system flows. It is decreased only for items that are neither loading nor in
        /// error, which mirrors when it was increased.
        /// </summary>
        private long _loadedAttachmentsTotalFileSizeBytes;
        private bool _showSelfBookButton;
        private readonly IDialogService _dialogService;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly IAttachmentService _attachmentService;
        private readonly AttachmentsFromProvider _attachmentsFromProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IDefaultBrowserHelper _defaultBrowserHelper;
        private readonly Action<ImmutableArray<string>> _onAttachmentDownloadsFromClinicalRecordStarted;
        private readonly PatientIdentity _patientIdentity;
        private readonly ImmutableArray<DialogFilter> _supportedAttachmentTypes;
        /// <summary>
        /// Optional host hooks. Every call site checks for null first. _postAttach returning false
        /// puts the item into the "Upload failed" error state.
        /// </summary>
        private readonly Action _preAttach;
        private readonly Func<Attachment, CancellationTokenSource, Task<bool>> _postAttach;
        private readonly Action<Attachment> _onRemoveAttachment;
        private readonly Func<Attachment, Task> _fnPreviewAttachment;
        private readonly Action<bool, string> _onAttachPatientRecordSummary;
        private readonly Action _onPreviewPatientRecordSummary;
        /// <summary>
        /// Publishes true when an add workflow starts and false when it ends; exposed through
        /// GetObservable.
        /// </summary>
        private readonly DisposeSafeSubject<AttachmentValidationNotification> _notifications;
        private readonly IDisposable _disposable;
        /// <summary>
        /// Holds the visible button state (enabled, visible, tooltip, spinner, summary button) that
        /// this class keeps in step with the list.
        /// </summary>
        private readonly AttachFileControlButtonsViewModel _buttons;
        private readonly string _context;
        private readonly string _systemProviderName;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        /// <summary>
        /// True only when the host supplied a factory for the NHS.UK link selector; it also keeps
        /// the attach button visible after the file limits are reached.
        /// </summary>
        private readonly bool _includeNhsChoices;
        /// <summary>
        /// Kept as fields so their IsEnabled flags can be changed after the menu has been built.
        /// </summary>
        private readonly DropDownMenuItem _attachFromDesktopMenuItem;
        private readonly DropDownMenuItem _attachFromProviderMenuItem;
        private readonly DropDownMenuItem _addFromNhsChoicesMenuItem;
        private readonly PatientThreadPatient _patient;
        private readonly ISettingsService _settingsService;
        private readonly Action<bool> _setDisplayLatestConsultationsWarning;

        /// <summary>
        /// Stores dependencies, builds the commands, the menu items and the button view model, and
        /// subscribes to the settings streams. The subscriptions are captured so that the
        /// disposable created at the end can release them.
        /// </summary>
        public AttachFileControlViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService,
            IDialogService dialogService,
            IAttachmentService attachmentService,
            AttachmentsFromProvider attachmentsFromProvider,
            ISettingsService settingsService,
            ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            PatientIdentity patientIdentity,
            int maximumAttachmentCount,
            long maximumAttachmentFileSizeBytes,
            bool includePatientRecordSummaryButton,
            string context,
            ImmutableArray<DialogFilter> supportedAttachmentTypes,
            Action preAttach = null,
            Func<Attachment, CancellationTokenSource, Task<bool>> postAttach = null,
            Action<Attachment> onRemoveAttachment = null,
            Func<Attachment, Task> fnPreviewAttachment = null,
            Action<bool, string> onAttachPatientRecordSummary = null,
            Action onPreviewPatientRecordSummary = null,
            IDefaultBrowserHelper defaultBrowserHelper = null,
            Action onAttachButtonClick = null,
            Action onAttachFromDesktopButtonClick = null,
            Action onAttachFromClinicalRecordButtonClick = null,
            Action<ImmutableArray<string>> onAttachmentDownloadsFromClinicalRecordStarted = null,
            bool displayAttachButtons = true,
            bool useLargeButton = false,
            Func<Action<Action<PatientInformationLink>, PatientInformationLink>, MessagePatientLinkSelectorViewModel> fnCreateNhsChoicesViewModel = null,
            bool displayAsLinkButton = false,
            PatientThreadPatient patient = null,
            IRecordViewService recordViewService = null,
            Func<IObservable<bool>> fnGetObsShouldShowSelfBookButton = null,
            Action onAddSelfBookLink = null,
            Action<bool> setDisplayLatestConsultationsWarning = null)
        {
            _schedulerProvider = schedulerProvider;
            _dialogService = dialogService;
            _clinicalSystemService = clinicalSystemService;
            _attachmentService = attachmentService;
            _settingsService = settingsService;
            _attachmentsFromProvider = attachmentsFromProvider;
            _systemCalls = systemCalls;
            _uriOpenerService = uriOpenerService;
            _patientIdentity = patientIdentity;
            _defaultBrowserHelper = defaultBrowserHelper;
            _onAttachmentDownloadsFromClinicalRecordStarted = onAttachmentDownloadsFromClinicalRecordStarted;
            _context = context;
            _maximumAttachmentCount = maximumAttachmentCount;
            _maximumAttachmentFileSizeBytes = maximumAttachmentFileSizeBytes;
            _loadedAttachmentsTotalFileSizeBytes = 0;
            _includeNhsChoices = fnCreateNhsChoicesViewModel != null;
            _setDisplayLatestConsultationsWarning = setDisplayLatestConsultationsWarning;
            // Detected once here for the section list, the summary button visibility and the
            // provider name. Later methods call DetectPrincipalSystemType again when they need it.
            var clinicalSystemType = _clinicalSystemService.DetectPrincipalSystemType();

            // Built only when the host asks for a patient record summary button; otherwise null is
            // passed to the buttons view model. Submitting runs
            // _CreatePatientRecordSummaryFromDropDown, which reads the chosen sections back from
            // _buttons.
            var dropDownButtonMultiSelectViewModel = includePatientRecordSummaryButton
                ? new DropDownButtonMultiSelectViewModel(
                    PatientRecordSectionHelper.GetPatientRecordSectionList(clinicalSystemType, settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.RecordViewLatestConsultations)),
                    includeSelectAll: true,
                    title: $"Create patient record summary",
                    submitText: "Create",
                    onSubmitAction: async () => await _CreatePatientRecordSummaryFromDropDown(),
                    buttonImageUrl: "../Resources/icons8-Clipboard Filled-50.png")
                : null;

            // This description is reused in the provider menu label, the provider modal title and
            // the provider view model.
            _systemProviderName = clinicalSystemType.GetDescription();
            var desktopAttachmentsDescription = $"File from Desktop";
            var providerAttachmentsDescription = $"File from {_systemProviderName}";
            // Tracks the click, notifies the host, then runs the desktop flow. AttachFromDesktop
            // runs this same command, so programmatic calls are tracked too.
            AttachFromDesktopCommand = new AsyncRelayCommand(async () =>
            {
                _tracker.TrackClickedAttachOption("Desktop");
                onAttachFromDesktopButtonClick?.Invoke();
                await _AddAttachmentsFromDesktop();
            });
            // Same pattern for the clinical system. DisplayAttachmentsModal checks the limits
            // before the selection modal opens.
            AttachFromProviderCommand = new AsyncRelayCommand(async () =>
            {
                _tracker.TrackClickedAttachOption("ClinicalSystem");
                onAttachFromClinicalRecordButtonClick?.Invoke();

                await DisplayAttachmentsModal();
            });
            // Synchronous command: it only opens the link selector dialog, and the link is added
            // later through CreateNhsChoicesAttachment.
            var addFromNhsChoicesCommand = new RelayCommand(() => {
                _tracker.TrackClickedAttachOption("NhsChoices");
                _OpenNhsChoicesDialog(fnCreateNhsChoicesViewModel);
            });
            // Wraps the host callback directly; whether the button is shown is driven by
            // ShowSelfBookButton from the subscription below.
            AddSelfBookLink = new RelayCommand(onAddSelfBookLink);

            _supportedAttachmentTypes = supportedAttachmentTypes;
            _preAttach = preAttach;
            _postAttach = postAttach;
            _onRemoveAttachment = onRemoveAttachment;
            _fnPreviewAttachment = fnPreviewAttachment;
            _onAttachPatientRecordSummary = onAttachPatientRecordSummary;
            _onPreviewPatientRecordSummary = onPreviewPatientRecordSummary;
            _patient = patient;

            // Desktop and clinical system items share the "only one document" tooltip. The NHS.UK
            // item has its own tooltip because only one advice link can be added.
            _attachFromDesktopMenuItem = new DropDownMenuItem
            {
                Description = desktopAttachmentsDescription,
                OnSelectAction = AttachFromDesktopCommand,
                Icon = IconKind.Upload,
                TooltipContent = _documentAlreadyAttachedTooltipMessage
            };
            _attachFromProviderMenuItem = new DropDownMenuItem
            {
                Description = providerAttachmentsDescription,
                OnSelectAction = AttachFromProviderCommand,
                Icon = IconKind.Upload,
                TooltipContent = _documentAlreadyAttachedTooltipMessage
            };
            _addFromNhsChoicesMenuItem = new DropDownMenuItem
            {
                Description = "NHS.UK advice",
                OnSelectAction = addFromNhsChoicesCommand,
                Icon = IconKind.Link,
                TooltipContent = "You can only attach one NHS.UK advice link"
            };

            // _CreateMenuItems reads the three menu item fields, so this call has to stay after
            // they are assigned above.
            _buttons = new AttachFileControlButtonsViewModel(
                _dialogService,
                recordViewService,
                dropDownButtonMultiSelectViewModel,
                _CreateMenuItems(),
                onAttachButtonClick,
                useLargeButton,
                _includeNhsChoices,
                displayAsLinkButton);
            DisplayButtons = displayAttachButtons;
            UseLargeButton = useLargeButton;
            // Maps each settings emission to the patient record feature flag, drops repeats, and
            // handles the result on the dispatcher because it changes bound button properties.
            var obsAttachmentSettings = settingsService.GetObservableAppSettings()
                .Select(settings => settings.IsFeatureEnabled(FeatureName.AttachPatientRecord))
                .DistinctUntilChangedSafe()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(attachPatientRecord =>
                {
                    // Skipped when no summary button exists, for example when
                    // includePatientRecordSummaryButton was false.
                    if (_buttons.AttachPatientRecordSummaryButton?.PatientRecordSummaryButton != null)
                    {
                        // The summary button is shown only for Altatec and Vision.
                        if (_IsPatientRecordSummarySupported(clinicalSystemType))
                        {
                            _buttons.AttachPatientRecordSummaryButton.IsPatientRecordSummaryVisible = true;
                            // The enabled state and the "enable record view" prompt are opposites:
                            // with the feature on, the button is enabled and the prompt hidden;
                            // with it off, the reverse. _SetIsPatientRecordSummaryEnabled also
                            // reads IsEnableRecordViewVisible, so the button stays disabled while
                            // the prompt is shown.
                            _buttons.AttachPatientRecordSummaryButton.PatientRecordSummaryButton.SetIsEnabled(attachPatientRecord);
                            _buttons.AttachPatientRecordSummaryButton.IsEnableRecordViewVisible = !attachPatientRecord;
                        }
                    }
                    // Reset on every distinct emission, whether or not the summary button exists.
                    _buttons.ButtonText = "Attach";
                });
            // The self-book stream is optional, so this stays null without a factory; the dispose
            // action uses ?. for that reason.
            var obsSelfBookSettings = fnGetObsShouldShowSelfBookButton != null
                ? fnGetObsShouldShowSelfBookButton()
                    .DistinctUntilChangedSafe()
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(selfBookEnabled => ShowSelfBookButton = selfBookEnabled)
                : null;

            // Created before any workflow can run, because _WithWorkflowInProgress publishes
            // through it.
            _notifications = DisposeSafe.CreateSubject<AttachmentValidationNotification>();
            // One disposable releases the subject and both subscriptions, then asks the attachment
            // service to delete the temp files made for summary and document previews.
            _disposable = Disposable.Create(
                () =>
                {
                    _notifications.Dispose();
                    obsAttachmentSettings.Dispose();
                    obsSelfBookSettings?.Dispose();
                    _attachmentService.ClearPatientRecordSummaryTempFiles();
                    _attachmentService.ClearDocumentPreviewTempFiles();
                });
        }
        
        /// <summary>
        /// Built anew on each read. It excludes items in error state but includes items still
        /// loading, so a pending download already counts as an attachment.
        /// </summary>
        public ImmutableArray<IAttachmentViewModel> SuccessfulAttachments => AttachmentListItems
            .Where(a => !a.IsInErrorState)
            .Cast<IAttachmentViewModel>()
            .ToImmutableArray();

        public bool HasAttachments => SuccessfulAttachments.Any();
        /// <summary>
        /// Read from the backing field; these properties get change notifications only through the
        /// AttachmentListItems setter action.
        /// </summary>
        public bool HasAttachmentErrors => _attachmentListItems.Any(a => a.IsInErrorState);
        public int AttachmentErrorCount => _attachmentListItems.Count(a => a.IsInErrorState);

        public bool HasUsedPatientRecordPreview => Buttons.HasUsedPatientRecordPreview;

        /// <summary>
        /// True only once a patient record PDF is in the list and not in error.
        /// </summary>
        public bool AttachmentsContainsPatientRecord =>
            SuccessfulAttachments.Any(x => x?.Attachment?.Type == AttachmentSourceType.PatientRecordPdf);

        /// <summary>
        /// Set only from the self-book subscription, on the dispatcher.
        /// </summary>
        public bool ShowSelfBookButton
        {
            get => _showSelfBookButton;
            private set => SetProperty(ref _showSelfBookButton, value);
        }
        public ICommand AddSelfBookLink { get; }
        public bool DisplayButtons { get; }
        public bool UseLargeButton { get; }
        /// <summary>
        /// Private so that outside callers go through AttachFromDesktop and AttachFromProvider,
        /// which still run the tracking and host callbacks in the lambdas.
        /// </summary>
        private AsyncRelayCommand AttachFromDesktopCommand { get; }
        private AsyncRelayCommand AttachFromProviderCommand { get; }

        /// <summary>
        /// The action given to SetPropertyWithAction recomputes button and summary state and raises
        /// change events for the derived properties. Those properties have no setters of their own.
        /// </summary>
        public ImmutableArray<AttachmentViewModel> AttachmentListItems
        {
            get => _attachmentListItems;
            private set => SetPropertyWithAction(ref _attachmentListItems, value, _ =>
            {
               // Runs first so that IsAddEnabled is up to date when the summary button state,
               // which depends on it, is worked out.
               _UpdateAddAttachmentButtonState();
               _SetIsPatientRecordSummaryEnabled();
               OnPropertyChangedExplicit(nameof(HasAttachments));
               OnPropertyChangedExplicit(nameof(SuccessfulAttachments));
               OnPropertyChangedExplicit(nameof(HasAttachmentErrors));
               OnPropertyChangedExplicit(nameof(AttachmentErrorCount));
            });
        }

        /// <summary>
        /// Affects only items currently in the list; items added later keep the isRemoveEnabled
        /// value they were created with. _RemoveLink ignores items whose IsRemoveDisplayed is
        /// false.
        /// </summary>
        public void SetIsRemoveEnabled(bool isRemoveEnabled)
        {
            AttachmentListItems.ForEach(att => att.IsRemoveDisplayed = isRemoveEnabled);
        }

        /// <summary>
        /// As with removal, this applies only to existing items; _PreviewAttachment and
        /// _ViewPatientRecordAttachment check IsPreviewEnabled per item.
        /// </summary>
        public void SetIsPreviewEnabled(bool isPreviewEnabled)
        {
            AttachmentListItems.ForEach(att => att.IsPreviewEnabled = isPreviewEnabled);
        }

        public IAttachFileControlButtonsViewModel Buttons => _buttons;

        /// <summary>
        /// The summary button depends on IsAddEnabled, so it is recalculated whenever the add state
        /// changes.
        /// </summary>
        public void SetIsAddEnabled(bool isAddEnabled)
        {
            _buttons.IsAddEnabled = isAddEnabled;
            _SetIsPatientRecordSummaryEnabled();
        }

        public void SetButtonLimitLabel(IRichLabelViewModel label)
        {
            _buttons.SmsLimitsLabel = label;
        }

        public void SetButtonRemainingText(string text)
        {
            _buttons.RemainingText = text;
        }

        /// <summary>
        /// Stores the limit and recomputes button state. For example, 0 disables desktop and
        /// clinical system attaching and produces the weekly-limit tooltip once nothing else can be
        /// added.
        /// </summary>
        public void SetRemainingLimit(int? remainingLimit)
        {
            _remainingLimit = remainingLimit;
            _UpdateAddAttachmentButtonState();
        }

        /// <summary>
        /// Adds and removes by the fixed id "PatientResponseAttachmentId". RemoveAttachment drops
        /// every item with that id, so repeated adds are removed together.
        /// </summary>
        public void HandlePatientResponseAttachment(bool addAttachment)
        {
            if (addAttachment)
            {
                AddAttachment(AttachmentViewModel.CreatePatientResponseAttachment("PatientResponseAttachmentId", "Response"));
            }
            else
            {
                RemoveAttachment("PatientResponseAttachmentId");
            }
        }

        /// <summary>
        /// Subscribers receive the true/false workflow notifications from _WithWorkflowInProgress.
        /// </summary>
        public IObservable<AttachmentValidationNotification> GetObservable()
        {
            return _notifications.SafeObservable();
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// Shows the limit dialogs instead of the picker when the document count or byte total is
        /// already at its maximum. Otherwise it passes the current ids so the picker can show what
        /// is already attached, and passes DownloadFromProvider as the callback.
        /// </summary>
        public async Task DisplayAttachmentsModal(string context = null)
        {
            if (_GetAttachedFileCount() >= _maximumAttachmentCount)
            {
                await _CreateTooManyAttachmentsDialog();
                return;
            }
            if (_loadedAttachmentsTotalFileSizeBytes >= _maximumAttachmentFileSizeBytes)
            {
                await _CreateCumulativeAttachmentSizeReachedDialog();
                return;
            }
            _dialogService.CreateAndShowModalDialog(
                $"Attaching from {_systemProviderName}",
                _ =>
                    new AttachFilesFromProviderViewModel(
                        _schedulerProvider,
                        _systemCalls,
                        _attachmentsFromProvider,
                        _systemProviderName, AttachmentListItems.ToImmutableArray(x => x.Id),
                        DownloadFromProvider,
                        context ?? _context));
        }

        /// <summary>
        /// The sections view model receives dialog.Close to close itself and
        /// _CreatePatientRecordSummary to run with the chosen sections.
        /// </summary>
        public void DisplayPreAttachPatientRecordModal()
        {
            _dialogService.CreateAndShowModalDialog(
                "Attaching patient record",
                dialog =>
                    new RecordSectionsViewModel(
                    clinicalSystemType: _clinicalSystemService.DetectPrincipalSystemType(),
                    includeLatestConsultations: _settingsService.GetAppSettings().IsFeatureEnabled(FeatureName.RecordViewLatestConsultations),
                    onActionComplete: dialog.Close,
                    _CreatePatientRecordSummary));
        }

        /// <summary>
        /// Treats providerAttachments as the full listing with checkbox state. Unchecked items that
        /// were attached are removed, and checked items not yet attached get placeholders and are
        /// then downloaded one at a time.
        /// </summary>
        public async Task DownloadFromProvider(ImmutableArray<AttachmentFromProviderViewModel> providerAttachments)
        {
            await _WithWorkflowInProgress(async () => {

                // Snapshot taken before any change, so the placeholders added below are not
                // treated as already attached by the later filters.
                var existingAttachmentIds = AttachmentListItems
                    .Select(attachment => attachment.Id)
                    .ToImmutableArray();

                // Example: 3 items checked, one of which is already attached, gives 3 − 1 = 2 new.
                // With 2 documents attached and a maximum of 5, 2 + 2 = 4 passes the check.
                var totalSelectedAttachments = providerAttachments.Count(attachment => attachment.ProviderAttachmentIsChecked) -
                                               providerAttachments.Count(a => existingAttachmentIds.Contains(a.ProviderAttachmentDocumentId));

                if (_GetAttachedFileCount() + totalSelectedAttachments > _maximumAttachmentCount)
                {
                    await _CreateTooManyAttachmentsDialog();
                    return;
                }

                // Checkbox cleared on an item that is currently attached; it is removed from the
                // list.
                var deselectedAttachments = providerAttachments
                    .Where(attachment => !attachment.ProviderAttachmentIsChecked && existingAttachmentIds.Contains(attachment.ProviderAttachmentDocumentId));
                foreach (var attachment in deselectedAttachments)
                {
                    // ToList copies the matches because the setter below replaces the array. As in
                    // _RemoveLink, the size is subtracted only for an item that was counted when
                    // it loaded.
                    foreach (var existing in AttachmentListItems.Where(x => x.Id == attachment.ProviderAttachmentDocumentId).ToList())
                    {
                        if (existing.Attachment != null)
                        {
                            _onRemoveAttachment?.Invoke(existing.Attachment);
                        }
                        if (!existing.IsInErrorState && !existing.IsLoading)
                        {
                            _loadedAttachmentsTotalFileSizeBytes -= existing.Attachment?.Size ?? 0;
                        }
                    }
                    AttachmentListItems = AttachmentListItems
                        .RemoveAll(x => x.Id == attachment.ProviderAttachmentDocumentId);
                }

                // Placeholders with no Attachment yet. The yyyy-MM-dd HH:mm format sorts as text
                // in time order, so descending puts the newest first and items without a time
                // (empty string) last.
                var newAttachments = providerAttachments
                    .Where(providerAttachment => providerAttachment.ProviderAttachmentIsChecked && !existingAttachmentIds.Contains(providerAttachment.ProviderAttachmentDocumentId))
                    .Select(providerAttachment => new AttachmentViewModel(
                        providerAttachment.ProviderAttachmentDocumentId,
                        providerAttachment.ProviderAttachmentDisplayName,
                        _RemoveLink,
                        isRemoveEnabled: true,
                        providerAttachment.ProviderAttachmentAddedAt?.ToString("yyyy-MM-dd HH:mm") ?? string.Empty,
                        _context,
                        LinkType.Document))
                    .OrderByDescendingSafe(x => x.TimeAddedDisplay)
                    .ToList();
                // AddRange appends without the link type ordering used by AddAttachment.
                AttachmentListItems = AttachmentListItems.AddRange(newAttachments);

                var haveMappedDocmanFile = false;
                // Checked, not attached before this call, and still in the list: that is, the
                // placeholders just added.
                var attachmentsToDownload = providerAttachments
                    .Where(
                        attachment => attachment.ProviderAttachmentIsChecked
                            && !existingAttachmentIds.Contains(attachment.ProviderAttachmentDocumentId)
                            && AttachmentListItems.Select(x => x.Id).Contains(attachment.ProviderAttachmentDocumentId))
                    .ToImmutableArray();
                // The host receives the file names of all downloads before the first one starts.
                _onAttachmentDownloadsFromClinicalRecordStarted?.Invoke(
                    attachmentsToDownload
                        .Select(a => a.ProviderAttachmentFileName)
                        .ToImmutableArray());
                // Downloads run one after another, so failure dialogs appear one at a time and
                // each result is recorded before the next request.
                foreach (var attachment in attachmentsToDownload)
                {
                    var attachmentResult = await _attachmentService.GetAttachmentFromProvider(_patientIdentity, attachment.ProviderAttachmentDocumentId);
                    if (!attachmentResult.Success)
                    {
                        // If the placeholder is no longer in the list, for example because it was
                        // removed during an earlier await, the failure is skipped without a
                        // dialog.
                        if (AttachmentListItems.Select(x => x.Id).Contains(attachment.ProviderAttachmentDocumentId))
                        {
                            // On Altatec, a patient without an NHS identifier gets a dedicated
                            // dialog. Every other failure gets the dialog with the help link.
                            if (_clinicalSystemService.DetectPrincipalSystemType() != PrincipalSystemType.Altatec ||
                                _patientIdentity.Identifers.Any(x => x.Type == PatientIdentifierType.NhsNumber))
                            {
                                var dialog = _CreateMessageDialogWithAttachmentSupportLink(
                                    "We couldn't attach that file",
                                    $"We've had some problems attaching the file called {attachment.ProviderAttachmentDescriptiveText} with the filename {attachment.ProviderAttachmentFileName}.\nPlease try again.");
                                // The dialog is awaited so the tracker can record which button the
                                // user pressed.
                                var result = await dialog;
                                _HandleFailedAttachmentDialogResult(result, attachmentResult.Error);
                            }
                            else
                            {
                                await _CreateMessageDialog(
                                    "Patient has no NHS Number",
                                    $"We've had some problems attaching the file called {attachment.ProviderAttachmentDescriptiveText} with the filename {attachment.ProviderAttachmentFileName}.\nPlease ensure the patient has an NHS number set.");
                                // This dialog has a single button, so no button label is tracked.
                                _tracker.TrackFailedToAttach(attachmentResult.Error, _context, null);
                            }
                            AttachmentListItems
                                .Where(x => x.Id == attachment.ProviderAttachmentDocumentId)
                                .ForEach(att => att.DisplayInGenericErrorState("We couldn't attach that file"));
                        }

                        continue;
                    }

                    // Adds the extension from the downloaded file name to the listing's file name
                    // when the listing name lacks it (see _MapProviderFileName).
                    var fileName = _MapProviderFileName(attachment, attachmentResult.Result);
                    var mappedFileName = DocmanExtensionHelper.MapDocmanFileName(fileName);
                    // The flag is set if any file in the batch was renamed by the mapping helper;
                    // a single notice is shown after the loop.
                    haveMappedDocmanFile = haveMappedDocmanFile || mappedFileName != fileName;

                    // The item is marked MedicalRecord, which the duplicate check in
                    // _UpdateAttachmentToLoadedOrErrorState looks for.
                    var loadedResult = attachmentResult.Result.WithTypeAndName(AttachmentSourceType.MedicalRecord, mappedFileName);
                    await _UpdateAttachmentToLoadedOrErrorState(loadedResult);
                }

                if (haveMappedDocmanFile)
                    await _CreateDocmanFileAttachedDialog();
            });
        }

        public Task AttachFromDesktop() => AttachFromDesktopCommand.ExecuteAsync(null);

        public Task AttachFromProvider() => AttachFromProviderCommand.ExecuteAsync(null);

        /// <summary>
        /// Goes through _AddAndSortAttachments, so the link type ordering is applied on every
        /// single add.
        /// </summary>
        public void AddAttachment(AttachmentViewModel attachment)
        {
            AttachmentListItems = _AddAndSortAttachments(new[] { attachment });
        }

        /// <summary>
        /// OrderBy is a stable sort, so within a rank the insertion order is kept. NHS.UK links
        /// come first, the patient response next, then documents, Florey and video; any other
        /// LinkType throws ArgumentOutOfRangeException.
        /// </summary>
        private ImmutableArray<AttachmentViewModel> _AddAndSortAttachments(IEnumerable<AttachmentViewModel> attachments) =>
            AttachmentListItems
                .AddRange(attachments)
                .OrderBy(_LinkTypeComparer)
                .ToImmutableArray();

        /// <summary>
        /// Removes every item with that id without calling _onRemoveAttachment or changing the byte
        /// total.
        /// </summary>
        public void RemoveAttachment(string attachmentId)
            => AttachmentListItems = AttachmentListItems.RemoveAll(x => x.Id == attachmentId);

        /// <summary>
        /// The try/finally makes sure the add button is re-enabled and the false notification is
        /// published even if the action throws. The spinner is used only when requested.
        /// </summary>
        private async Task _WithWorkflowInProgress(Func<Task> action, bool showSpinnerDuringWork = false)
        {
            void setHasWorkflowInProgress(bool hasWorkflowInProgress)
            {
                if (showSpinnerDuringWork)
                {
                    _buttons.IsSpinnerVisible = hasWorkflowInProgress;
                }
                _buttons.IsAddEnabled = !hasWorkflowInProgress;
                _SetIsPatientRecordSummaryEnabled();
                _notifications.SafeOnNext(new AttachmentValidationNotification(hasWorkflowInProgress));
            }
            try
            {
                setHasWorkflowInProgress(true);
                await action();
            }
            finally
            {
                setHasWorkflowInProgress(false);
            }
        }

        /// <summary>
        /// Checks run in order: single-file size, then cumulative size, then duplicates, then
        /// upload. Example with a 10 MB limit and 7 MB loaded: a 12 MB file fails the first check,
        /// and a 4 MB file fails the second because 4 + 7 &gt; 10.
        /// </summary>
        private async Task _UpdateAttachmentToLoadedOrErrorState(Attachment attachment)
        {
            if (attachment.Size > _maximumAttachmentFileSizeBytes)
            {
                var errorMessage = $"File size is over {_maximumAttachmentFileSizeBytes.ConvertToReadableFormat()} limit";
                AttachmentListItems
                    .Where(x => x.Id == attachment.Id)
                    .ForEach(att => att.DisplayInTooLargeErrorState(attachment, errorMessage));
                return;
            }
            if (attachment.Size + _loadedAttachmentsTotalFileSizeBytes > _maximumAttachmentFileSizeBytes)
            {
                var errorMessage = $"Total size of attachments is over {_maximumAttachmentFileSizeBytes.ConvertToReadableFormat()} limit";
                AttachmentListItems
                    .Where(x => x.Id == attachment.Id)
                    .ForEach(att => att.DisplayInTooLargeErrorState(attachment, errorMessage));
                return;
            }
            // Placeholders have no Attachment until loaded, so only a previously loaded clinical
            // record with the same id counts as a duplicate.
            if (AttachmentListItems.Select(x => x.Attachment).Any(x => x != null && x.Type == AttachmentSourceType.MedicalRecord && x.Id == attachment.Id))
            {
                await _CreateFileAlreadyAttachedDialog(attachment.FileName);
                return;
            }
            // No token is passed, so uploads of clinical system documents are not cancelled on
            // removal.
            if (_postAttach != null && !await _postAttach(attachment, null))
            {
                AttachmentListItems
                    .Where(x => x.Id == attachment.Id)
                    .ForEach(att => att.DisplayInGenericErrorState("Upload failed"));
                return;
            }
            // The total is raised before the button state is recomputed, so the new size counts
            // toward the limit straight away.
            _loadedAttachmentsTotalFileSizeBytes += attachment.Size;
            _UpdateAddAttachmentButtonState();
            AttachmentListItems
                .Where(x => x.Id == attachment.Id)
                .ForEach(att => att.DisplayInLoadedState(attachment, _PreviewAttachment, isPreviewEnabled: true));
        }

        /// <summary>
        /// Calls the pre-attach hook, checks the limits, opens the file dialog, then loads,
        /// validates and uploads each chosen file in turn inside the workflow wrapper.
        /// </summary>
        private async Task _AddAttachmentsFromDesktop()
        {
            await _WithWorkflowInProgress(async () =>
            {
                _preAttach?.Invoke();
                if (_GetAttachedFileCount() >= _maximumAttachmentCount)
                {
                    await _CreateTooManyAttachmentsDialog();
                    return;
                }

                if (_loadedAttachmentsTotalFileSizeBytes >= _maximumAttachmentFileSizeBytes)
                {
                    await _CreateCumulativeAttachmentSizeReachedDialog();
                    return;
                }

                var filePaths = _dialogService.GetFilePathsFromOpenFileDialog(_supportedAttachmentTypes);
                // Cancelling the file dialog gives an empty array, and the flow ends without a
                // message.
                if (filePaths.Length == 0)
                {
                    return;
                }

                // Example: 3 documents attached, a maximum of 5 and 3 files picked gives 6 > 5, so
                // the dialog is shown and none of the picked files are added.
                if (_GetAttachedFileCount() + filePaths.Length > _maximumAttachmentCount)
                {
                    await _CreateTooManyAttachmentsDialog();
                    return;
                }
                var haveMappedDocmanFile = false;

                foreach (var filePath in filePaths)
                {
                    // The service is given the size limit and returns Success false with an Error
                    // reason, which is inserted into the dialog text.
                    var attachmentResult = await _attachmentService.GetAttachmentFromFileSystem(filePath, _maximumAttachmentFileSizeBytes);
                    if (!attachmentResult.Success)
                    {
                        await _CreateMessageDialog("We couldn't attach that file",
                            $"We had some problems attaching the file that you selected, because {attachmentResult.Error}.\n\nPlease try again or choose a different file. If this keeps happening, contact our support team.");
                        continue;
                    }
                    // For local files the id is compared with the selected path, so choosing the
                    // same path twice is caught here.
                    if (AttachmentListItems.Select(x => x.Attachment).Any(x => x != null && x.Type == AttachmentSourceType.LocalFile && x.Id == filePath))
                    {
                        await _CreateFileAlreadyAttachedDialog(filePath);
                        continue;
                    }

                    var attachment = attachmentResult.Result;
                    // When the mapping helper changes the name, the attachment is recreated with
                    // the new name and a notice is shown after the loop.
                    var mappedFileName = DocmanExtensionHelper.MapDocmanFileName(attachment.FileName);
                    if (mappedFileName != attachment.FileName)
                    {
                        haveMappedDocmanFile = true;
                        attachment = attachment.WithNewName(mappedFileName);
                    }

                    // One token source per file, so removing that item before its upload finishes
                    // cancels only its own upload.
                    var cts = new CancellationTokenSource();
                    var uploadNoLongerCancellable = false;
                    try
                    {
                        // The local function captures the variable uploadNoLongerCancellable, not
                        // its value. After it is set to true, removing the item skips Cancel on a
                        // token source that the finally block has already disposed.
                        void removeAndCancelUpload(AttachmentViewModel a) => _CancelUploadAndRemoveLink(a, cts, uploadNoLongerCancellable);
                        AddAttachment(new AttachmentViewModel(
                            attachment.Id,
                            attachment.FileName,
                            removeAndCancelUpload,
                            isRemoveEnabled: true,
                            timeAddedDisplay: string.Empty,
                            context: _context,
                            LinkType.Document,
                            attachmentSize: attachment.Size.ConvertToReadableFormat()));

                        // These are the same size checks as in
                        // _UpdateAttachmentToLoadedOrErrorState, repeated here so the upload can
                        // receive this file's token source.
                        if (attachment.Size > _maximumAttachmentFileSizeBytes)
                        {
                            var errorMessage = $"File size is over {_maximumAttachmentFileSizeBytes.ConvertToReadableFormat()} limit";
                            AttachmentListItems
                                .Where(x => x.Id == attachment.Id)
                                .ForEach(att => att.DisplayInTooLargeErrorState(attachment, errorMessage));
                        }
                        else if (attachment.Size + _loadedAttachmentsTotalFileSizeBytes > _maximumAttachmentFileSizeBytes)
                        {
                            var errorMessage = $"Total size of attachments is over {_maximumAttachmentFileSizeBytes.ConvertToReadableFormat()} limit";
                            AttachmentListItems
                                .Where(x => x.Id == attachment.Id)
                                .ForEach(att => att.DisplayInTooLargeErrorState(attachment, errorMessage));
                        }
                        else
                        {
                            if (_postAttach != null && !await _postAttach(attachment, cts))
                            {
                                AttachmentListItems
                                    .Where(x => x.Id == attachment.Id)
                                    .ForEach(att => att.DisplayInGenericErrorState("Upload failed"));
                                // Set before continue so that a later removal of the failed item
                                // does not try to cancel.
                                uploadNoLongerCancellable = true;
                                continue;
                            }
                            _loadedAttachmentsTotalFileSizeBytes += attachment.Size;
                            _UpdateAddAttachmentButtonState();
                            AttachmentListItems
                                .Where(x => x.Id == attachment.Id)
                                .ForEach(att => att.DisplayInLoadedState(attachment, _PreviewAttachment, isPreviewEnabled: true));
                        }

                        uploadNoLongerCancellable = true;
                    }
                    finally
                    {
                        // Runs for every file, including the continue path after a failed upload.
                        cts?.Dispose();
                    }
                }

                if (haveMappedDocmanFile)
                    await _CreateDocmanFileAttachedDialog();
            });
        }

        /// <summary>
        /// Order in the menu: desktop, clinical system, then NHS.UK advice when a selector factory
        /// was supplied.
        /// </summary>
        private ImmutableArray<DropDownMenuItem> _CreateMenuItems()
        {
            var builder = ImmutableArray.CreateBuilder<DropDownMenuItem>();
            builder.Add(_attachFromDesktopMenuItem);
            builder.Add(_attachFromProviderMenuItem);
            if (_includeNhsChoices)
            {
                builder.Add(_addFromNhsChoicesMenuItem);
            }
            return builder.ToImmutableOptimized();
        }

        /// <summary>
        /// The factory receives CreateNhsChoicesAttachment as the callback to run when the user
        /// picks a link.
        /// </summary>
        private void _OpenNhsChoicesDialog(Func<Action<Action<PatientInformationLink>, PatientInformationLink>, MessagePatientLinkSelectorViewModel> fnCreateNhsChoicesViewModel)
        {
            _dialogService.CreateAndShowModalDialog(
                $"Attaching from NhsChoices",
                _ => fnCreateNhsChoicesViewModel(CreateNhsChoicesAttachment));
        }

        /// <summary>
        /// Builds the link item with a remove action that also clears the selector's selection, and
        /// a preview action that opens the URL.
        /// </summary>
        public void CreateNhsChoicesAttachment(Action<PatientInformationLink> fnSelectNhsChoicesLink, PatientInformationLink selectedLink)
        {
            var nhsChoicesViewModel = AttachmentViewModel.CreateNhsChoicesAttachment(
                selectedLink.Url,
                $"NHS.UK advice: {selectedLink.Name}",
                viewModel => _RemoveNhsChoicesLink(viewModel, fnSelectNhsChoicesLink),
                () =>
                {
                    // The link is tracked and opened only when a launchable URL can be built from
                    // it.
                    var uri = UrlMatches.CreateLaunchableUrl(selectedLink.Url);
                    if (!uri.IsNullOrEmpty())
                    {
                        _analyticsSmsTracker.TrackClickedPreviewAttachment(null, "NhsChoices");
                        _uriOpenerService.Open(uri);
                    }
                });
            // Disabled before the add, so the button state recomputed by the setter already sees
            // the NHS.UK option as used.
            _addFromNhsChoicesMenuItem.IsEnabled = false;
            AddAttachment(nhsChoicesViewModel);
        }

        /// <summary>
        /// Clears the host selection with null and re-enables the menu item before removing, so the
        /// recomputed button state offers the option again. The item is removed by reference, not
        /// by id.
        /// </summary>
        private void _RemoveNhsChoicesLink(AttachmentViewModel linkViewModel, Action<PatientInformationLink> onSelectLink)
        {
            onSelectLink(null);
            _tracker.DocumentRemoved("NhsChoices", null, null, null, _context);
            _addFromNhsChoicesMenuItem.IsEnabled = true;
            AttachmentListItems = AttachmentListItems.Remove(linkViewModel);
        }

        /// <summary>
        /// The flag is the captured value from the desktop flow; cancel is skipped once the upload
        /// has finished or failed.
        /// </summary>
        private void _CancelUploadAndRemoveLink(AttachmentViewModel source, CancellationTokenSource cts, bool uploadCompleted)
        {
            if (!uploadCompleted)
            {
                cts.Cancel();
            }

            _RemoveLink(source);
        }

        /// <summary>
        /// Does nothing for items whose remove action is hidden. The host hook runs only when the
        /// item has an Attachment, that is after it loaded or failed with a known file.
        /// </summary>
        private void _RemoveLink(AttachmentViewModel source)
        {
            if (source.IsRemoveDisplayed)
            {
                if (source.Attachment != null)
                {
                    _onRemoveAttachment?.Invoke(source.Attachment);
                }
                if (!source.IsInErrorState && !source.IsLoading)
                {
                    // Items in error or still loading were never added to the total, so only
                    // loaded items are subtracted.
                    _loadedAttachmentsTotalFileSizeBytes -= source.Attachment?.Size ?? 0;
                }
                AttachmentListItems = AttachmentListItems.RemoveAll(x => x.Id == source.Id);
            }
        }

        /// <summary>
        /// Also clears the latest-consultations warning that _CreatePatientRecordSummary may have
        /// switched on.
        /// </summary>
        private void _RemovePatientRecordSummaryLink(AttachmentViewModel source)
        {
            _RemoveLink(source);
            _setDisplayLatestConsultationsWarning?.Invoke(false);
        }

        /// <summary>
        /// Previews only when the item allows it and the host supplied a preview function.
        /// </summary>
        private async Task _PreviewAttachment(AttachmentViewModel source)
        {
            if (source.IsPreviewEnabled)
            {
                if (_fnPreviewAttachment != null)
                {
                    await _fnPreviewAttachment?.Invoke(source.Attachment);
                }
            }
        }

        /// <summary>
        /// Writes the PDF to a temp file named from the id with spaces removed and opens it in a
        /// browser. The temp files are cleared on dispose.
        /// </summary>
        private async Task _ViewPatientRecordAttachment(AttachmentViewModel source)
        {
            if (source.IsPreviewEnabled && _defaultBrowserHelper != null)
            {
                var wrappedPdfPath = _attachmentService.GeneratePatientRecordSummaryTempFile(source.Attachment?.Contents, source.Attachment?.Id?.Replace(" ", ""));
                if (!wrappedPdfPath.Success)
                {
                    await _dialogService.CreateMessageDialog("Preview failed", "Failed to save the preview file to your computer, please check that you have enough available memory", MessageDialogStyle.Affirmative, _ => MessageDialogResult.Affirmative, null);
                    return;
                }
                _systemCalls.ViewFileInBrowserPrioritiseChrome(wrappedPdfPath.Result, _defaultBrowserHelper, "Unable to view patient record summary PDF");
                // Recorded on the buttons view model and exposed through
                // HasUsedPatientRecordPreview.
                _buttons.HasUsedPatientRecordPreview = true;
                _onPreviewPatientRecordSummary?.Invoke();
            }
        }

        /// <summary>
        /// Unlike AttachmentsContainsPatientRecord, this also counts a summary in error state, so a
        /// failed upload still keeps the summary button disabled.
        /// </summary>
        private bool _HasAttachedPatientRecord() => AttachmentListItems.Any(x => x.Attachment?.Type == AttachmentSourceType.PatientRecordPdf);

        private Task _CreateDocmanFileAttachedDialog() =>
            _CreateMessageDialog("Docman file attached", "You have selected one or more Docman files,\nthey will be attached as images with no annotations");

        private Task _CreateTooManyAttachmentsDialog() =>
            _CreateMessageDialog("Too many attachments", $"You can only add a maximum number of {_maximumAttachmentCount} attachments");

        private Task _CreateFileAlreadyAttachedDialog(string filename) =>
            _CreateMessageDialog("File already attached", $"The file {filename} has already been attached to this message");
        private Task _CreateCumulativeAttachmentSizeReachedDialog() =>
            _CreateMessageDialog("Total attachment size limit reached", $"You can only add up to {_maximumAttachmentFileSizeBytes.ConvertToReadableFormat()} of attachments");

        /// <summary>
        /// Reads the sections ticked in the drop-down from the buttons view model.
        /// </summary>
        private Task _CreatePatientRecordSummaryFromDropDown()
        {
            var sectionsToInclude = PatientRecordSectionHelper.GetPatientRecordSectionToInclude(_buttons);
            return _CreatePatientRecordSummary(sectionsToInclude);
        }

        /// <summary>
        /// Runs with the spinner. It checks the document count, rejects an empty section list,
        /// generates the PDF, reports the outcome to the host, adds the item, and then uploads it.
        /// </summary>
        private async Task _CreatePatientRecordSummary(ImmutableArray<PatientRecordSection> sectionsToInclude)
        {
            await _WithWorkflowInProgress(async () =>
            {
                if (_GetAttachedFileCount() >= _maximumAttachmentCount)
                {
                    await _CreateTooManyAttachmentsDialog();
                    return;
                }

                // Built before the empty check so the same text can be reported to the host for
                // both success and failure.
                var sectionsToIncludeCommaSeparated = sectionsToInclude.ToCommaSeperated(x => x.GetDescription());
                if (sectionsToInclude.None())
                {
                    await _CreateFailedToAttachPatientRecordSummaryDialog(message: $"No sections of the patient record were selected");
                    return;
                }

                var patientRecordResponse = await _attachmentService.GeneratePatientRecordSummary(_patientIdentity, sectionsToInclude, _patient);

                if (!patientRecordResponse.Success || patientRecordResponse.Result == null)
                {
                    _onAttachPatientRecordSummary?.Invoke(false, sectionsToIncludeCommaSeparated);
                    await _CreateFailedToAttachPatientRecordSummaryDialog("Please try again.");
                    return;
                }

                _onAttachPatientRecordSummary?.Invoke(true, sectionsToIncludeCommaSeparated);

                // The item is put into the loaded state before it is added, so it appears ready,
                // with preview going to _ViewPatientRecordAttachment and removal to
                // _RemovePatientRecordSummaryLink.
                var attachment = new AttachmentViewModel(
                    "",
                    patientRecordResponse.Result.FileName,
                    _RemovePatientRecordSummaryLink,
                    isRemoveEnabled: true,
                    "",
                    _context,
                    LinkType.Document);
                attachment.DisplayInLoadedState(patientRecordResponse.Result,  _ViewPatientRecordAttachment, isPreviewEnabled: true);

                AddAttachment(attachment);
                // The warning is shown only when the chosen sections include LatestConsultations.
                _setDisplayLatestConsultationsWarning?.Invoke(sectionsToInclude.Contains(PatientRecordSection.LatestConsultations));

                // The upload runs after the item is visible; on failure the same item switches to
                // the "Upload failed" error state.
                if (_postAttach != null && !await _postAttach(patientRecordResponse.Result, null))
                {
                    attachment.DisplayInGenericErrorState("Upload failed");
                }
            }, showSpinnerDuringWork: true);
        }

        private async Task _CreateFailedToAttachPatientRecordSummaryDialog(string message)
        {
            await _CreateMessageDialog("An error occurred generating the patient record summary", message);
        }

        private void _SetIsPatientRecordSummaryEnabled()
        {
            // Enabled only when no patient record is in the list, adding is enabled, and the
            // record view prompt is hidden.
            _buttons.AttachPatientRecordSummaryButton?.PatientRecordSummaryButton?.SetIsEnabled(!_HasAttachedPatientRecord() && _buttons.IsAddEnabled && !_buttons.AttachPatientRecordSummaryButton.IsEnableRecordViewVisible);
        }

        /// <summary>
        /// Single-button dialog; the default result function returns Canceled.
        /// </summary>
        private Task<MessageDialogResult> _CreateMessageDialog(string title, string message)
            => _dialogService.CreateMessageDialog(title, message, MessageDialogStyle.Affirmative, _ => MessageDialogResult.Canceled,
                new MetroDialogSettings {DialogMessageFontSize = 12});

        /// <summary>
        /// Two-button variant whose affirmative button opens the support article in
        /// _HandleFailedAttachmentDialogResult.
        /// </summary>
        private Task<MessageDialogResult> _CreateMessageDialogWithAttachmentSupportLink(string title, string message)
            => _dialogService.CreateMessageDialog(title, message, MessageDialogStyle.AffirmativeAndNegative, _ => MessageDialogResult.Canceled,
                new MetroDialogSettings
                {
                    DialogMessageFontSize = 12,
                    AffirmativeButtonText = _attachFailureDialogAffirmativeButtonText,
                    NegativeButtonText = _attachFailureDialogNegativeButtonText
                });

        private void _HandleFailedAttachmentDialogResult(MessageDialogResult result, string errorReason)
        {
            if (result is MessageDialogResult.Affirmative)
            {
                _tracker.TrackFailedToAttach(errorReason, _context, _attachFailureDialogAffirmativeButtonText);
                _uriOpenerService.Open("https://support.example/en/articles/cannot-attach-documents");
            }
            else
            {
                _tracker.TrackFailedToAttach(errorReason, _context, _attachFailureDialogNegativeButtonText);
            }
        }

        /// <summary>
        /// Matches the last extension, optionally followed by ".xx2". "letter.pdf" gives ".pdf" and
        /// "scan.tif.xx2" gives ".tif.xx2", because the leftmost match starting at a dot that
        /// reaches the end wins.
        /// </summary>
        private static readonly Regex _hasExtensionPattern = new(@"\.\w+(?:\.xx2)?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// Example: listing name "Referral letter" and downloaded name "abc.pdf" give "Referral
        /// letter.pdf". A listing name already ending in ".pdf" (in any case), or a downloaded name
        /// with no extension, leaves the listing name unchanged.
        /// </summary>
        private string _MapProviderFileName(AttachmentFromProviderViewModel attachmentListing, Attachment providerAttachment)
        {
            var match = _hasExtensionPattern.Match(providerAttachment.FileName);
            var fileExtension = match.Success ? match.Groups[0].Value : null;
            if (fileExtension != null && !attachmentListing.ProviderAttachmentFileName.EndsWith(fileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                return $"{attachmentListing.ProviderAttachmentFileName}{fileExtension}";
            }
            else
            {
                return attachmentListing.ProviderAttachmentFileName;
            }
        }

        private bool _IsPatientRecordSummarySupported(PrincipalSystemType clinicalSystemType) =>
            clinicalSystemType == PrincipalSystemType.Altatec ||
            clinicalSystemType == PrincipalSystemType.Vision;

        /// <summary>
        /// Example: 5 documents with a maximum of 5, and NHS.UK advice included and not yet used.
        /// Desktop and clinical system items are disabled, the button stays visible and enabled for
        /// the NHS.UK option, and the tooltip is turned on.
        /// </summary>
        private void _UpdateAddAttachmentButtonState()
        {
            var withinAttachmentLimit = _WithinAttachmentLimit();
            var canAttachMoreFiles = _CanAttachMoreFiles() && withinAttachmentLimit;
            _buttons.IsAttachmentButtonVisible = _includeNhsChoices || canAttachMoreFiles; //Always show the attach button if NhsChoices is present so option to NhsChoices is available
            var isButtonEnabled = canAttachMoreFiles || _addFromNhsChoicesMenuItem.IsEnabled;
            SetIsAddEnabled(isButtonEnabled);
            _buttons.IsButtonTooltipEnabled = !canAttachMoreFiles;
            _buttons.ButtonTooltipText = _GetToolTipText(withinAttachmentLimit, _includeNhsChoices, isButtonEnabled);
            _attachFromDesktopMenuItem.IsEnabled = canAttachMoreFiles;
            _attachFromProviderMenuItem.IsEnabled = canAttachMoreFiles;
        }

        /// <summary>
        /// The disabled state takes priority. The weekly-limit text appears only when the remaining
        /// allowance has run out; otherwise the generic "cannot attach" text is used.
        /// </summary>
        private static string _GetToolTipText(bool withinLimit, bool includeNhsChoices, bool isButtonEnabled)
        {
            if (!isButtonEnabled)
            {
                if (!withinLimit)
                {
                    return "Your practice has reached its weekly limits, please upgrade to get unlimited";
                }
                return "You cannot attach anything else to this message";
            }

            if (!includeNhsChoices)
            {
                return "Attach file";
            }

            return "Attach file or NHS.UK advice";
        }

        /// <summary>
        /// Both the document count and the byte total must be below their limits.
        /// </summary>
        private bool _CanAttachMoreFiles() => _GetAttachedFileCount() < _maximumAttachmentCount && _loadedAttachmentsTotalFileSizeBytes < _maximumAttachmentFileSizeBytes;

        /// <summary>
        /// Counts only Document links, including items still loading or in error; links and the
        /// patient response do not count.
        /// </summary>
        private int _GetAttachedFileCount() => _attachmentListItems.Count(i => i.LinkType == LinkType.Document);

        /// <summary>
        /// Adds an item that is already loaded, without size checks, the upload hook or a change to
        /// the byte total.
        /// </summary>
        public void AddAndDisplayLoadedAttachment(Attachment attachment)
        {
            AddAttachment(
                new AttachmentViewModel(
                    attachment.Id,
                    attachment.FileName,
                    _RemoveLink,
                    isRemoveEnabled: true,
                    timeAddedDisplay: string.Empty,
                    context: _context,
                    LinkType.Document,
                    attachmentSize: attachment.Size.ConvertToReadableFormat()));

            AttachmentListItems
                .Where(x => x.Id == attachment.Id)
                .ForEach(att => att.DisplayInLoadedState(attachment, _PreviewAttachment, isPreviewEnabled: true));
        }

        /// <summary>
        /// A lifted comparison with null is false, so null needs its own check: null and 3 pass,
        /// and 0 fails.
        /// </summary>
        private bool _WithinAttachmentLimit() => _remainingLimit > 0 || _remainingLimit == null;

        /// <summary>
        /// Sort key for _AddAndSortAttachments; a lower rank appears earlier in the list.
        /// </summary>
        private static int _LinkTypeComparer(AttachmentViewModel attachmentView) =>
            attachmentView.LinkType switch
            {
                LinkType.NhsChoices => 0,
                LinkType.PatientResponse => 1,
                LinkType.Document or LinkType.Florey or LinkType.Video => 2,
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
