/*
 * Hosts at most one selected patient ticket thread and wires each one to the patient thread,
 * message patient, attachment and analytics services. Subclasses supply view-specific behaviour
 * through the abstract hooks, while this class owns selection. _SelectTicketWithTags disposes the
 * old thread, notifies the hooks, builds the replacement with any saved draft or pre-tags, and
 * manages the ticket stopwatch. Public entry points first poll until the subclass reports its
 * initial load from the service. The message patient completion callback sends the SMS and then
 * reselects the ticket identity returned by the service.
 */
using valviRel.Desktop.Shared.ActionArgsSelector;
using valviRel.Library.Extensions.ActionArgsSelector;
using valviRel.ServiceLayer.Chain.MessagePatient;
using valviRel.ServiceLayer.Chain.Models;
using valviRel.ServiceLayer.Chain.PatientTicketList;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Entities.PhotoAttachments;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Patient;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientList;
using valviRel.UI.PatientList.Patient;
using valviRel.UI.PatientList.Share;
using valviRel.UI.Pharmacy;
using valviRel.UI.PopoutWindow;
using valviRel.UI.SelfBook;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace valviRel.UI.PatientThread
{
    public abstract partial class PatientThreadHostViewModelBase : PatientInteractionViewModelBase
    {
        #region Fields

        /// <summary>
        /// Static, so every host instance shares these trackers; _threadTracker records triage
        /// attachment previews.
        /// </summary>
        private static readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();
        private static readonly AnalyticsPatientThreadTracker _threadTracker = DesktopAnalytics.Tracker.PatientThread();

        /// <summary>
        /// Deferred analytic events; consumers subscribe through GetObservableAnalyticsEvents.
        /// </summary>
        protected readonly DisposeSafeSubject<DeferredAnalyticEvent> _subjectAnalyticsEvent;
        /// <summary>
        /// Receives the newly selected ticket identity, or null when cleared, at the very start of
        /// each selection.
        /// </summary>
        private readonly DisposeSafeSubject<PatientTicketIdentity> _subjectNextConversation;
        private IDisposable _disposableConversation;

        /// <summary>
        /// Evaluated only on first read of _principalSystem, which happens during the
        /// write-to-record patient check when sending an SMS.
        /// </summary>
        protected readonly Lazy<PrincipalSystemType> _lazyPrincipalSystem;
        protected PrincipalSystemType _principalSystem => _lazyPrincipalSystem.Value;
        protected readonly IPatientThreadService _patientThreadService;
        protected readonly ISystemCalls _systemCalls;
        protected readonly Func<IDialogService> _fnGetDialogService;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IChainWebAppService _chainWebAppService;
        private readonly IWriteToRecordTracker _writeToRecordTracker;
        protected readonly Func<string, Task<PatientThreadPatient>> _fnSearchForPatient;
        /// <summary>
        /// Called with whether the note was already written to record; a false result aborts the
        /// soft delete.
        /// </summary>
        private readonly RequestDeleteAttachmentConfirmation _fnRequestUserConfirmCanDeleteAttachment;
        /// <summary>
        /// Invoked only after a mark-read call in which no changed item failed on the server.
        /// </summary>
        private readonly Action<PatientTicketIdentity> _onMarkRead;
        private readonly Action<UseCase?, PatientTriageRequestDetailsWrapper> _fnOpenSolvelinWindow;
        protected readonly Action _fnClose;
        private readonly IAnalyticsPatientThreadTracker _tracker;

        protected readonly bool _canUseTeamMessaging;
        protected readonly bool _canCreateTicketsFromNotes;
        protected readonly bool _isSlimView;

        /// <summary>
        /// Checked after the initial-load wait in OpenPatientMessaging so a host disposed meanwhile
        /// does not open messaging.
        /// </summary>
        private bool _isDisposed;

        protected readonly int? organisationId;

        private readonly IDisposable _disposable;

        private bool _isEnabled;

        /// <summary>
        /// Shared by every thread view model this host builds; reset whenever the selected ticket
        /// changes or is cleared.
        /// </summary>
        protected readonly TicketActionsStopwatch _ticketActionsStopwatch;

        /// <summary>
        /// Owned by the host: disposed and nulled before a replacement is built.
        /// </summary>
        private IPatientThreadViewModel _selectedThread;

        #endregion Fields

        #region Private Methods

        protected abstract Task _OpenPatientMessaging(PatientIdentity smsPatient);
        /// <summary>
        /// Polled by _WaitForInitialLoadFromService until it returns true or the 30-second limit
        /// passes.
        /// </summary>
        protected abstract bool _HasInitialStateHasLoaded();
        protected abstract void _OnSelectedThreadChanged();

        /// <summary>
        /// Called after the previous thread is disposed and before the new one is built; both
        /// arguments are null when the selection is being cleared.
        /// </summary>
        protected abstract void _NotifyConversationSelectionChanging(PatientThreadPatient patient, TicketIdentity identity);
        protected abstract Task _PerformSearchForPatient();

        protected abstract bool _EnableTicketActionsInCurrentView { get; }

        protected abstract Task<WrappedResult<(bool shouldReFocus, DateTimeOffset startedAt)>> _ChangeDoneState(PatientTicketIdentity identity, bool isMarkingDone);

        protected abstract Task<bool> _ChangeUrgentState(PatientTicketIdentity identity, bool isMarkingUrgent, PatientThreadViewModel.ConversationActionType viewToDisplay);

        protected abstract Task<bool> _MatchPatient(PatientTicketIdentity identity, PatientInfo patientInfo);
        protected abstract Task<bool> _UnmatchPatient(PatientTicketIdentity identity);

        protected abstract Func<ImmutableArray<NoteSegment>, Task<bool>> _GetFnSendNote(PatientTicketIdentity identity, bool warnIfSendWithoutTags);

        protected abstract Task<bool> _AddTicketLabel(PatientTicketIdentity identity, string labelCode, string otherDescription);

        protected abstract void _SendTyping(PatientTicketIdentity identity);

        protected abstract void _SendThreadActive(PatientTicketIdentity identity);

        protected abstract void _ProcessMarkReadResult(PatientTicketIdentity identity, PatientThreadServiceResult result);

        protected abstract Task<AssignWithNoteState> _ChangeAssigneeWithNote(PatientIdentity patientIdentity, TicketAssignee assignee, PatientTicketIdentity identity, string note);

        protected abstract void _SaveDraft(PatientTicketIdentity patientKey, ImmutableArray<NoteSegment> segs);

        protected abstract bool _IsNoteUnreadForContext(IPatientThreadActionableNote note);

        #endregion Private Methods

        public override void Dispose()
        {
            // Base disposal runs before the host's own subscriptions are released.
            base.Dispose();
            _disposable.Dispose();
        }

        /// <summary>
        /// Null while no ticket is selected; change notification is raised explicitly by
        /// _SelectTicketWithTags rather than by a setter.
        /// </summary>
        public IPatientThreadViewModel SelectedThread => _selectedThread;

        /// <summary>
        /// Footer may always be visible, and relates to more than one Thread.
        /// It can be here, in the Host, or nested within a ThreadViewModel, or sibling to it if they ever end up in the same View.
        /// </summary>
        public IPatientThreadHostFooterViewModel Footer { get; }

        #region Public Methods

        public async Task OpenPatientMessaging(PatientIdentity smsPatient)
        {
            // The wait result is ignored, so messaging still opens after a timeout; only disposal
            // stops it.
            await _WaitForInitialLoadFromService();
            if (!_isDisposed)
            {
                await _OpenPatientMessaging(smsPatient);
            }
        }

        /// <summary>
        /// Select a tab within Message Patient by default, given the user's action that
        /// caused the patient thread to be opened.
        ///
        /// This will be ignored if there is an in-progress SMS.
        /// </summary>
        public async Task SelectInitialMessagePatientTab(ActiveWorkflow tabSelection)
        {
            // Waits up to 30 seconds for the selected thread to have a message patient view model;
            // on timeout the null-conditional calls below simply do nothing.
            await _WaitForMessagePatientViewModelLoad();

            // An in-progress draft SMS for the selected patient keeps whatever tab it already
            // shows.
            if (!_patientThreadService.HasDraftSms(SelectedThread?.PatientIdentity))
            {
                SelectedThread?.MessagePatientViewModel?.SelectInitialWorkflow(tabSelection);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Set false for the duration of _DisableWhilstPerform so the view can block input
            // while a search runs.
            protected set { SetProperty(ref _isEnabled, value); }
        }

        public IObservable<DeferredAnalyticEvent> GetObservableAnalyticsEvents()
        {
            // Exposes the subject as an observable only, so callers cannot push events into it.
            return _subjectAnalyticsEvent.SafeObservable();
        }

        #endregion Public Methods

        private Task _WaitForMessagePatientViewModelLoad()
        {
            // Polls the condition with a 30-second limit and the same 300 argument used by
            // _WaitForInitialLoadFromService; completes whether or not the model appeared.
            return _systemCalls
                .TryPerformOnLoopFor(
                    () => SelectedThread?.MessagePatientViewModel != null,
                    TimeSpan.FromSeconds(30),
                    300);
        }

        /// <summary>
        /// Wait for Host to receive Threads from service for first time.
        /// </summary>
        protected async Task<bool> _WaitForInitialLoadFromService([CallerMemberName] string caller = null)
        {
            // True once the subclass reports its initial state; false after 30 seconds, which is
            // logged with the calling member's name.
            var result = await _systemCalls
                .TryPerformOnLoopFor(
                    () => _HasInitialStateHasLoaded(),
                    TimeSpan.FromSeconds(30),
                    300);

            if (!result)
            {
                Serilog.Log.Information("Exceeded timeout waiting for initial load from service '{Caller}'", caller);
            }

            return result;
        }

        private Task<PatientThreadPatient> _PerformMatchPatient()
        {
            // The patient search runs with the host disabled; "Match" is passed as the search
            // context.
            return _DisableWhilstPerform(() => _fnSearchForPatient("Match"));
        }

        private async Task<T> _DisableWhilstPerform<T>(Func<Task<T>> fnPerform)
        {
            // IsEnabled is restored to true afterwards regardless of its earlier value, including
            // when fnPerform throws.
            IsEnabled = false;

            try
            {
                return await fnPerform();
            }
            finally
            {
                IsEnabled = true;
            }
        }

        protected async Task _LoadAndSelectPatientThread(PatientIdentity patient, TicketIdentity ticketIdentity, bool notifyOfThreadChange, bool showPatientMessagingFirst, string context)
        {
            await _WaitForInitialLoadFromService();
            // Selection is skipped only for an unmatched patient paired with the local empty
            // ticket; in that case the current selection is verified as it stands.
            if (!patient.IsUnmatched() || ticketIdentity != TicketIdentity.LocalEmptyForPatient)
            {
                await _SelectTicket(
                    patient,
                    ticketIdentity,
                    notifyOfThreadChange: notifyOfThreadChange,
                    showPatientMessagingFirst: showPatientMessagingFirst);
            }

            // Snapshot so both checks below read the same thread even if selection changes
            // concurrently.
            var selectedThreadCopy = SelectedThread;

            if (selectedThreadCopy == null)
            {
                Serilog.Log.Error("{context}: Select and Open Patient Messaging: No Selected Patient", context);
                return;
            }

            var selectedPatient = selectedThreadCopy.PatientIdentity;

            // Mismatch means one side is unmatched and the other is not, or both are matched but
            // identify different patients; two unmatched identities count as a match. Mismatches
            // are only logged.
            if (selectedPatient.IsUnmatched() != patient.IsUnmatched() ||
                (!selectedPatient.IsUnmatched() && !selectedPatient.IdentifiesSamePatient(patient)))
            {
                Serilog.Log.Error("{context}: Select and Open Patient Messaging: Selected Patient does not match requested patient", context);
                return;
            }
        }

        protected void _ClearTicket()
        {
            // All-null arguments build no view model, so the selection ends empty and the
            // stopwatch is reset.
            _SelectTicketWithTags(null, null, null);
        }

        protected async Task _SelectTicket(
            PatientIdentity patientIdentity,
            TicketIdentity identity,
            bool notifyOfThreadChange = false,
            bool showPatientMessagingFirst = false,
            PatientThreadViewModel.ConversationActionType viewToDisplay = PatientThreadViewModel.ConversationActionType.Collapsed)
        {
            // A null ticket identity clears the selection rather than throwing.
            if (identity == null)
            {
                _ClearTicket();
                return;
            }

            // The patient lookup or creation runs off the UI thread; a null result also clears the
            // selection.
            var patient = await _systemCalls.TaskRunTask(() => _patientThreadService.GetCreatePatientThreadPatient(patientIdentity));
            if (patient == null)
            {
                _ClearTicket();
                return;
            }

            // Pairs the service's patient key with the requested ticket to form the key used by
            // drafts and actions.
            var ticketIdentity = new PatientTicketIdentity(patient.Key, identity);

            _SelectTicketWithTags(
                patient,
                ticketIdentity,
                null,
                notifyOfThreadChange: notifyOfThreadChange,
                showPatientMessagingFirst: showPatientMessagingFirst,
                viewToDisplay: viewToDisplay);
        }

        /// <summary>
        /// Returns true only when a new thread view model was built and selected.
        /// </summary>
        protected bool _SelectTicketWithTags(
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            ImmutableArray<NoteSegment>? preTags,
            bool notifyOfThreadChange = false,
            bool showPatientMessagingFirst = false,
            PatientThreadViewModel.ConversationActionType viewToDisplay = PatientThreadViewModel.ConversationActionType.Collapsed)
        {
            // Subscribers see the new identity before the old thread is disposed.
            _subjectNextConversation.SafeOnNext(identity);
            // Kept to decide below whether the stopwatch must be reset.
            var previousTicketIdentity = _selectedThread?.Identity;

            // Dispose and null first so the hook called next sees no selection.
            _selectedThread?.Dispose();
            _selectedThread = null;

            _NotifyConversationSelectionChanging(patient, identity?.TicketIdentity);

            // Null or empty pre-tags count as none; initial tab selection is allowed only when
            // there are no pre-tags.
            var hasPreTags = preTags != null && preTags.Value.Any();
            var allowSelectInitialTab = hasPreTags == false;

            // A view model is built only when both patient and identity are present.
            var viewModel = (patient != null && identity != null)
                ? _BuildPatientThreadViewModel(
                    patient,
                    identity,
                    allowSelectInitialTab,
                    notifyOfThreadChange: notifyOfThreadChange,
                    showPatientMessagingFirst: showPatientMessagingFirst,
                    viewToDisplay: viewToDisplay,
                    stopwatch: _ticketActionsStopwatch,
                    _serviceProvider.SelfBookConfigurationService)
                : null;

            if (viewModel != null)
            {
                // A saved draft takes precedence: pre-tags are dropped when the service returns
                // any draft segments.
                var draft = _patientThreadService.LoadDraft(identity);
                if (draft.Any())
                {
                    viewModel.AddDraft(draft);
                }
                else if (hasPreTags)
                {
                    viewModel.AddPreTags(preTags.Value);
                }

                // _selectedThread was nulled above, so a value here was assigned during the steps
                // in between, e.g. by a nested selection; it is disposed before being overwritten.
                if (_selectedThread != null)
                {
                    // Possible loop, but things are already weird.
                    Serilog.Log.Error("Loop of selected thread assignment detected");
                    _selectedThread?.Dispose();
                }

                // Reselecting the same ticket keeps accumulated timings; e.g. A then A again only
                // restarts the in-view timer, while A then B resets all first.
                if (!identity.TicketIdentity.Equals(previousTicketIdentity?.TicketIdentity))
                {
                    _ticketActionsStopwatch.ResetAll();
                }

                _ticketActionsStopwatch.StartTicketInViewTimer();

                _selectedThread = viewModel;
            }
            else
            {
                // Clearing the selection always discards the timings.
                _ticketActionsStopwatch.ResetAll();
            }

            // Notify bindings first, then let the subclass react to the new selection.
            OnPropertyChangedExplicit(nameof(SelectedThread));
            _OnSelectedThreadChanged();

            return viewModel != null;
        }

        private Task<bool> _WriteToRecord(PatientTicketIdentity identity, string uniqueId, bool createAttachments)
        {
            // Delegates directly to the service; uniqueId identifies the note to write.
            return _patientThreadService.WriteNoteToRecord(identity, uniqueId, createAttachments);
        }

        private async Task<bool> _SoftDeleteAttachment(PatientTicketIdentity identity, PatientThreadItem item, bool hasWrittenToRecord, string attachmentId, string reason)
        {
            // User confirmation comes first; a refusal returns false without calling the service.
            var permissionGranted = await _fnRequestUserConfirmCanDeleteAttachment(hasWrittenToRecord);

            if (!permissionGranted)
            {
                return false;
            }

            return await _patientThreadService.SoftDeleteAttachment(identity, item, attachmentId, reason);
        }

        protected Task _PerformOpenInPrincipalSystem(PatientIdentity patientIdentity)
        {
            // The tracking event is recorded before the patient swap starts, so it is recorded
            // even if the swap fails.
            _tracker.TrackOpenedPatientInPrincipalSystem();
            // The clinical system swap runs on a background task.
            return _systemCalls.TaskRun(() => _serviceProvider.ClinicalSystemService.SwapPatientInSystemProvider(patientIdentity));
        }

        protected Func<ImmutableArray<IPatientThreadActionableNote>, Task> _GetFnMarkAsRead(PatientTicketIdentity identity)
        {
            // Per-closure state: each call to _GetFnMarkAsRead starts with an empty set, and the
            // returned function accumulates ids across its own calls.
            var hashReadNoteIds = ImmutableHashSet.Create<string>();

            async Task fnMarkAsRead(ImmutableArray<IPatientThreadActionableNote> visibleNotes)
            {
                try
                {
                    // Guards against a stale closure being invoked after a different ticket was
                    // selected.
                    if (SelectedThread == null || SelectedThread.Identity.TicketIdentity != identity.TicketIdentity)
                    {
                        Serilog.Log.Error("Attempt to mark notes read for Ticket not in view!");
                        return;
                    }

                    // Mark as Read if we have read some new messages in this Ticket.
                    var visibleNoteIds = visibleNotes.Select(x => x.UniqueId).ToImmutableArray();
                    // Calls the service only when some visible note was not yet recorded; e.g.
                    // {a,b} marks, {a,b} again skips, {a,b,c} marks again. Empty input never
                    // calls.
                    if (!visibleNoteIds.All(x => hashReadNoteIds.Contains(x)))
                    {
                        var result = await _patientThreadService.MarkAsRead(identity);

                        // Ids are recorded only on success so a failed mark is retried on the next
                        // call; the result is passed on to the subclass either way.
                        if (!result.AnyChangedItemsServerFailed)
                        {
                            _onMarkRead(identity);
                            hashReadNoteIds = hashReadNoteIds.AddRange(visibleNoteIds);
                        }

                        _ProcessMarkReadResult(identity, result);
                    }
                }
                catch (Exception e)
                {
                    // All exceptions are caught and logged, so the returned task never faults.
                    Serilog.Log.Error("fnMarkAsRead for Ticket threw an exception: {Exception}", e);
                }
            }

            return fnMarkAsRead;
        }

        private MessagePatientViewModel _CreateMessagePatientViewModel(
            PatientKey patientKey,
            TicketIdentity ticketIdentity,
            PatientSessionKey sessionKey,
            AnalyticPropertyValue.AppOrigin appOrigin,
            PatientThreadTicket initial,
            IObservable<PatientThreadTicket> obsTicket,
            Func<IObservable<Assignee>, Action<Assignee>, PatientThreadViewModel.AssigneeType, string, SelectAssigneeViewModel> fnCreateAssigneeViewModel,
            Action fnTrackClickedSendSms,
            Action<IMessageTemplateSelectorComposeViewModel> fnOpenTemplateBrowser,
            Action fnCloseTemplateBrowser,
            ISelfBookConfigurationService selfBookConfigurationService,
            IObservable<bool> obsCanWriteToRecord,
            Action<UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            IObservable<bool> obsSolvelinLoaded,
            Action fnSendTyping)
        {
            // The initial ticket is prepended to the ticket stream so subscribers get a value
            // immediately.
            return new MessagePatientViewModel(
                _serviceProvider,
                _fnGetDialogService(),
                sessionKey,
                ticketIdentity,
                fnCompleteWithSendAndWriteToRecord: async (willPerformWriteToRecord, preCompleteWork) =>
                {
                    // The principal system patient check applies only when writing to record;
                    // failing it returns false before the send is started.
                    if (willPerformWriteToRecord)
                    {
                        var currentSystemPatient = await _patientThreadService.GetCurrentSystemPatient(true);
                        if (!await SummaryViewModelHelper.PerformPatientCheck(
                            _principalSystem.GetDescription(),
                            sessionKey.PatientIdentity,
                            currentSystemPatient,
                            _fnGetDialogService))
                        {
                            return false;
                        }
                    }

                    // The service is told a send has begun before the pre-complete work runs; a
                    // failed pre-complete step is reported back but still returns true.
                    _patientThreadService.OnBeginSendSms(patientKey);

                    if (!await preCompleteWork())
                    {
                        _patientThreadService.OnFailedSendSms(patientKey);
                        return true;
                    }

                    // Summary text is read before completion so it can be shown while the thread
                    // reloads.
                    var summaryData = _serviceProvider.MessagePatientService.GetSummaryText(sessionKey);
                    var updatedTicketIdentity = _patientThreadService.OnCompleteSendSms(
                        patientKey,
                        ticketIdentity,
                        willPerformWriteToRecord);

                    // With an updated identity the message patient panel closes in a loading
                    // state, the ticket is reselected, then the new thread closes it again without
                    // loading.
                    if (updatedTicketIdentity != null)
                    {
                        SelectedThread?.CloseMessagePatient(summaryData, isLoading: true);
                        await _SelectTicket(
                            patientKey.PatientIdentity,
                            updatedTicketIdentity.TicketIdentity,
                            notifyOfThreadChange: false,
                            showPatientMessagingFirst: false,
                            viewToDisplay: PatientThreadViewModel.ConversationActionType.Collapsed);
                        SelectedThread?.CloseMessagePatient(summaryData, isLoading: false);
                    }
                    else
                    {
                        Serilog.Log.Warning("Patient Thread: OnCompleteSendSms did not return an updated Ticket Identity");
                        // Without an updated identity the panel is closed only if the same patient
                        // and ticket are still in view.
                        var currentViewModel = SelectedThread;
                        if (ticketIdentity.EqualsSafe(currentViewModel?.Identity.TicketIdentity) &&
                            patientKey.EqualsSafe(currentViewModel?.Identity.PatientKey))
                        {
                            currentViewModel?.CloseMessagePatient(summaryData, isLoading: false);
                        }
                        else
                        {
                            Serilog.Log.Warning("Patient Thread: Patient has changed. Changed patient is set: {changedIsSet}", currentViewModel != null);
                        }
                    }

                    return true;
                },
                obsTicket.StartWith(initial),
                appOrigin,
                fnCreateAssigneeViewModel,
                fnTrackClickedSendSms,
                fnOpenTemplateBrowser,
                fnCloseTemplateBrowser,
                selfBookConfigurationService,
                obsCanWriteToRecord,
                fnOpenSolvelinWindow,
                obsSolvelinLoaded,
                fnSendTyping,
                fnClose: _fnClose);
        }

        private async Task<bool> _OpenPatientAttachment(PatientKey patientKey, string attachmentId)
        {
            var serverId = patientKey.ServerId;

            // The web app needs the patient's server id; without one the failure is logged with
            // the patient's identities or the unmatched log id.
            if (serverId.IsNullOrEmpty())
            {
                Serilog.Log.Error(
                    "Patient Thread: Could not open PatientAttachment - no patient ServerId. {identifiers}",
                    patientKey.PatientIdentity?.AllIdentitiesDisplay() ?? UnmatchedPatient.LogId);
                return false;
            }

            return await _chainWebAppService.OpenPatientAttachment(serverId, attachmentId);
        }

        private async Task<bool> _OpenTriageAttachment(
            AppSettings appSettings,
            PatientThreadPatientInitiated patientThreadPatientInitiated,
            string attachmentId,
            PatientKey patientKey)
        {
            // Triage requests open by attachment id alone; appointment requests also need the
            // patient's server id; other types log an error and return false.
            var contentRequestType = patientThreadPatientInitiated.Message.ContentRequestType;

            switch (contentRequestType)
            {
                case ServiceLayer.Entities.PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage:
                    return await _HandleOpenTriageAttachment(attachmentId);

                case ServiceLayer.Entities.PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Appointment:
                    var serverId = patientKey.ServerId;

                    if (serverId.IsNullOrEmpty())
                    {
                        Serilog.Log.Error(
                            "Patient Thread: Could not open PatientAppointmentAttachment - no patient ServerId. {identifiers}",
                            patientKey.PatientIdentity?.AllIdentitiesDisplay() ?? UnmatchedPatient.LogId);
                        return false;
                    }

                    return await _chainWebAppService.OpenPatientAppointmentRequestAttachment(serverId, attachmentId);

                default:
                    Serilog.Log.Error(
                        "Unexpected PatientThreadTriage ContentRequestType: {contentRequestType}",
                        patientThreadPatientInitiated.Message.ContentRequestType);
                    return false;
            }
        }

        private async Task<bool> _HandleOpenTriageAttachment(string attachmentId)
        {
            // The preview click is tracked before the attachment is opened, regardless of the
            // outcome.
            _threadTracker.TrackClickedPreviewAttachment();
            var result = await _chainWebAppService.OpenTriageAttachment(attachmentId);
            return result;
        }

        private async Task _BehaviourChangePreview(PatientTicketIdentity identity)
        {
            // Without a behaviour change template nothing is opened.
            var template = _BehaviourChangeGetTemplate();

            if (template == null)
            {
                return;
            }

            // Messaging is opened first, then the template is applied once its view model exists;
            // if it never appears within the wait, the template is not applied.
            await this._OpenPatientMessaging(identity.PatientIdentity);

            await _WaitForMessagePatientViewModelLoad();

            this.SelectedThread?.MessagePatientViewModel?.ApplyTemplate(template);
        }

        private MessageTemplate _BehaviourChangeGetTemplate()
        {
            // A null template is logged as a warning and returned to the caller unchanged.
            var template = _patientThreadService.GetBehaviourChangeMessageTemplate();

            if (template == null)
            {
                Serilog.Log.Warning("Behaviour Change: Unknown template to apply");
            }

            return template;
        }
    }
}
