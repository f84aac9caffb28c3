/*
 * Hosts the message-patient flow. It opens on an empty local ticket for the given patient and
 * watches the clinical system for patient changes. Each change is tagged with a fresh Guid kept in
 * _latestState. The change is combined with window visibility and handled on the dispatcher only
 * while the window is visible. _OnPatientChange drops stale or already-handled changes and may ask
 * the user, through dialogs, whether to switch. If the switch is allowed, it closes this window
 * and launches compose. Several ticket operations overridden here only log a warning and return a
 * failure value or do nothing.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Entities.ClinicianMessaging.GenericNote;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Patient;
using valviRel.UI.Analytics;
using valviRel.UI.Pharmacy;
using MahApps.Metro.Controls.Dialogs;
using Serilog;

namespace valviRel.UI.PatientThread
{
    public class PatientThreadMessagePatientHostViewModel : PatientThreadHostViewModelBase, IPatientThreadMessagePatientHostViewModel
    {
        /// <summary>
        /// Last clinical-system patient a prompt was started for, so that a repeated change to the
        /// same patient is not prompted twice.
        /// </summary>
        private PatientIdentity _lastPatientChangedWarning;
        /// <summary>
        /// Correlation id recorded once a prompt has been answered. A later call carrying the same
        /// id returns without asking again.
        /// </summary>
        private Guid? _lastPatientChangeConfirmationRequestId;
        private readonly IDisposable _disposable;
        private bool _showPatientChangeSpinner;
        /// <summary>
        /// Latest clinical-system patient with the Guid generated for it. It starts as a null
        /// patient with a random Guid. It is updated before the visibility filter, so changes that
        /// arrive while the window is hidden still replace it.
        /// </summary>
        private (PatientIdentity patient, Guid correlationId) _latestState = (null, Guid.NewGuid());
        private readonly IWindowLauncherService _windowLauncherService;

        /// <summary>
        /// A single static tracker shared by all instances and passed to the base constructor.
        /// </summary>
        private static readonly AnalyticsSmsTracker _tracker =
            DesktopAnalytics.Tracker.Sms();

        public PatientThreadMessagePatientHostViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IServiceProvider serviceProvider,
            Func<IDialogService> fnGetDialogService,
            Func<string, Task<PatientThreadPatient>> fnSearchForPatient,
            RequestDeleteAttachmentConfirmation fnRequestUserConfirmCanDeleteAttachment,
            Action<MachineDetails> fnLaunchEditMachineDetails,
            Action<PatientTicketIdentity> onMarkRead,
            PatientThreadPatient patient,
            Action<UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            Action fnClose) :
            base(
                schedulerProvider,
                serviceProvider,
                fnGetDialogService,
                fnSearchForPatient,
                fnRequestUserConfirmCanDeleteAttachment,
                fnLaunchEditMachineDetails,
                onMarkRead,
                _tracker,
                false,
                fnOpenSolvelinWindow,
                fnClose)
        {
            // Starts on an empty local ticket for the given patient with the conversation
            // collapsed. Because patient.Key is read here, patient must not be null.
            _SelectTicketWithTags(
                patient,
                PatientTicketIdentity.LocalEmptyForPatient(patient.Key),
                default,
                false,
                true,
                PatientThreadViewModel.ConversationActionType.Collapsed);
            
            // PassThroughWith stores each (patient, Guid) pair in _latestState as soon as it
            // arrives. CombineLatest then pairs it with window visibility, and only visible
            // emissions reach _OnPatientChange on the dispatcher. When the window becomes visible
            // again, CombineLatest re-emits the last change with its original Guid, so a change
            // made while hidden is handled then.
            _disposable = serviceProvider.ClinicalSystemService.GetObservablePatientChange(false)
                .Select(x => (x, Guid.NewGuid()))
                .PassThroughWith(x => _latestState = x)
                .CombineLatest(_GetObservableWindowVisible(true), (a, b) => (a.Item1, a.Item2, b))
                .Where(x => x.Item3)
                .SubscribeAsync(
                    schedulerProvider.Dispatcher,
                    item => _OnPatientChange(item.Item1, item.Item2, fnGetDialogService));

            _windowLauncherService = serviceProvider.WindowLauncherService;
        }

        public bool ShowPatientChangeSpinner
        {
            get => _showPatientChangeSpinner;
            private set => SetProperty(ref _showPatientChangeSpinner, value);
        }

        /// <summary>
        /// Only a matched patient is selected. A null search result or an unmatched patient leaves
        /// the current thread as it is.
        /// </summary>
        protected override async Task _PerformSearchForPatient()
        {
            var patient = await _fnSearchForPatient.Invoke("Compose");
            if (patient != null && !patient.PatientIdentity.IsUnmatched())
            {
                await _SelectTicket(
                    patient.PatientIdentity,
                    TicketIdentity.LocalEmptyForPatient,
                    false,
                    !_canUseTeamMessaging,
                    PatientThreadViewModel.ConversationActionType.Collapsed);
            }
        }

        /// <summary>
        /// Reports the initial state as loaded straight away, because nothing is loaded
        /// asynchronously before this host is ready.
        /// </summary>
        protected override bool _HasInitialStateHasLoaded()
        {
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Ends the patient-change subscription, so no more change dialogs can be raised from
            // this instance.
            _disposable.Dispose();
        }

        protected override async Task _OpenPatientMessaging(PatientIdentity smsPatient)
        {
            // Handles any pending clinical-system change first, using the stored state. If that id
            // has already been prompted, _OnPatientChange returns without a dialog.
            await _OnPatientChange(_latestState.patient, _latestState.correlationId, _fnGetDialogService);
            var currentView = SelectedThread;
            // The order matters. A local selected thread opens messaging in place. Otherwise a
            // supplied smsPatient gets its thread loaded. A non-local thread with no smsPatient is
            // left alone.
            if (currentView != null && currentView.Identity.IsLocal)
            {
                await currentView.OpenPatientMessaging();
            }
            else if (smsPatient != null)
            {
                await _LoadAndSelectPatientThread(smsPatient, TicketIdentity.LocalEmptyForPatient, false, true, nameof(PatientThreadMessagePatientHostViewModel) + ": " + nameof(OpenPatientMessaging));
            }
            else if (currentView != null && !currentView.Identity.IsLocal)
            {
                //Don't need to do anything, as we clear the details when the patient changes it will have come
                //from the clinical system
            }
            else
            {
                // Reached only when there is no selected thread and smsPatient is null.
                Log.Warning(nameof(PatientThreadMessagePatientHostViewModel) + ": " + nameof(_OpenPatientMessaging) + ": Attempted to load and select patient thread for unmatched patient");
            }
        }

        /// <summary>
        /// This host needs no hook here, and the same holds for the other empty overrides below.
        /// </summary>
        protected override void _NotifyConversationSelectionChanging(PatientThreadPatient patient, TicketIdentity identity)
        {
            
        }

        /// <summary>
        /// Ticket actions are turned off for every thread shown in this host.
        /// </summary>
        protected override bool _EnableTicketActionsInCurrentView => false;

        /// <summary>
        /// Always fails, with shouldReFocus false and the current UTC time as startedAt.
        /// </summary>
        protected override Task<WrappedResult<(bool shouldReFocus, DateTimeOffset startedAt)>> _ChangeDoneState(PatientTicketIdentity identity, bool isMarkingDone)
        {
            Log.Warning("Message Patient: Do not expect to Change Ticket Done State");
            return Task.FromResult(WrappedResult.FailStruct((false, DateTimeOffset.UtcNow), "Failed marking done"));
        }

        protected override Task<bool> _MatchPatient(PatientTicketIdentity identity, PatientInfo patientInfo)
        {
            Log.Warning("Message Patient: Do not expect to Match Patient To Ticket");
            return Task.FromResult(false);
        }

        protected override Task<bool> _UnmatchPatient(PatientTicketIdentity identity)
        {
            Log.Warning("Message Patient: Do not expect to Unmatch Patient From Ticket");
            return Task.FromResult(false);
        }

        /// <summary>
        /// The returned sender logs a warning and reports success (true) without sending anything.
        /// </summary>
        protected override Func<ImmutableArray<NoteSegment>, Task<bool>> _GetFnSendNote(PatientTicketIdentity identity, bool warnIfSendWithoutTags)
        {
            return _ => {
                Log.Warning("Message Patient: Do not expect to try sending notes when Patient Thread not enabled");
                return Task.FromResult(true);
            };
        }

        protected override void _SendTyping(PatientTicketIdentity identity)
        {
        }

        protected override void _SendThreadActive(PatientTicketIdentity identity)
        {
            
        }

        protected override void _SaveDraft(PatientTicketIdentity patientKey, ImmutableArray<NoteSegment> segs)
        {
            // Empty drafts are ignored quietly. A non-empty draft only logs a warning, and nothing
            // is saved.
            if (segs.IsEmpty)
            {
                return;
            }
            
            Log.Warning("Message Patient: Do not expect to try save draft notes when Patient Thread not enabled");
        }

        protected override void _ProcessMarkReadResult(PatientTicketIdentity identity, PatientThreadServiceResult result)
        {
            
        }

        protected override Task<AssignWithNoteState> _ChangeAssigneeWithNote(PatientIdentity patientIdentity, TicketAssignee assignee, PatientTicketIdentity identity, string note)
        {
            Log.Warning("Message Patient: Do not expect attempt to change assignee with note");
            return Task.FromResult(AssignWithNoteState.Failure);
        }

        protected override Task<bool> _ChangeUrgentState(PatientTicketIdentity identity, bool isMarkingUrgent, PatientThreadViewModel.ConversationActionType viewToDisplay)
        {
            Log.Warning("Message Patient: Do not expect to change ticket urgent state");
            return Task.FromResult(false);
        }

        protected override bool _IsNoteUnreadForContext(IPatientThreadActionableNote note)
        {
            return false;
        }

        protected override void _OnSelectedThreadChanged()
        {
        }

        /// <summary>
        /// Decides whether a clinical-system patient change should replace this message window. The
        /// checks run in order: stale id, already prompted, missing patient on either side, same or
        /// already-warned patient. Only after these may it prompt. For example, if change A (id g1)
        /// and then B (id g2) are queued before A runs, _latestState holds (B, g2). The call for A
        /// then exits at the first check, and only B can prompt.
        /// </summary>
        private async Task _OnPatientChange(PatientIdentity patient, Guid snapId, Func<IDialogService> fnGetDialogService)
        {
            if (snapId != _latestState.correlationId)
            {
                //Stop multiple changes queuing up on the dispatcher - only the latest change is handled
                return;
            }

            // Covers the same snapshot arriving again, for example replayed by CombineLatest when
            // visibility toggles, or by _OpenPatientMessaging.
            if (_lastPatientChangeConfirmationRequestId == snapId)
            {
                //Don't ask the user again
                return;
            }
            
            var selectedThread = SelectedThread;
            var selectedPatient = selectedThread?.PatientIdentity;
            var selectedPatientName = selectedThread?.PatientDetails?.Name;
            // Nothing to compare against if either patient is unknown, so no prompt is shown.
            if (patient is null || selectedPatient is null)
            {
                return;
            }
            
            // No prompt is needed when the clinical system already shows the messaged patient, or
            // when this patient has already been warned about.
            if (patient.IdentifiesSamePatient(_lastPatientChangedWarning) || patient.IdentifiesSamePatient(selectedPatient))
            {
                return;
            }
            
            // Set before the dialog is awaited, so a repeat change to the same patient that
            // arrives while the dialog is open returns early.
            _lastPatientChangedWarning = patient;
            var breakBeforeUpdate = selectedThread.ShowMessagePatientViewModel;
            var (showPrompt, allowPatientChangeToUpdate) = await _ShouldChangePatient(fnGetDialogService, selectedPatient, selectedPatientName, breakBeforeUpdate);
            // Stores the id that is current after the dialog closes. This can be newer than snapId
            // if another change arrived during the prompt, and that newer change is then not
            // prompted.
            _lastPatientChangeConfirmationRequestId = _latestState.correlationId;
            
            if (!allowPatientChangeToUpdate)
            {
                return;
            }
            
            // If we forward the request, there is no turning back as the old thread will be closed, and we will open compose with the new patient.
            _fnClose?.Invoke();
            _windowLauncherService.LaunchUnifiedCompose();
        }

        /// <summary>
        /// Disables the view and shows the spinner while the ticket is cleared and the new patient
        /// is selected. The finally block restores both even if the selection throws.
        /// </summary>
        private async Task _PerformPatientChangeClearAndDisabled(Func<Task> fnSelectNewPatient)
        {
            IsEnabled = false;
            ShowPatientChangeSpinner = true;
            try
            {
                _ClearTicket();
                await fnSelectNewPatient.Invoke();
            }
            finally
            {
                ShowPatientChangeSpinner = false;
                IsEnabled = true;
            }
        }
        /// <summary>
        /// Returns whether a prompt was shown and whether the change may go ahead. A draft SMS
        /// takes priority over the message-patient view. With neither, the result is (false, true),
        /// so the change proceeds without asking.
        /// </summary>
        private async Task<(bool showPrompt, bool allowPatientChangeToUpdate)> _ShouldChangePatient(
            Func<IDialogService> fnGetDialogService,
            PatientIdentity selectedPatient,
            string selectedPatientName,
            bool showMessagePatientViewModel)
        {
            // Description of the principal clinical system, used in the dialog wording.
            var systemType = _principalSystem.GetDescription();
            var hasDraft = _patientThreadService.HasDraftSms(selectedPatient);

            if (hasDraft)
            {
                var dialogResult = await _DisplayDialogToUserAndAwaitRespond(
                    fnGetDialogService,
                    $"Are you sure you want to discard this message?",
                    $"It looks like you've started writing a message but haven't sent it yet." +
                    $"\n\n" +
                    $"Do you want to discard the message or continue editing?",
                    "Continue editing",
                    "Discard message",
                    MessageDialogResult.Affirmative);

                // "Continue editing" is the affirmative button, so only "Discard message"
                // (Negative) allows the change. A cancel counts as Affirmative and keeps the
                // draft.
                return (true, dialogResult == MessageDialogResult.Negative);
            }

            if (showMessagePatientViewModel)
            {
                var dialogResult = await _DisplayDialogToUserAndAwaitRespond(
                    fnGetDialogService,
                    $"The patient open in {systemType} has changed",
                    $"Do you want to change the patient you're messaging to match the new {systemType} patient, or go back to your previous patient message?",
                    "Change patient",
                    "Back to message",
                    MessageDialogResult.Negative);

                // Here the affirmative button is "Change patient", and a cancel counts as
                // Negative, which means back to the message.
                return (true, dialogResult == MessageDialogResult.Affirmative);
            }

            return (false, true);
        }

        private static Task<MessageDialogResult> _DisplayDialogToUserAndAwaitRespond(
            Func<IDialogService> fnGetDialogService,
            string title,
            string questionText,
            string affirmButtonText,
            string cancelButtonText,
            MessageDialogResult dialogResultOnCancel = MessageDialogResult.Negative)
        {
            var dialog = fnGetDialogService.Invoke();

            // If the dialog throws, the result is Affirmative. That keeps editing when there is a
            // draft, but changes the patient in the message-patient case.
            return dialog.CreateMessageDialog(
                title: title,
                message: questionText,
                style: MessageDialogStyle.AffirmativeAndNegative,
                onExceptionDefaultResult: _ => MessageDialogResult.Affirmative,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = affirmButtonText,
                    NegativeButtonText = cancelButtonText,
                    DefaultButtonFocus = MessageDialogResult.Affirmative,
                    DialogResultOnCancel = dialogResultOnCancel
                });
        }

        /// <summary>
        /// Unlike the other ticket overrides here, this one calls the service and returns only
        /// whether the server reported success.
        /// </summary>
        protected override async Task<bool> _AddTicketLabel(PatientTicketIdentity identity, string labelCode, string otherDescription)
        {
            return (await _patientThreadService.AddTicketLabel(identity, labelCode, otherDescription)).ServerSuccess;
        }
    }
}
