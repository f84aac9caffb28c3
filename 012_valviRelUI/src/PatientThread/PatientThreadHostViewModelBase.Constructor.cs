using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Patient;
using valviRel.UI.Pharmacy;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.Shared.Constants;
using OrganisationUserApprovalStatus = valviRel.Shared.DTO.OrganisationUserApprovalStatus;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using Valvirel.Library.Extensions.Analytics.Trackers;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// The constructor the hosts call, and the building of the thread view model that a selected
    /// ticket shows (<see cref="PatientThreadViewModel.Create"/> joined to the thread service).
    /// </summary>
    public abstract partial class PatientThreadHostViewModelBase
    {
        protected PatientThreadHostViewModelBase(
            IDesktopSchedulerProvider schedulerProvider,
            IServiceProvider serviceProvider,
            Func<IDialogService> fnGetDialogService,
            Func<string, Task<PatientThreadPatient>> fnSearchForPatient,
            RequestDeleteAttachmentConfirmation fnRequestUserConfirmCanDeleteAttachment,
            Action<MachineDetails> fnLaunchEditMachineDetails,
            Action<PatientTicketIdentity> onMarkRead,
            IAnalyticsPatientThreadTracker tracker,
            bool canUseTeamMessaging,
            Action<UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            Action fnClose)
            : base(serviceProvider.PatientWorkflowWindowTracker)
        {
            _schedulerProvider = schedulerProvider;
            _serviceProvider = serviceProvider;
            _fnGetDialogService = fnGetDialogService;
            _fnSearchForPatient = fnSearchForPatient;
            _fnRequestUserConfirmCanDeleteAttachment = fnRequestUserConfirmCanDeleteAttachment;
            _onMarkRead = onMarkRead;
            _tracker = tracker;
            _canUseTeamMessaging = canUseTeamMessaging;
            _fnOpenSolvelinWindow = fnOpenSolvelinWindow;
            _fnClose = fnClose;
            _patientThreadService = serviceProvider.PatientThreadService;
            _systemCalls = serviceProvider.SystemCalls;
            _uriOpenerService = serviceProvider.UriOpenerService;
            _chainWebAppService = serviceProvider.ChainWebAppService;
            _writeToRecordTracker = serviceProvider.WriteToRecordTracker;
            _canCreateTicketsFromNotes = _patientThreadService.CreatingTicketsFromNotesIsEnabled();
            _lazyPrincipalSystem = new Lazy<PrincipalSystemType>(() => serviceProvider.ClinicalSystemService.DetectPrincipalSystemType());
            _subjectAnalyticsEvent = DisposeSafe.CreateSubject<DeferredAnalyticEvent>();
            _subjectNextConversation = DisposeSafe.CreateSubject<PatientTicketIdentity>();
            _ticketActionsStopwatch = new TicketActionsStopwatch(_systemCalls);
            _isEnabled = true;
            Footer = new PatientThreadHostFooterViewModel(schedulerProvider, _patientThreadService, _chainWebAppService,
                fnLaunchEditMachineDetails, canUseTeamMessaging);

            _disposable = Disposable.Create(() =>
            {
                _isDisposed = true;
                _selectedThread?.Dispose();
                _disposableConversation?.Dispose();
                (Footer as IDisposable)?.Dispose();
                _subjectNextConversation.Dispose();
                _subjectAnalyticsEvent.Dispose();
            });
        }

        private PatientThreadViewModel _BuildPatientThreadViewModel(
            PatientThreadPatient patient,
            PatientTicketIdentity identity,
            bool allowSelectInitialTab,
            bool notifyOfThreadChange,
            bool showPatientMessagingFirst,
            PatientThreadViewModel.ConversationActionType viewToDisplay,
            TicketActionsStopwatch stopwatch,
            ISelfBookConfigurationService selfBookConfigurationService)
        {
            var settings = _serviceProvider.SettingsService.GetAppSettings();
            var obsTicket = _patientThreadService.GetObservableTicket(identity);
            var obsCanWriteToRecord = _serviceProvider.ClinicalSystemService.GetObservableCanWriteToRecord();

            // When the server matches the conversation to a patient, the thread is shown again for
            // that patient.
            _disposableConversation?.Dispose();
            _disposableConversation = _patientThreadService.GetObservablePatientMatched(identity)
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(key => _ = _SelectTicket(key.PatientIdentity, identity.TicketIdentity));
            var subPatientMatched = _disposableConversation;

            var viewModel = PatientThreadViewModel.Create(
                _schedulerProvider,
                _writeToRecordTracker,
                _principalSystem,
                _fnGetDialogService(),
                patient,
                identity,
                notifyOfThreadChange,
                _canUseTeamMessaging,
                _patientThreadService.AddingNotesWithTagsIsEnabled(),
                showPatientMessagingFirst && allowSelectInitialTab,
                _canUseTeamMessaging,
                settings.IsFeatureEnabled(FeatureName.CommunityPharmacyExperiment2),
                true,
                viewToDisplay,
                _EnableTicketActionsInCurrentView,
                _patientThreadService.GetCurrentOrganisationUserApprovalStatus() == OrganisationUserApprovalStatus.Unapproved,
                _uriOpenerService.OpenUnapprovedOrganisationUserPage,
                _uriOpenerService.OpenPatientIdentityVerificationHelpPage,
                attachmentId => _OpenPatientAttachment(patient.Key, attachmentId),
                (florey, attachmentId, reason) => _SoftDeleteAttachment(identity, florey, florey.Message.IsWrittenToRecord, attachmentId, reason),
                (triage, attachmentId) => _OpenTriageAttachment(settings, triage, attachmentId, patient.Key),
                (triage, attachmentId, reason) => _SoftDeleteAttachment(identity, triage, triage.Message.WriteEventsForPatient(patient.PatientIdentity).Any(x => x.WriteSuccess), attachmentId, reason),
                obsTicket,
                _patientThreadService.GetObservableAllUsers(),
                _patientThreadService.GetObservableAllUserGroups(),
                _patientThreadService.GetObservableTyping(identity),
                _serviceProvider.ClinicalSystemService.GetObservablePatientChange()
                    .Select(current => !patient.PatientIdentity.IsUnmatched() && !current.IsUnmatched() && current.IdentifiesSamePatient(patient.PatientIdentity)),
                new BehaviourChangeParams(
                    _patientThreadService.GetObservableBehaviourChangeState(patient.Key),
                    () => _BehaviourChangePreview(identity),
                    _BehaviourChangeGetTemplate,
                    organisationId),
                _IsNoteUnreadForContext,
                _GetFnSendNote(identity, false),
                () => _PerformOpenInPrincipalSystem(patient.PatientIdentity),
                _PerformMatchPatient,
                () => _SendTyping(identity),
                _GetFnMarkAsRead(identity),
                segments => _SaveDraft(identity, segments),
                (uniqueId, createAttachments) => _WriteToRecord(identity, uniqueId, createAttachments),
                () => _patientThreadService.BeginSmsForPatient(patient.Key),
                (sessionKey, ticket, fnCreateSelectAssigneeViewModel, trackSmsSent, fnOpenTemplateBrowser, fnCloseTemplateBrowser) =>
                    _CreateMessagePatientViewModel(
                        patient.Key,
                        identity.TicketIdentity,
                        sessionKey,
                        AnalyticPropertyValue.AppOrigin.DesktopPatientThread,
                        ticket,
                        obsTicket.Select(x => x.Ticket),
                        fnCreateSelectAssigneeViewModel,
                        trackSmsSent,
                        fnOpenTemplateBrowser,
                        fnCloseTemplateBrowser,
                        selfBookConfigurationService,
                        obsCanWriteToRecord,
                        _fnOpenSolvelinWindow,
                        _serviceProvider.ExternalEmailService.GetObservableHasOpenedSolvelin(),
                        () => _SendTyping(identity)),
                () =>
                {
                    _patientThreadService.FinishSmsForPatient(patient.Key, true);
                    subPatientMatched.Dispose();
                },
                (assignee, note) => _ChangeAssigneeWithNote(patient.PatientIdentity, assignee, identity, note),
                async isMarkingDone => await _ChangeDoneState(identity, isMarkingDone),
                (isMarkingUrgent, view) => _ChangeUrgentState(identity, isMarkingUrgent, view),
                patientInfo => _MatchPatient(identity, patientInfo),
                () => _UnmatchPatient(identity),
                _patientThreadService.GetEmrRole,
                stopwatch,
                _uriOpenerService.OpenSmsLimitWarningsSupportPage,
                null,
                _chainWebAppService.OpenScheduledMessages,
                _fnOpenSolvelinWindow,
                obsCanWriteToRecord,
                _subjectAnalyticsEvent,
                _patientThreadService.GetCurrentOrganisationLabels(),
                _patientThreadService.IsOutcomeRecordingEnabled(),
                _patientThreadService.GetObservableActiveThreads(identity.TicketIdentity),
                (labelCode, otherDescription) => _AddTicketLabel(identity, labelCode, otherDescription));

            _SendThreadActive(identity);
            return viewModel;
        }
    }
}
