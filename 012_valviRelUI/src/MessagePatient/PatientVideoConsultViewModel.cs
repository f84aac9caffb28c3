/*
 * Presents the video-consultation message editor for a patient session: the clinician's mobile
 * number, editable body and sign-off, generated header, links and footer, a smartphone/desktop
 * choice, character-count feedback and a send bar. Every displayed value is fed by separate
 * subscriptions to the message-patient state stream, and every edit is pushed back through the
 * message-patient service keyed by the session key. The view model never keeps its own copy of the
 * message as truth: it writes to the service and then redraws from the state the stream next
 * emits. Sending goes through the base class, which calls back into _Send and
 * _MessageContainsProfaneLanguage. Dispose must be called to release the typing updaters, the
 * subscriptions and the send bar.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;

using valviRel.UI.PatientServices;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared.Attachments;
using System.Windows.Media;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// Specialises the base sender for video consultations by supplying the send call, the
    /// profanity check and the mapping from state to advice button statuses.
    /// </summary>
    public class PatientVideoConsultViewModel : PatientSenderViewModel, IPatientVideoConsultViewModel
    {
        /// <summary>
        /// Created once per view model from the video attachment factory and never replaced.
        /// </summary>
        public AttachmentViewModel AttachmentLink { get; } = AttachmentViewModel.CreateVideoAttachment();
        /// <summary>
        /// Passed to the service on every send, alongside the session key.
        /// </summary>
        private readonly TicketIdentity _ticketIdentity;
        private readonly TextBoxTypingUpdater _textBoxTypingUpdater;
        private readonly TextBoxTypingUpdater _textBoxSignoffTypingUpdater;
        
        // disposed
        private readonly IDisposable _disposable;

        private string _textMessageLetterInfoShort;
        private string _textMessageTail;
        private string _textMessageGeneratedLinks;
        private string _textMessageGeneratedHeader;
        private string _textMessageGeneratedEmailFooter;
        private string _textMessageBody;
        private string _textMessageSignoff;
        private string _textMessageLetterInfoExtended;
        /// <summary>
        /// Set by either typing updater's commit callback and reported in analytics when the
        /// message is sent.
        /// </summary>
        private bool _didEditMessage = false;
        private Brush _textMessageLetterInfoBrush;
        /// <summary>
        /// The two flags start as smartphone true and desktop false, and are overwritten from each
        /// state emission.
        /// </summary>
        private bool _useDesktop;
        private bool _useSmartphone = true;

        public PatientVideoConsultViewModel(
            IDesktopSchedulerProvider schedulerProvider, 
            ISettingsService settingsService, 
            IMessagePatientService messagePatientService, 
            IDialogService dialogService, 
            IUriOpenerService uriOpenerService, 
            PatientSessionKey sessionKey, 
            TicketIdentity ticketIdentity, 
            Func<IObservable<MessagePatientState>> fnGetObservableMessagePatientState, 
            CompleteWorkflowDelegate completeWithSendAndWriteToRecord, 
            GetPreSendParams fnGetPreSendParams,
            IObservable<bool> obsCanWriteToRecord,
            ISelfBookConfigurationService selfBookConfigurationService)
            : base(messagePatientService, dialogService, completeWithSendAndWriteToRecord, sessionKey, fnGetPreSendParams, AnalyticPropertyValue.AppOrigin.Pearl, obsCanWriteToRecord, schedulerProvider)
        {
            _ticketIdentity = ticketIdentity;

            // The mobile number shown here comes from the state stream; the clinician's edits go
            // back to the service through the callback below.
            ClinicianInfo = new PatientAdviceDetailsViewModel(
                schedulerProvider,
                "Your mobile number",
                fnGetObservableMessagePatientState().Select(x => x.VideoConsultState.ClinicianMobileNumber),
                () =>
                {
                    // Reads ClinicianInfo from inside its own constructor arguments, which works
                    // only because this callback runs after construction has finished and the
                    // property has been assigned.
                    messagePatientService.UpdateVideoConsultClinicianMobileNumber(sessionKey, this.ClinicianInfo.MobileNumber);
                },
                "Please enter your mobile number",
                true,
                infoLinkVisible: true,
                "Did you know you can conduct video consultations using your desktop computer?\n\nAfter the message has been sent, you'll see it appear in the patient's SMS history.\nThen just click the web link and it will open in your default web browser\n(we recommend Google Chrome, it is not supported in Internet Explorer).\n\nYou'll need a working webcam and microphone.",
                () =>
                {
                    uriOpenerService.OpenVideoConsultViaDesktopSupportPage();
                })
            {FirstNameVisible = false};

            // The updater receives the body from the state stream and has two callbacks: one
            // commits text to the service, the other shows text without calling the
            // TextMessageBody setter, so showing it doesn't start another update.
            _textBoxTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableMessagePatientState().Select(x => x.VideoConsultState.MessageBody),
                msg =>
                {
                    messagePatientService.UpdateVideoConsultTextMessageBody(_sessionKey, msg);
                    _didEditMessage = true;
                },
                msg => SetPropertyExplicit(ref _textMessageBody, msg, nameof(TextMessageBody)));

            // Same arrangement as the body updater, for the sign-off text.
            _textBoxSignoffTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableMessagePatientState().Select(x => x.VideoConsultState.MessageSignoff),
                msg =>
                {
                    messagePatientService.UpdateVideoConsultTextMessageSignoff(_sessionKey, msg);
                    _didEditMessage = true;
                },
                msg => SetPropertyExplicit(ref _textMessageSignoff, msg, nameof(TextMessageSignoff)));

            // Each call to fnGetObservableMessagePatientState yields its own stream; this
            // subscription moves to the dispatcher before it touches bound properties.
            IDisposable sub1 = fnGetObservableMessagePatientState()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(state =>
                    {
                        var v = state.VideoConsultState;

                        TextMessageTail = v.MessageTail;
                        // Generated parts go through WithContentOrNull before they are bound.
                        TextMessageGeneratedLinks = v.MessageGeneratedLinks.WithContentOrNull();
                        TextMessageGeneratedHeader = v.MessageGeneratedHeader.WithContentOrNull();
                        TextMessageGeneratedVideoFooter = v.MessageGeneratedVideoFooter.WithContentOrNull();

                        // Writes the backing fields directly rather than using SmartPhoneChecked
                        // and DesktopChecked, whose setters would send the choice back to the
                        // service. If IsDesktopConsultation is true, smartphone becomes false and
                        // desktop becomes true.
                        SetPropertyExplicit(ref _useSmartphone, !v.IsDesktopConsultation);
                        SetPropertyExplicit(ref _useDesktop, v.IsDesktopConsultation);

                        var v2 = v.Validations;
                        // A null short count becomes an empty string; the extended count is
                        // assigned as it arrives.
                        TextMessageLetterInfoShort = v2.CharacterCountDisplayShort ?? string.Empty;
                        TextMessageLetterInfoBrush = _GetTextMessageLetterInfoBrush(v2.Validations);
                        TextMessageLetterInfoExtended = v2.CharacterCountDisplayExtended;
                    });

            // The send bar shares the same state stream, send command and button-status function
            // as this view model.
            var sendBarViewModel = new SendBarViewModel(
                schedulerProvider,
                settingsService,
                messagePatientService,
                dialogService,
                sessionKey,
                fnGetObservableMessagePatientState,
                SendMessage,
                _fnWarnOnInvocation,
                _fnSendMessage,
                _GetButtonStatus,
                obsCanWriteToRecord,
                selfBookConfigurationService);
            SendBar = sendBarViewModel;

            // Button statuses are computed before ObserveOn and applied to SendMessage on the
            // dispatcher.
            var sub2 = fnGetObservableMessagePatientState()
                .Select(_GetButtonStatus)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(buttonStatus =>
                {
                    SendMessage.SetAdviceStatusProperties(buttonStatus);
                });

            // Disposes the typing updaters, then the subscriptions, then the send bar; none of
            // them are released until Dispose is called.
            _disposable = Disposable.Create(() =>
            {
                _textBoxTypingUpdater.Dispose();
                _textBoxSignoffTypingUpdater.Dispose();
                sub1.Dispose();
                sub2.Dispose();
                sendBarViewModel.Dispose();
            });

            OpenWhatIsFragmentPage = new RelayCommand(() => uriOpenerService.OpenWhatsAFragmentSupportPage());
        }

        /// <summary>
        /// Records whether either typing updater committed an edit, then leaves the send itself to
        /// the service for this session and ticket.
        /// </summary>
        protected override System.Threading.Tasks.Task<Result> _Send()
        {
            // track analytics
            DesktopAnalytics.Tracker.VideoConsult().TrackEditedMessageBody(this._didEditMessage);
            return _messagePatientService.SendVideoConsultMessage(_sessionKey, _ticketIdentity);
        }

        /// <summary>
        /// Checking for profane language is left to the service, which looks at the message already
        /// stored for this session.
        /// </summary>
        protected override bool _MessageContainsProfaneLanguage()
        {
            return _messagePatientService.DoesVideoConsultMessageContainProfaneLanguage(_sessionKey);
        }

        public PatientAdviceDetailsViewModel ClinicianInfo { get; }

        public string TextMessageBody
        {
            get => _textMessageBody;
            // Only a value the user types goes to the typing updater; text from the state stream
            // arrives through the updater's display callback and skips this setter.
            set => SetPropertyWithAction(ref _textMessageBody, value, _textBoxTypingUpdater.UpdateText);
        }

        public string TextMessageSignoff
        {
            get => _textMessageSignoff;
            set => SetPropertyWithAction(ref _textMessageSignoff, value, _textBoxSignoffTypingUpdater.UpdateText);
        }

        public string TextMessageLetterInfoShort
        {
            get => _textMessageLetterInfoShort;
            private set => SetProperty(ref _textMessageLetterInfoShort, value);
        }

        public Brush TextMessageLetterInfoBrush
        {
            get => _textMessageLetterInfoBrush;
            private set => SetProperty(ref _textMessageLetterInfoBrush, value);
        }

        public ICommand OpenWhatIsFragmentPage { get; set; }

        public string TextMessageTail
        {
            get => _textMessageTail;
            private set => SetProperty(ref _textMessageTail, value);
        }

        public string TextMessageGeneratedLinks
        {
            get => _textMessageGeneratedLinks;
            private set => SetProperty(ref _textMessageGeneratedLinks, value);
        }

        public string TextMessageLetterInfoExtended
        {
            get => _textMessageLetterInfoExtended;
            private set => SetProperty(ref _textMessageLetterInfoExtended, value);
        }

        public string TextMessageGeneratedHeader
        {
            get => _textMessageGeneratedHeader;
            private set => SetProperty(ref _textMessageGeneratedHeader, value);
        }

        /// <summary>
        /// Reads and writes the _textMessageGeneratedEmailFooter field.
        /// </summary>
        public string TextMessageGeneratedVideoFooter
        {
            get => _textMessageGeneratedEmailFooter;
            private set => SetProperty(ref _textMessageGeneratedEmailFooter, value);
        }

        public bool SmartPhoneChecked
        {
            get => _useSmartphone;
            // The service stores whether the consultation is on the desktop, so this setter sends
            // the opposite of its value: checking smartphone (true) sends false.
            set => SetPropertyWithAction(ref _useSmartphone, value, v => _messagePatientService.UpdateVideoConsultIsDesktopConsultation(_sessionKey, !v));
        }

        public bool DesktopChecked
        {
            get => _useDesktop;
            // Sends its value unchanged; the next state emission then sets both flags, which keeps
            // the two options opposite to each other.
            set => SetPropertyWithAction(ref _useDesktop, value, v => _messagePatientService.UpdateVideoConsultIsDesktopConsultation(_sessionKey, v));
        }

        public override ISendBarViewModel SendBar { get; }

        /// <summary>
        /// Releases everything gathered in _disposable in the constructor.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }

        /// <summary>
        /// Reads the button status, validations and communication consent from the video
        /// consultation state and leaves the mapping to the base class; the send bar uses this
        /// function too.
        /// </summary>
        private ImmutableArray<AdviceButtonStatus> _GetButtonStatus(MessagePatientState state)
        {
            return _MapValidationsToButtonStatuses(
                state.VideoConsultState.ButtonStatus,
                state.VideoConsultState.Validations,
                state.VideoConsultState.CommunicationConsent);
        }
    }
}
