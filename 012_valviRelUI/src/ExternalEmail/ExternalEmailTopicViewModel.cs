/*
 * Presents one patient email conversation: it turns its emails and events into one time-ordered
 * thread, and it runs the reply, save-to-record, assign, archive and unarchive actions. The
 * constructor opens two subscriptions. One loads the assignee list. The other takes updates for
 * this conversation, and each update rebuilds the emails, thread items and commands through
 * _UpdateConversation. The actual archive, unarchive, assign, reply and mark-as-read work is done
 * by delegates the owner passes in. This class sets the in-progress flags around each call and
 * sends analytics. The flags IsSaving, AssignInProgress, ArchiveInProgress and UnarchiveInProgress
 * block each other's commands, so only one action runs at a time.
 */
namespace valviRel.UI.ExternalEmail
{
    using Valvirel.Library.Extensions;
    using Valvirel.Library.Extensions.Analytics;
    using Valvirel.Library.Extensions.Analytics.Trackers;
    using valviRel.ServiceLayer.Entities;
    using valviRel.ServiceLayer.Entities.ClinicianMessaging;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
    using valviRel.Shared.Patient;
    using valviRel.UI.Shared;
    using DynamicData.Binding;
    using MahApps.Metro.Controls.Dialogs;
    using Serilog;
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Holds two live subscriptions in _disposable, so the owner must call Dispose to stop assignee
    /// loading and conversation updates.
    /// </summary>
    public class ExternalEmailTopicViewModel : ViewModelBase, IExternalEmailTopicViewModel, IDisposable
    {
        private readonly IExternalEmailService _externalEmailService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Owner-supplied callbacks that do the real work; this class only wraps them with busy
        /// flags and tracking.
        /// </summary>
        private readonly Func<PatientEmailConversation, Task> _fnArchive;
        private readonly Func<PatientEmailConversation, Task> _fnUnarchive;
        private readonly Func<PatientEmailConversation, AssigneeBase, string, Task> _fnAssign;
        /// <summary>
        /// Only the id is kept; InitialEmail looks it up again in the current Emails, so it follows
        /// each rebuild.
        /// </summary>
        private readonly string _emailToScrollToId;
        /// <summary>
        /// Replaced on every update, so commands always act on the latest snapshot rather than the
        /// one passed to the constructor.
        /// </summary>
        private PatientEmailConversation _conversation;
        private bool _isSaving;
        private bool _hasUnsavedMessages;
        private bool _hasUnsavedAttachments;
        private bool _saveAttachmentsToRecord;

        /// <summary>
        /// Start as Empty rather than default so bindings and LINQ can read them before the first
        /// update.
        /// </summary>
        private ImmutableArray<EmailViewModel> _emails = ImmutableArray<EmailViewModel>.Empty;
        private ImmutableArray<IThreadItem> _threadItems = ImmutableArray<IThreadItem>.Empty;
        private RelayCommand _replyCommand;
        private readonly string _selectedFolderName;
        private readonly Subfolder _selectedSubfolder;
        private readonly ExternalEmailHostViewModel.SolvelinInteractionMode _interactionMode;
        private ButtonViewModel _reply;
        private AsyncRelayCommand _saveToRecordCommand;

        /// <summary>
        /// Static, so one tracker is shared by every instance of this view model.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = ServiceLayer.Services.DesktopAnalytics.Tracker.Email();
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private bool _isLoadingAssignees;
        /// <summary>
        /// The constructor sets this to Empty before CanSelectAssignee can read Length; a default
        /// ImmutableArray has no backing array to read.
        /// </summary>
        private ImmutableArray<AssigneeBase> _assignees;
        private AssigneeBase _selectedAssignee;
        private RelayCommand _toggleAssignDropdownCommand;
        private bool _showAssignDropdown;
        private string _assignValidationMessage;
        private string _assignmentNotes;
        private AsyncRelayCommand _assignCommand;
        private AsyncRelayCommand _archiveCommand;
        private AsyncRelayCommand _unarchiveCommand;
        private bool _assignInProgress;
        private bool _archiveInProgress;
        private bool _unarchiveInProgress;
        /// <summary>
        /// Has no state, so one static instance serves all conversations.
        /// </summary>
        private static readonly ConversationEventToThreadItemMapper _eventMapper = new ConversationEventToThreadItemMapper();

        /// <summary>
        /// The order of steps matters: _replyCommand must exist before _SetCommands wraps it in a
        /// ButtonViewModel, and _conversation must be set before _UpdateConversation reads its old
        /// assignee.
        /// </summary>
        public ExternalEmailTopicViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IExternalEmailService externalEmailService, 
            IChainWebAppService chainWebAppService,
            IDialogService dialogService,
            Action<PatientEmailConversation, PatientIdentity, bool> fnOpenReply,
            Action<PatientEmailConversation> fnMarkAsRead,
            Func<PatientEmailConversation, Task> fnArchive,
            Func<PatientEmailConversation, Task> fnUnarchive,
            Func<PatientEmailConversation, AssigneeBase, string, Task> fnAssign,
            PatientEmailConversation conversation,
            PatientIdentity patientIdentity,
            EmailMessage emailToScrollTo,
            bool isInSentFolder,
            string selectedFolderName,
            Subfolder selectedSubfolder,
            IClinicianMessagingService clinicianMessagingService,
            ExternalEmailHostViewModel.SolvelinInteractionMode interactionMode = ExternalEmailHostViewModel.SolvelinInteractionMode.Normal)
        {
            _externalEmailService = externalEmailService;
            _dialogService = dialogService;
            _fnArchive = fnArchive;
            _fnUnarchive = fnUnarchive;
            _fnAssign = fnAssign;
            _conversation = conversation;
            _emailToScrollToId = emailToScrollTo?.UniqueId;
            _selectedFolderName = selectedFolderName;
            _selectedSubfolder = selectedSubfolder;
            _interactionMode = interactionMode;
            // At reply time the reply also carries whether to save attachments: only when there
            // are unsaved attachments and the user left SaveAttachmentsToRecord on.
            _replyCommand = new RelayCommand(() =>
                                               {
                                                   fnOpenReply(_conversation, patientIdentity, HasUnsavedAttachments && SaveAttachmentsToRecord);
                                                   _TrackAction(AnalyticPropertyValue.ConversationAction.Reply);
                                               }, () => !IsSaving && !AssignInProgress && !ArchiveInProgress);
            // Builds the initial command set; _UpdateConversation calls it again on each update
            // because the archive state may change.
            _SetCommands(conversation, isInSentFolder);

            CaseReference = conversation.CaseReference;
            EmailConversationId = conversation.EmailConversationId;
            Patient = conversation.Patient;

            _isSaving = false;
            // Saving attachments is on by default for each newly opened conversation.
            _saveAttachmentsToRecord = true;

            Assignees = ImmutableArray<AssigneeBase>.Empty;
            // Stays true until the assignee observable first emits.
            IsLoadingAssignees = true;

            // Only a UserAssignee is kept; any other AssigneeBase type ends up as null and an
            // empty SelectedAssigneeName.
            _selectedAssignee = conversation.Assignee as UserAssignee;
            SelectedAssigneeName = _selectedAssignee?.Name ?? string.Empty;
            // Results are marshalled to the dispatcher because setting Assignees raises change
            // notifications for the view.
            externalEmailService.GetObservableUserAssignees()
                                .ObserveOn(schedulerProvider.Dispatcher)
                                .Subscribe((ImmutableArray<UserAssignee> assignees) =>
                                           {
                                               IsLoadingAssignees = false;
                                               // Duplicates by User.Id are dropped and the rest
                                               // sorted by User.Name; for example entries with ids
                                               // 1, 1, 2 give two assignees. An empty emission
                                               // gives Empty, which turns CanSelectAssignee false.
                                               Assignees = assignees.Any()
                                                               ? assignees.DistinctByField(x => x.User.Id)
                                                                          .OrderBy(x => x.User.Name)
                                                                          .ToImmutableArray<AssigneeBase>()
                                                               : ImmutableArray<AssigneeBase>.Empty;
                                           })
                                .DisposeWith(_disposable);

            // Only this first build marks the conversation as read; later pushed updates pass
            // markAsRead false.
            _UpdateConversation(chainWebAppService, fnMarkAsRead, isInSentFolder, conversation, markAsRead: true);

            // Filters by Id so only updates to this conversation rebuild the view model.
            clinicianMessagingService
               .ConversationUpdates
               .Where(u => u.Id == conversation.Id)
               .Subscribe(update => _UpdateConversation(chainWebAppService, fnMarkAsRead, isInSentFolder, update, markAsRead: false))
               .DisposeWith(_disposable);
        }

        /// <summary>
        /// Ends both constructor subscriptions; after this no further updates reach the instance.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
        /// <summary>
        /// Null when no email was targeted, or when the targeted id is not among the current
        /// Emails.
        /// </summary>
        public EmailViewModel InitialEmail => _emailToScrollToId == null ? null : Emails.FirstOrDefault(e => e.UniqueId == _emailToScrollToId);
        public string CaseReference { get; }
        public string EmailConversationId { get; }

        public PatientThreadPatient Patient { get; private set; }

        public ImmutableArray<EmailViewModel> Emails { get => _emails; private set => SetProperty(ref _emails, value); }
        public ImmutableArray<IThreadItem> ThreadItems { get => _threadItems; private set => SetProperty(ref _threadItems, value); }
        /// <summary>
        /// Reply is disabled only in ReadOnly mode; every other interaction mode allows it.
        /// </summary>
        public bool IsReplyEnabled => _interactionMode != ExternalEmailHostViewModel.SolvelinInteractionMode.ReadOnly;

        public ButtonViewModel Reply { get => _reply; set => SetProperty(ref _reply, value); }
        public AsyncRelayCommand SaveToRecordCommand { get => _saveToRecordCommand; set => SetProperty(ref _saveToRecordCommand, value); }

        public bool IsLoadingAssignees
        {
            get => _isLoadingAssignees;
            private set => SetProperty(ref _isLoadingAssignees, value);
        }

        /// <summary>
        /// Has no backing field, so every property it depends on raises its change notification by
        /// hand.
        /// </summary>
        public bool CanSelectAssignee => Assignees.Length > 0 && !AssignInProgress && !IsSaving && !ArchiveInProgress;

        public ImmutableArray<AssigneeBase> Assignees
        {
            get => _assignees;
            // Raises CanSelectAssignee too, since it depends on Length.
            private set => this.SetPropertyWithAction(ref _assignees, value, _ => OnPropertyChanged(nameof(CanSelectAssignee)));
        }

        /// <summary>
        /// The name is copied and the selection tracked only when the value is non-null and the
        /// dropdown is open. Programmatic changes from _UpdateConversation while the dropdown is
        /// closed therefore neither track nor rename. Any change clears the validation message.
        /// </summary>
        public AssigneeBase SelectedAssignee
        {
            get => _selectedAssignee;
            set
            {
                this.SetPropertyWithAction(ref _selectedAssignee, value, _ =>
                {
                    if (value != null && ShowAssignDropdown)
                    {
                        SelectedAssigneeName = value.Name;
                        _tracker.TrackClinicianConversationAssigneeSelectClick(EmailConversationId);
                    }

                    AssignValidationMessage = null;
                });
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; it is written in the constructor and by
        /// the SelectedAssignee setter.
        /// </summary>
        public string SelectedAssigneeName { get; set; }

        public RelayCommand ToggleAssignDropdownCommand
        {
            get => _toggleAssignDropdownCommand;
            set => SetProperty(ref _toggleAssignDropdownCommand, value);
        }

        public bool ShowAssignDropdown
        {
            get => _showAssignDropdown;
            set => SetProperty(ref _showAssignDropdown, value);
        }

        public string AssignValidationMessage
        {
            get => _assignValidationMessage;
            set => SetProperty(ref _assignValidationMessage, value);
        }

        public string AssignmentNotes
        {
            get => _assignmentNotes;
            set => SetProperty(ref _assignmentNotes, value);
        }

        public AsyncRelayCommand AssignCommand
        {
            get => _assignCommand;
            set => SetProperty(ref _assignCommand, value);
        }

        public AsyncRelayCommand ArchiveCommand
        {
            get => _archiveCommand;
            set => SetProperty(ref _archiveCommand, value);
        }

        public AsyncRelayCommand UnarchiveCommand
        {
            get => _unarchiveCommand;
            set => SetProperty(ref _unarchiveCommand, value);
        }

        public bool HasUnsavedMessages
        {
            get => _hasUnsavedMessages;
            // Only SaveToRecordCommand reads this flag in its CanExecute, so only it is refreshed.
            private set => SetPropertyWithAction(ref _hasUnsavedMessages, value, _ => SaveToRecordCommand?.RaiseCanExecuteChanged());
        }

        public bool HasUnsavedAttachments
        {
            get => _hasUnsavedAttachments;
            private set => SetProperty(ref _hasUnsavedAttachments, value);
        }

        public bool IsSaving
        {
            get => _isSaving;
            // Every command reads IsSaving, so each one, and CanSelectAssignee, is re-evaluated
            // when it flips.
            private set => SetPropertyWithAction(
                ref _isSaving,
                value,
                _ =>
                {
                    _replyCommand.RaiseCanExecuteChanged();
                    SaveToRecordCommand?.RaiseCanExecuteChanged();
                    ArchiveCommand?.RaiseCanExecuteChanged();
                    UnarchiveCommand?.RaiseCanExecuteChanged();
                    ToggleAssignDropdownCommand?.RaiseCanExecuteChanged();
                    AssignCommand?.RaiseCanExecuteChanged();
                    OnPropertyChanged(nameof(CanSelectAssignee));
                });
        }

        public bool SaveAttachmentsToRecord { get => _saveAttachmentsToRecord; set => SetProperty(ref _saveAttachmentsToRecord, value); }

        public bool AssignInProgress
        {
            get => _assignInProgress;
            // Every command's CanExecute reads this flag, so all six are refreshed along with
            // CanSelectAssignee.
            set => SetPropertyWithAction(ref _assignInProgress, value, _ =>
                                                                       {
                                                                           ToggleAssignDropdownCommand?.RaiseCanExecuteChanged();
                                                                           AssignCommand?.RaiseCanExecuteChanged();
                                                                           _replyCommand.RaiseCanExecuteChanged();
                                                                           SaveToRecordCommand?.RaiseCanExecuteChanged();
                                                                           ArchiveCommand?.RaiseCanExecuteChanged();
                                                                           UnarchiveCommand?.RaiseCanExecuteChanged();
                                                                           OnPropertyChanged(nameof(CanSelectAssignee));
                                                                       });
        }

        public bool ArchiveInProgress
        {
            get => _archiveInProgress;
            // Refreshes exactly the commands whose CanExecute reads ArchiveInProgress; the
            // unarchive command does not read it.
            set => SetPropertyWithAction(
                ref _archiveInProgress,
                value,
                _ =>
                {
                    ToggleAssignDropdownCommand?.RaiseCanExecuteChanged();
                    AssignCommand?.RaiseCanExecuteChanged();
                    _replyCommand.RaiseCanExecuteChanged();
                    SaveToRecordCommand?.RaiseCanExecuteChanged();
                    ArchiveCommand?.RaiseCanExecuteChanged();
                    OnPropertyChanged(nameof(CanSelectAssignee)); 
                });

        }

        public bool UnarchiveInProgress
        {
            get => _unarchiveInProgress;
            // Only UnarchiveCommand reads this flag, so it is the only command refreshed.
            set => SetPropertyWithAction(ref _unarchiveInProgress, value, _ => UnarchiveCommand?.RaiseCanExecuteChanged());
        }

        /// <summary>
        /// Rebuilds all derived state from a conversation snapshot: emails, the merged thread, the
        /// assignee if changed, the patient, the commands and the unsaved flags. It optionally
        /// marks the conversation as read at the end.
        /// </summary>
        private void _UpdateConversation(
                                         IChainWebAppService chainWebAppService,
                                         Action<PatientEmailConversation> fnMarkAsRead,
                                         bool isInSentFolder,
                                         PatientEmailConversation conversation,
                                         bool markAsRead)
        {
            // Captured before _conversation is replaced so the assignee change can be detected
            // below.
            var oldAssignee = _conversation.Assignee;
            _conversation = conversation;
            // The last-email flag compares each email's IndexOf with Length - 1; with three emails
            // only the one at index 2 is marked last.
            Emails = conversation.Emails.ToImmutableArray(
                email => new EmailViewModel(
                    email.UniqueId,
                    email.RecipientName,
                    email.SenderName,
                    email.SentTime,
                    email.Attachments.ToImmutableArray(a => new EmailAttachmentViewModel(chainWebAppService, a.Id, a.DisplayName)),
                    conversation.Emails.IndexOf(email) == conversation.Emails.Length - 1,
                    email.MessageBody.MainMessage,
                    email.MessageBody.PreviousMessages,
                    email.MessageBody.MessagePrefix,
                    email.HasWrittenToRecord,
                    email.WrittenToRecordTime,
                    email.WrittenToRecordBy));

            // Emails and mapped events are merged and sorted ascending by HappenedAt; OrderBy is
            // stable, so on equal times emails stay ahead of events.
            ThreadItems = Emails.Concat<IThreadItem>(conversation.Events.Select(e => e.Accept(_eventMapper)))
                                .OrderBy(t => t.HappenedAt)
                                .ToImmutableArray();

            // SelectedAssignee is pushed only when the assignee actually changed, so an update
            // that leaves it alone does not overwrite a pick the user is making.
            if (!oldAssignee.Equals(conversation.Assignee))
            {
                SelectedAssignee = conversation.Assignee as UserAssignee;
            }

            Patient = conversation.Patient;
            // New command instances replace the old ones, which makes a command appear or vanish
            // as the archive state changes.
            _SetCommands(conversation, isInSentFolder);

            // Holds one attachment count per email not yet written to the record. For example,
            // unsaved emails with 0 and 2 attachments give [0, 2], so both flags become true; if
            // every email is saved the array is empty and both are false.
            var emailsWithAttachments = conversation.Emails.Where(m => m.HasWrittenToRecord == false).ToImmutableArray(m => m.Attachments.Length);
            HasUnsavedMessages = emailsWithAttachments.Any();
            HasUnsavedAttachments = emailsWithAttachments.Any(c => c > 0);

            if (markAsRead)
            {
                // Invoked last so the callback sees a fully rebuilt view model.
                fnMarkAsRead(conversation);
            }
        }

        /// <summary>
        /// In the sent folder, reply, save, assign and toggle exist, but archive and unarchive are
        /// null. For a non-archived conversation elsewhere, everything except unarchive exists. For
        /// an archived one, only unarchive exists.
        /// </summary>
        private void _SetCommands(PatientEmailConversation conversation, bool isInSentFolder)
        {
            Reply = isInSentFolder || !conversation.IsArchived ? new ButtonViewModel(_replyCommand, "Reply", "", true, true) : null;
            SaveToRecordCommand = isInSentFolder || !conversation.IsArchived ? new AsyncRelayCommand(_SaveToRecord, _CanSaveToRecord) : null;
            ToggleAssignDropdownCommand = isInSentFolder || !conversation.IsArchived ? new RelayCommand(_ToggleAssignDropdown, () => !AssignInProgress && !IsSaving && !ArchiveInProgress) : null;
            AssignCommand = isInSentFolder || !conversation.IsArchived ? new AsyncRelayCommand(_Assign, () => !AssignInProgress && !IsSaving && !ArchiveInProgress) : null;
            ArchiveCommand = !isInSentFolder && !conversation.IsArchived ? new AsyncRelayCommand(_Archive, () => !ArchiveInProgress && !IsSaving && !AssignInProgress) : null;
            UnarchiveCommand = !isInSentFolder && conversation.IsArchived ? new AsyncRelayCommand(_Unarchive, () => !UnarchiveInProgress && !IsSaving && !AssignInProgress) : null;
        }

        /// <summary>
        /// Saving needs unsaved messages and a matched patient, and no other action may be running.
        /// </summary>
        private bool _CanSaveToRecord() => !IsSaving && HasUnsavedMessages && !Patient.PatientIdentity.IsUnmatched() && !AssignInProgress && !ArchiveInProgress;

        /// <summary>
        /// The flag is set before the callback is awaited so every other command is disabled while
        /// it runs; tracking happens only after the callback completes.
        /// </summary>
        private async Task _Archive()
        {
            ArchiveInProgress = true;
            await _fnArchive(_conversation);
            _TrackAction(AnalyticPropertyValue.ConversationAction.Archive);
            ArchiveInProgress = false;
        }

        /// <summary>
        /// Uses the same pattern as _Archive, but with UnarchiveInProgress, which blocks only the
        /// unarchive command.
        /// </summary>
        private async Task _Unarchive()
        {
            UnarchiveInProgress = true;
            await _fnUnarchive(_conversation);
            _TrackAction(AnalyticPropertyValue.ConversationAction.Unarchive);
            UnarchiveInProgress = false;
        }

        /// <summary>
        /// Sends the conversation id and whether the patient is matched, along with the folder and
        /// subfolder captured at construction.
        /// </summary>
        private void _TrackAction(AnalyticPropertyValue.ConversationAction action)
        {
            _tracker.TrackClinicianConversationActionClick(
                                                           EmailConversationId,
                                                           !Patient.PatientIdentity.IsUnmatched(),
                                                           _selectedFolderName,
                                                           _selectedSubfolder,
                                                           action);
        }

        /// <summary>
        /// Checks run in order: no selection, then the same assignee as current. Each failure shows
        /// a message, tracks it and returns without setting the busy flag. The success case is
        /// tracked with a null reason before the callback runs.
        /// </summary>
        private async Task _Assign()
        {
            if (SelectedAssignee == null)
            {
                AssignValidationMessage = "To assign, please select a colleague";
                _tracker.TrackClinicianConversationAssignCompleteClick(EmailConversationId, _assignmentNotes != null, "To assign, please select a colleague");
                return;
            }

            if (SelectedAssignee.Equals(_conversation.Assignee))
            {
                AssignValidationMessage = "Conversation already assigned to this colleague";
                _tracker.TrackClinicianConversationAssignCompleteClick(EmailConversationId, _assignmentNotes != null, "Conversation already assigned to this colleague");
                return;
            }

            AssignInProgress = true;

            _tracker.TrackClinicianConversationAssignCompleteClick(EmailConversationId, _assignmentNotes != null, null);

            try
            {
                // The finally clears AssignInProgress even if the callback throws, which
                // re-enables the commands; the exception still propagates to the command.
                await _fnAssign(_conversation, SelectedAssignee, _assignmentNotes);
            }
            finally
            {
                AssignInProgress = false;
            }
        }

        /// <summary>
        /// Tracks an Assign action only when the dropdown opens, not when it closes; either way any
        /// old validation message is cleared.
        /// </summary>
        private void _ToggleAssignDropdown()
        {
            if (!ShowAssignDropdown)
            {
                _TrackAction(AnalyticPropertyValue.ConversationAction.Assign);
            }

            ShowAssignDropdown = !ShowAssignDropdown;
            AssignValidationMessage = null;
        }

        private async Task _SaveToRecord()
        {
            // Checks the field directly as a guard against re-entry; CanExecute should already
            // block this case, so it is only logged.
            if (_isSaving)
            {
                Log.Error("ExternalEmailTopicViewModel: Attempted to save to record whilst already saving");
                return;
            }

            // Asks for confirmation only when an outgoing email is still unsaved, because saving
            // writes the whole conversation. Cancelling returns before IsSaving is set, so no busy
            // state is left behind.
            if (_conversation.Emails.Any(e => e.EmailMessageType == EmailMessageType.Outgoing && e.HasWrittenToRecord == false))
            {
                var dialogResult = await _CreateMessageDialog(
                                           "Save warning",
                                           "By saving this message to the record, you will also save the full conversation. This includes any unsaved messages.",
                                           "Save to record");

                if (dialogResult == MessageDialogResult.Canceled)
                {
                    return;
                }
            }

            IsSaving = true;

            _TrackAction(AnalyticPropertyValue.ConversationAction.SaveToRecord);

            // Attachments are included on the same condition as in the reply command.
            var result = await _externalEmailService.WriteConversationToRecord(
                                                         _conversation,
                                                         HasUnsavedAttachments && SaveAttachmentsToRecord);

            // The result is tracked whether the write succeeded or failed; the failure dialog is
            // awaited before IsSaving clears, so commands stay disabled until it is dismissed.
            _tracker.TrackClickedSaveToRecord(result.Success);

            if (!result.Success)
            {
                await _CreateMessageDialog(
                                           "Oops! Failed to save to record",
                                           "We've been unable to save to the medical record this time.\nThis may be because no care giver responses were present to save to the record.\n\nPlease try again. As a back up you can always copy it from your sent messages in valviRel and paste it into the record.",
                                           "OK");
            }

            IsSaving = false;
        }

        /// <summary>
        /// Shows a single-button dialog in 12-point text with a custom button label; _SaveToRecord
        /// compares its result against Canceled to decide whether to go on.
        /// </summary>
        private Task<MessageDialogResult> _CreateMessageDialog(string title, string message, string affirmativeButtonText = "OK") =>
            _dialogService
               .CreateMessageDialog(
                                    title,
                                    message,
                                    MessageDialogStyle.Affirmative,
                                    ex => MessageDialogResult.Canceled,
                                    new MetroDialogSettings
                                    {
                                        DialogMessageFontSize = 12,
                                        AffirmativeButtonText = affirmativeButtonText
                                    });

        /// <summary>
        /// Implements the visitor side of ConversationEvent, so each event's Accept picks the
        /// matching Visit overload and gets back its thread item view model.
        /// </summary>
        private class ConversationEventToThreadItemMapper : ConversationEvent.IVisitor<IThreadItem>
        {
            public IThreadItem Visit(AssignedEvent assignedEvent)
            {
                return new AssignedEventViewModel(
                    assignedEvent.Id,
                    assignedEvent.RaisedAt,
                    assignedEvent.AssignedTo,
                    assignedEvent.RaisedBy,
                    assignedEvent.Notes);
            }

            /// <summary>
            /// Keeps only the id and time for event kinds it does not recognise, so they still take
            /// their place in the ordered thread.
            /// </summary>
            public IThreadItem Visit(UnknownEvent unknownEvent)
            {
                return new UnknownEventViewModel(unknownEvent.Id, unknownEvent.RaisedAt);
            }
        }
    }
}
