/*
 * Drives the patient-messaging panel for one patient session: it mirrors the session state held by
 * the message-patient service and routes user actions back to that service. The service's state
 * stream is cached in a latest-value observable, and every child view model reads projections of
 * that cache. Each child handles one workflow: the SMS advice pathway is built up front, while the
 * Florey, video-consult and self-book senders are built only when first shown. Switching workflow
 * writes the choice to the service, swaps the sender view, raises property changes and records
 * analytics. Disposing releases every subscription and any child that was created.
 */
using System.Collections.Immutable;
using Tandem.Audio;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using static Valvirel.Library.Extensions.Analytics.Events;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.ServiceLayer.Entities;
using MessageTemplate = valviRel.ServiceLayer.Entities.MessageTemplate;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Pharmacy;
using valviRel.UI.PatientServices;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Dialogs;
using valviRel.UI.Shared.Mvvm;
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.MessagePatient
{
    public class MessagePatientViewModel : ViewModelBase, IMessagePatientViewModel, IDisposable
    {
        /// <summary>
        /// Analytics trackers are static, so every instance of this view model records through the
        /// same tracker objects.
        /// </summary>
        private static readonly AnalyticsSmsTracker _smsTracker = DesktopAnalytics.Tracker.Sms();
        private static readonly AnalyticsFloreyTracker _floreyTracker = DesktopAnalytics.Tracker.Florey();
        private static readonly AnalyticsVideoConsultTracker _videoConsultTracker = DesktopAnalytics.Tracker.VideoConsult();
        private static readonly SelfBookDesktopTracker _selfBookTracker = new SelfBookDesktopTracker(DesktopAnalytics.Tracker);

        private readonly IServiceProvider _serviceProvider;
        private readonly IPrincipalSystemProcessDetector _principalSystemProcessDetector;
        private readonly PatientSessionKey _sessionKey;
        private readonly IMessagePatientService _messagePatientService;
        /// <summary>
        /// Starts as SMS and is only ever set by _SelectWorkflow, which returns early for Unknown,
        /// so it always names one of the four handled workflows.
        /// </summary>
        private ActiveWorkflow _messagePatientType;
        private readonly IDisposable _disposable;
        private readonly PatientMessagesViewModel _pathwayView;
        private readonly Lazy<PatientFloreyViewModel> _lazyFlorey;
        private readonly Lazy<PatientVideoConsultViewModel> _lazyVideoConsult;
        private readonly Lazy<PatientSelfBookViewModel> _lazyBookingLink;
        /// <summary>
        /// Kept in step with the session state by the tuple subscription, and forced to SMS locally
        /// when self-book is selected, so pre-send checks and PatientInfo see the current channel.
        /// </summary>
        private PatientAdviceMessageDelivery? _messageDeliveryType;
        private DateTimeOffset? _messageSendTime;
        private CommunicationConsent _communicationConsent;
        private ImmutableArray<string> _codeDescriptions = ImmutableArray<string>.Empty;
        private IContactSelectorViewModel _contactSelector;
        private bool _isEnabled;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Written by the raw state subscription on the dispatcher and read by ApplyTemplate; it
        /// stays null until the first state arrives or whenever the state carries no messages
        /// state.
        /// </summary>
        private OutOfHoursDelayResult _outOfHoursDelayResult;

        public MessagePatientViewModel(
            IServiceProvider serviceProvider, 
            IDialogService dialogService, 
            PatientSessionKey sessionKey,
            TicketIdentity ticketIdentity,
            CompleteWorkflowDelegate fnCompleteWithSendAndWriteToRecord,
            IObservable<PatientThreadTicket> obsTicket,
            AnalyticPropertyValue.AppOrigin appOrigin,
            Func<IObservable<Assignee>, Action<Assignee>, PatientThreadViewModel.AssigneeType, string, ISelectAssigneeViewModel> fnCreateAssigneeViewModel, 
            Action fnTrackClickedSendSms,
            Action<IMessageTemplateSelectorComposeViewModel> fnOpenTemplateBrowser,
            Action fnCloseTemplateBrowser,
            ISelfBookConfigurationService selfBookConfigurationService,
            IObservable<bool> obsCanWriteToRecord,
            Action<UseCase?, PatientTriageRequestDetailsWrapper> fnOpenSolvelinWindow,
            IObservable<bool> obsSolvelinLoaded,
            Action fnSendTyping,
            Action fnClose = null)
        {
            _serviceProvider = serviceProvider;
            _dialogService = dialogService;
            // Consent starts as NotLoaded, so any pre-send check that runs before the first state
            // update sees that value.
            _communicationConsent = CommunicationConsent.NotLoaded;
            _messagePatientService = serviceProvider.MessagePatientService;
            _principalSystemProcessDetector = serviceProvider.PrincipalSystemProcessDetector;
            _sessionKey = sessionKey;
            _messagePatientType = ActiveWorkflow.SMS;
            _isEnabled = true;

            var uriOpenerService = _serviceProvider.UriOpenerService;
            var schedulerProvider = _serviceProvider.DesktopSchedulerProvider;
            var settingsService = _serviceProvider.SettingsService;
            var chainWebAppService = _serviceProvider.ChainWebAppService;
            
            // Seeded with null; OBS filters the null out, so children only ever receive real
            // states and see nothing until the service has emitted one.
            var trackedMessagePatientState = LatestValueObservable.Create<MessagePatientState>(null);
            // States are moved onto the dispatcher before being cached, so the fields set here and
            // the children fed from the cache are updated on the UI thread.
            var sub0 = _messagePatientService.GetObservableMessagePatientState(sessionKey)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(x =>
                {
                    _outOfHoursDelayResult = x?.MessagesState?.OutOfHoursDelayResult;
                    trackedMessagePatientState.Update(x);
                });
            
            // Local helper that hands each child a projection of the cached state; every call
            // returns a fresh observable over the same cache, so children share one upstream
            // subscription.
            IObservable<T> OBS<T>(Func<MessagePatientState, T> fnSelect) =>
                trackedMessagePatientState.GetObservable()
                .Where(x => x != null)
                .Select(fnSelect);

            // The save callback reads the name, mobile and email back from PatientInfo when it
            // runs, so it always saves what the user has typed at that moment.
            PatientInfo = new PatientAdviceDetailsViewModel(
                schedulerProvider,
                OBS(x => (IPatientDetails) x),
                sessionKey.CallingName,
                () => _messagePatientService.UpdatePatientAdviceDetails(sessionKey, PatientInfo.FirstName, PatientInfo.MobileNumber, PatientInfo.EmailAddress),
                "No mobile number in record",
                false,
                "Enter patient's email",
                x => _messagePatientService.UpdateMessageDeliveryType(sessionKey, x))
            {
                FirstNameVisible = false,
            };

            // The rule passed here blocks only one pairing: with workflow SelfBook and delivery
            // Email it returns (true, reason), and for every other pairing it returns (false,
            // null).
            ContactSelector =
                new ContactSelectorViewModel(
                    schedulerProvider,
                    OBS(x => x),
                    _serviceProvider.ClinicalSystemService.DetectPrincipalSystemType(),
                    _OnContactChanged,
                    _OnDeliveryModeChange,
                    (workflow, delivery) =>
                        workflow == ActiveWorkflow.SelfBook && delivery == PatientAdviceMessageDelivery.Email
                        ? (true, "Self-Book not available for emails" )
                        : (false, default(string)),
                    settingsService,
                    fnOpenSolvelinWindow,
                    obsSolvelinLoaded,
                    _messagePatientService,
                    sessionKey,
                    appOrigin
                    );

            // Projects the fields this view model reacts to into one tuple; Item7 is the send time
            // of the first scheduled message, or null when the list is empty.
            var sub2 = OBS(x => (
                    x.CommunicationConsent,
                    x.MessageDelivery,
                    x.ActiveWorkflow,
                    x.FloreyState,
                    x.MessagesState,
                    x.IsSendInProgress,
                    x.MessagesState.ScheduledMessages.FirstOrDefault()?.SendDateTime)).Subscribe(state =>
                {
                    _communicationConsent = state.CommunicationConsent;
                    _messageDeliveryType = state.MessageDelivery;
                    _messageSendTime = state.Item7;
                    // The codes banner follows the active workflow: Florey takes its code list
                    // from the Florey state, and every other workflow takes it from the messages
                    // state.
                    CodeDescriptions = state.ActiveWorkflow == ActiveWorkflow.Florey
                        ? state.FloreyState.CodeDescriptions
                        : state.MessagesState.CodeDescriptions;
                    // Passed as a non-user action, so the service is not written back to; when the
                    // state names the workflow already shown, the call returns at its equality
                    // check.
                    _SelectWorkflow(state.ActiveWorkflow, false);
                    _HandleUpdateDeliveryMethod();
                    // Disables the panel while a send is running and re-enables it once the state
                    // reports the send has ended.
                    IsEnabled = !state.IsSendInProgress;
                });

            // Held in a local as well as in the property so the dispose action can reach its
            // Dispose method.
            var templateSelector = new MessageTemplateSelectorComposeViewModel(
                schedulerProvider,
                chainWebAppService,
                _messagePatientService,
                uriOpenerService,
                settingsService,
                sessionKey,
                OBS(x => x),
                fnCloseTemplateBrowser,
                () => fnOpenTemplateBrowser(TemplateSelector),
                dialogService);
            TemplateSelector = templateSelector;

            // The SMS pathway view is created eagerly because SMS is the starting workflow and
            // PatientSenderViewModel returns it straight away.
            _pathwayView = new PatientMessagesViewModel(
                schedulerProvider,
                _messagePatientService,
                dialogService,
                settingsService,
                _serviceProvider.LocalPersistence,
                sessionKey,
                ticketIdentity,
                _serviceProvider.SystemCalls,
                uriOpenerService,
                _serviceProvider.ClinicalSystemService,
                _serviceProvider.AttachmentService,
                chainWebAppService,
                () => OBS(x => x), fnCreateAssigneeViewModel, obsTicket,
                origin => _OnAddSelfBookLink(schedulerProvider, dialogService, selfBookConfigurationService, _serviceProvider.IdentityService.GetOrganisationStatus()?.OrgId, uriOpenerService.OpenWhatIsSelfBookPage, uriOpenerService.OpenSelfBookTelephoneIntroductionPage, uriOpenerService.OpenSelfBookFaceToFaceIntroductionPage, uriOpenerService.OpenSelfBookHavingProblemsPage, origin),
                selfBookConfigurationService,
                fnCompleteWithSendAndWriteToRecord,
                _GetPreSendParams(appOrigin), appOrigin,
                fnTrackClickedSendSms,
                obsCanWriteToRecord,
                fnSendTyping);
            
            // Florey, video-consult and self-book senders are built inside Lazy wrappers, so each
            // is created the first time PatientSenderViewModel asks for it.
            _lazyFlorey = LazyHelper.Create(() => new PatientFloreyViewModel(
                schedulerProvider,
                settingsService,
                _messagePatientService,
                dialogService,
                uriOpenerService,
                sessionKey,
                ticketIdentity,
                () => OBS(x => x),
                fnCreateAssigneeViewModel,
                obsTicket,
                fnCompleteWithSendAndWriteToRecord,
                _GetPreSendParams(appOrigin),
                chainWebAppService,
                appOrigin,
                obsCanWriteToRecord,
                selfBookConfigurationService), true);

            _lazyVideoConsult = LazyHelper.Create(() => new PatientVideoConsultViewModel(
                schedulerProvider,
                settingsService,
                _messagePatientService,
                dialogService,
                uriOpenerService,
                sessionKey,
                ticketIdentity,
                () => OBS(x => x),
                fnCompleteWithSendAndWriteToRecord,
                _GetPreSendParams(appOrigin),
                obsCanWriteToRecord,
                selfBookConfigurationService), true);

            // The self-book sender is given _OnRemoveSelfBookLink so removing the link can either
            // restore the edited SMS message or switch back to SMS.
            _lazyBookingLink = LazyHelper.Create(() => new PatientSelfBookViewModel(
                schedulerProvider,
                settingsService,
                _messagePatientService,
                dialogService,
                sessionKey,
                ticketIdentity,
                () => OBS(x => x),
                obsTicket,
                fnCompleteWithSendAndWriteToRecord,
                _GetPreSendParams(appOrigin),
                () => _OnRemoveSelfBookLink(appOrigin),
                appOrigin,
                chainWebAppService,
                obsCanWriteToRecord,
                uriOpenerService,
                selfBookConfigurationService), true);
            
            // Watches a single feature flag in the app settings; each time the filtered flag comes
            // through true, the free-limits dialog is shown and the panel's close callback runs
            // after it.
            var settingsObs = settingsService.GetObservableAppSettings()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Select(x => x.IsFeatureEnabled(FeatureName.ShowMessageDestructionWarning))
                .DistinctUntilChangedSafe()
                .Subscribe(showLimitExceededError =>
                {
                    if (showLimitExceededError)
                    {
                        // A missing fnClose is replaced by an empty action, so the dialog can
                        // still be shown when the host supplied no close handler.
                        _ShowFreeLimitExceededDialog(fnClose ?? (() => { }));
                    }
                });
            
            // Groups every teardown step into one disposable so Dispose needs a single call.
            _disposable = Disposable.Create(() =>
            {
                sub0.Dispose();
                PatientInfo.Dispose();
                ContactSelector?.Dispose();
                _pathwayView.Dispose();
                sub2.Dispose();
                // IfCreatedDo disposes a lazy child only when it was built, so disposing never
                // triggers a construction just to tear it down.
                LazyHelper.IfCreatedDo(_lazyFlorey, x => x.Dispose());
                LazyHelper.IfCreatedDo(_lazyVideoConsult, x => x.Dispose());
                LazyHelper.IfCreatedDo(_lazyBookingLink, x => x.Dispose());
                trackedMessagePatientState.Dispose();
                templateSelector.Dispose();
                settingsObs.Dispose();
            });
        }

        public IMessageTemplateSelectorComposeViewModel TemplateSelector { get; }

        /// <summary>
        /// Only forwards the contact selector's channel choice to the service; the local field and
        /// PatientInfo pick up the change when the resulting state comes back through the tuple
        /// subscription.
        /// </summary>
        private void _OnDeliveryModeChange(PatientAdviceMessageDelivery delivery)
        {
            _messagePatientService.UpdateMessageDeliveryType(_sessionKey, delivery);
        }

        /// <summary>
        /// A null argument means that contact was not changed, so only the non-null values are
        /// written, and one call can update both the mobile number and the email address.
        /// </summary>
        private void _OnContactChanged(string smsNumber, string emailAddress)
        {
            if (smsNumber != null)
            {
                _messagePatientService.UpdateMobileNumber(_sessionKey, smsNumber);
            }

            if (emailAddress != null)
            {
                _messagePatientService.UpdateEmailAddress(_sessionKey, emailAddress);
            }
        }

        /// <summary>
        /// Opens self-book setup for the add-link action of the SMS pathway; every argument is
        /// captured by the constructor lambda that calls this method.
        /// </summary>
        private void _OnAddSelfBookLink(
            IDesktopSchedulerProvider schedulerProvider,
            IDialogService dialogService,
            ISelfBookConfigurationService selfBookConfigurationService,
            int? organisationId,
            Action<Action<string>> onOpenWhatIsSelfBookPage,
            Action<Action<string>> onOpenSelfBookTelephoneIntroductionPage,
            Action<Action<string>> onOpenSelfBookFaceToFaceIntroductionPage,
            Action<Action<string>> onOpenSelfBookHavingProblemsPage,
            AnalyticPropertyValue.AppOrigin appOrigin)
        {
            // Organisations on the webview configuration get only a not-supported notice in place
            // of the setup popup.
            bool isUsingNewConfiguration = selfBookConfigurationService.IsSelfBookConfigurationWebviewOrganisation(organisationId);

            // Nothing is written to the session unless the popup reports success, so a cancelled
            // setup leaves the session as it was.
            void _UpdateMessagePatient(SelfBookSetupCloseResponse result)
            {
                if (result.Succeed)
                {
                    // When the popup gives no expiry, the configured default is used, and the
                    // telephone flag is true only for the Telephone appointment type.
                    _messagePatientService.ActivateSelfBook(
                        _sessionKey,
                        result.LinkExpiryInDays ?? selfBookConfigurationService.GetLinkExpiryInDays(),
                        result.AppointmentType == PatientSelfBookRequest.SelfBookRequestType.Telephone,
                        result.ChosenSlotType,
                        result.IsSpecificClinicianPatientChoiceEnabled,
                        result.ClinicianGroupIds,
                        result.ClinicianNames,
                        result.TargetOdsCode,
                        result.TargetOdsName,
                        result.AvailabilityPeriod
                    );
                }
            }
            
            // The start event is recorded before the branch, so it is logged on both paths, tagged
            // with the configuration type.
            _selfBookTracker.TrackBookingAddStart(appOrigin, isUsingNewConfiguration);
            
            if (isUsingNewConfiguration)
            {
                _dialogService.CreateMessageDialog("Not Supported", "This feature is no longer supported, to continue upgrade Valvirel Toolbar.",
                    MessageDialogStyle.Affirmative, _ => MessageDialogResult.Canceled, new MetroDialogSettings()
                    {
                        DialogMessageFontSize = 12,
                        AffirmativeButtonText = "Ok"
                    });
                
                return;
            }
            
            // The modal dialog factory gets its close handle through customDialog, which the
            // confirm handler needs in order to close the popup itself.
            dialogService.CreateAndShowModalDialog<SelfBookSetupPopupViewModel>("Adding Self-Book link",
                customDialog =>
                {
                    void HandleClickedConfirm(SelfBookSetupCloseResponse? result)
                    {
                        // The dialog is closed before the session is updated. No response counts
                        // as a cancelled setup.
                        customDialog.Close();

                        _UpdateMessagePatient(result ?? default);
                    }

                    return new SelfBookSetupPopupViewModel(schedulerProvider, HandleClickedConfirm,
                        onOpenWhatIsSelfBookPage,
                        onOpenSelfBookTelephoneIntroductionPage,
                        onOpenSelfBookFaceToFaceIntroductionPage,
                        onOpenSelfBookHavingProblemsPage,
                        selfBookConfigurationService,
                        appOrigin);
                });
        }
        
        /// <summary>
        /// Called by the self-book sender when the booking link is removed.
        /// </summary>
        private void _OnRemoveSelfBookLink(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _selfBookTracker.TrackRemoveBookingLink(appOrigin);

            // When the user has edited the message, the service is asked to update the single
            // patient message from the self-book state; otherwise the workflow goes back to plain
            // SMS.
            if (_messagePatientService.HasMessageBeenEdited(_sessionKey))
            {
                _messagePatientService.UpdateSinglePatientMessageFromSelfBook(_sessionKey);
            }
            else
            {
                _messagePatientService.UpdateActiveWorkFlow(_sessionKey, ActiveWorkflow.SMS);
            }
        }

        /// <summary>
        /// Returns a delegate, not a snapshot, so every sender reads consent and delivery type at
        /// the moment it sends. For example, with appOrigin ClinicalSystem the second item is
        /// false; with any other origin it is true.
        /// </summary>
        private GetPreSendParams _GetPreSendParams(AnalyticPropertyValue.AppOrigin appOrigin)
        {
            return () => (_communicationConsent, appOrigin != AnalyticPropertyValue.AppOrigin.ClinicalSystem, _messageDeliveryType);
        }

        /// <summary>
        /// Derived from CodeDescriptions, so its change notification is raised by that property's
        /// setter.
        /// </summary>
        public bool ShowCodesMessage => CodeDescriptions.Any();

        public ImmutableArray<string> CodeDescriptions
        {
            get => _codeDescriptions;
            // Raises a change for ShowCodesMessage along with CodeDescriptions, keeping the banner
            // visibility bound to the list.
            private set => SetPropertyWithAction(ref _codeDescriptions, value, _ => OnPropertyChangedExplicit(nameof(ShowCodesMessage)));
        }
        
        public PatientAdviceDetailsViewModel PatientInfo { get; }

        public IContactSelectorViewModel ContactSelector
        {
            get => _contactSelector;
            private set => SetProperty(ref _contactSelector, value);
        }

        /// <summary>
        /// Used when the panel first opens: the choice is written to the service, but no tab-click
        /// analytics are recorded.
        /// </summary>
        public void SelectInitialWorkflow(ActiveWorkflow activeWorkflow)
        {
            _SelectWorkflow(activeWorkflow, isUserAction: true, isInitialSelection: true);
        }

        /// <summary>
        /// The public Select methods all count as user actions, so each writes the choice to the
        /// service before the view switches.
        /// </summary>
        public void SelectSMSAdvice()
        {
            _SelectWorkflow(ActiveWorkflow.SMS, isUserAction: true);
        }

        public void SelectSendBookingLink()
        {
            _SelectWorkflow(ActiveWorkflow.SelfBook, isUserAction: true);
        }

        public void SelectFlorey()
        {
            _SelectWorkflow(ActiveWorkflow.Florey, isUserAction: true);
        }

        public void SelectVideoConsult()
        {
            _SelectWorkflow(ActiveWorkflow.VideoConsult, isUserAction: true);
        }

        /// <summary>
        /// Reading this property creates the lazy sender for Florey, video consult or self-book on
        /// first access; the default branch throws for any workflow that has no sender.
        /// </summary>
        public IPatientSenderViewModel PatientSenderViewModel
        {
            get
            {
                switch (_messagePatientType)
                {
                    case ActiveWorkflow.SMS:
                        return _pathwayView;
                    case ActiveWorkflow.Florey:
                        return _lazyFlorey.Value;
                    case ActiveWorkflow.VideoConsult:
                        return _lazyVideoConsult.Value;
                    case ActiveWorkflow.SelfBook:
                        return _lazyBookingLink.Value;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The template browser is shown for SMS, Florey and self-book, and hidden only for video
        /// consult.
        /// </summary>
        public bool ShowTemplateBrowser
        {
            get
            {
                switch (_messagePatientType)
                {
                    case ActiveWorkflow.SMS:
                    case ActiveWorkflow.Florey:
                    case ActiveWorkflow.SelfBook:
                        return true;
                    case ActiveWorkflow.VideoConsult:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Delegates to the detector passed in through the service provider, for analytics callers.
        /// </summary>
        public PrincipalSystemProcessInfo DetectPrincipalSystemProcessForAnalytics()
        {
            return _principalSystemProcessDetector.DetectInfoForAnalytics();
        }

        /// <summary>
        /// The matching template is highlighted in the selector first; it is then applied using the
        /// last out-of-hours result, which is null if no state has arrived yet.
        /// </summary>
        public void ApplyTemplate(MessageTemplate template)
        {
            TemplateSelector.SelectItemMatching(x => x.Id == template.Id);
            _messagePatientService.ApplyPatientMessageTemplate(_sessionKey, template, _outOfHoursDelayResult);
        }

        /// <summary>
        /// fnClose runs only after the awaited dialog completes, so the panel stays open until the
        /// user closes the dialog.
        /// </summary>
        private async Task _ShowFreeLimitExceededDialog(Action fnClose)
        {
            await _dialogService.CreateCustomDialog<bool, FreeLimitsExceededViewModel>("Free limits exceeded", x => new FreeLimitsExceededViewModel(x));
            fnClose(); 
        }
        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// User actions write to the service even when the type is unchanged. When a user switch
        /// comes back as a state update, the field already matches, so whichever call changes the
        /// field first raises the notifications and records analytics. For example, clicking Florey
        /// while on SMS writes Florey, switches the view and records one Florey tab click.
        /// </summary>
        private void _SelectWorkflow(ActiveWorkflow type, bool isUserAction, bool isInitialSelection = false)
        {
            if (isUserAction)
            {
                _messagePatientService.UpdateActiveWorkFlow(_sessionKey, type);
            }

            if (_messagePatientType == type) return;
            // An Unknown workflow from the state is ignored, so the current view stays in place.
            if (type == ActiveWorkflow.Unknown) return;

            // Self-book is not offered over email, so choosing it moves delivery to SMS both
            // locally and in the session.
            if (type == ActiveWorkflow.SelfBook)
            {
                _messageDeliveryType = PatientAdviceMessageDelivery.Sms;
                _messagePatientService.UpdateMessageDeliveryType(_sessionKey, PatientAdviceMessageDelivery.Sms);
            }

            _messagePatientType = type;

            // The field must be set before this call, because the notified bindings read
            // PatientSenderViewModel and ShowTemplateBrowser from it.
            _HandleUpdateActiveWorkflow();

            // Initial selection skips analytics, so only switches made after the panel opens are
            // recorded as tab clicks.
            if (isInitialSelection) return;

            switch (type)
            {
                // Self-book records its analytics through _selfBookTracker in the add and remove
                // handlers, not here.
                case ActiveWorkflow.SelfBook: 
                    break;
                case ActiveWorkflow.SMS:
                    _smsTracker.TrackSmsAdviceTabClicked();
                    break;
                case ActiveWorkflow.Florey:
                    _floreyTracker.TrackFloreyUITabClicked();
                    break;
                case ActiveWorkflow.VideoConsult:
                    _videoConsultTracker.TrackVideoConsultUITabClicked();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Notifies bindings so the view picks up the new sender and template-browser visibility,
        /// then sends the current delivery type to PatientInfo.
        /// </summary>
        private void _HandleUpdateActiveWorkflow()
        {
            OnPropertyChangedExplicit(nameof(PatientSenderViewModel));
            OnPropertyChangedExplicit(nameof(ShowTemplateBrowser));
            _HandleUpdateDeliveryMethod();
        }

        /// <summary>
        /// Passes the cached delivery type, which may still be null before the first state arrives.
        /// </summary>
        private void _HandleUpdateDeliveryMethod()
        {
            PatientInfo.UpdateDeliveryMethod(_messageDeliveryType);
        }
    }
}
