using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;

using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// The self-book link sender: an editable body and sign-off around the booking link that the
    /// set-up popup added, sent through the message patient service.
    /// </summary>
    public class PatientSelfBookViewModel : PatientSenderViewModel, IPatientSelfBookViewModel
    {
        private readonly TicketIdentity _ticketIdentity;
        private readonly TextBoxTypingUpdater _textBoxTypingUpdater;
        private readonly TextBoxTypingUpdater _textBoxSignoffTypingUpdater;
        private readonly IDisposable _disposable;

        private PatientThreadTicket _patientThreadTicket;
        private string _textMessageBody;
        private string _textMessageSignoff;
        private string _textMessageTail;
        private string _textMessageGeneratedLinks;
        private Brush _textMessageLetterInfoBrush;
        private AttachmentViewModel _attachmentLink;

        public PatientSelfBookViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ISettingsService settingsService,
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            PatientSessionKey sessionKey,
            TicketIdentity ticketIdentity,
            Func<IObservable<MessagePatientState>> fnGetObservableMessagePatientState,
            IObservable<PatientThreadTicket> obsTicket,
            CompleteWorkflowDelegate completeWithSendAndWriteToRecord,
            GetPreSendParams fnGetPreSendParams,
            Action fnRemoveSelfBookLink,
            AnalyticPropertyValue.AppOrigin appOrigin,
            IChainWebAppService chainWebAppService,
            IObservable<bool> obsCanWriteToRecord,
            IUriOpenerService uriOpenerService,
            ISelfBookConfigurationService selfBookConfigurationService)
            : base(messagePatientService, dialogService, completeWithSendAndWriteToRecord, sessionKey, fnGetPreSendParams, appOrigin, obsCanWriteToRecord, schedulerProvider)
        {
            _ticketIdentity = ticketIdentity;

            _textBoxTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableMessagePatientState().Select(x => x.BookingLinkState.MessageBody),
                msg => messagePatientService.UpdateSelfBookTextMessageBody(_sessionKey, msg),
                msg => SetPropertyExplicit(ref _textMessageBody, msg, nameof(TextMessageBody)));

            _textBoxSignoffTypingUpdater = new TextBoxTypingUpdater(
                schedulerProvider,
                fnGetObservableMessagePatientState().Select(x => x.BookingLinkState.MessageSignOff),
                msg => messagePatientService.UpdateSelfBookTextMessageSignOff(_sessionKey, msg),
                msg => SetPropertyExplicit(ref _textMessageSignoff, msg, nameof(TextMessageSignoff)));

            var sub1 = fnGetObservableMessagePatientState()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(state =>
                {
                    var b = state.BookingLinkState;
                    TextMessageTail = b.MessageTail;
                    TextMessageGeneratedLinks = b.MessageGeneratedLinks.WithContentOrNull();
                    TextMessageLetterInfoBrush = _GetTextMessageLetterInfoBrush(b.Validations.Validations);
                    AttachmentLink = AttachmentViewModel.CreateAppointmentBookingAttachment(b.IsTelephone, b.SelectedSlotType,
                        $"{b.LinkExpiryInDays} DAYS", fnRemoveSelfBookLink, b.IsSpecificClinicianEnabled ?? false,
                        b.SelectedTargetOdsName, b.ClinicianNames, b.AvailabilityRestriction);
                });

            var sub2 = obsTicket.Subscribe(x => _patientThreadTicket = x);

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

            var sub3 = fnGetObservableMessagePatientState()
                .Select(_GetButtonStatus)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(buttonStatus => SendMessage.SetAdviceStatusProperties(buttonStatus));

            _disposable = Disposable.Create(() =>
            {
                _textBoxTypingUpdater.Dispose();
                _textBoxSignoffTypingUpdater.Dispose();
                sub1.Dispose();
                sub2.Dispose();
                sub3.Dispose();
                sendBarViewModel.Dispose();
            });
        }

        protected override System.Threading.Tasks.Task<Result> _Send()
        {
            return _messagePatientService.SendSelfBookMessage(_sessionKey, _ticketIdentity, _appOrigin, _patientThreadTicket);
        }

        protected override bool _MessageContainsProfaneLanguage()
        {
            return _messagePatientService.DoesSelfBookMessageContainProfaneLanguage(_sessionKey);
        }

        public string TextMessageBody
        {
            get => _textMessageBody;
            set => SetPropertyWithAction(ref _textMessageBody, value, _textBoxTypingUpdater.UpdateText);
        }

        public string TextMessageSignoff
        {
            get => _textMessageSignoff;
            set => SetPropertyWithAction(ref _textMessageSignoff, value, _textBoxSignoffTypingUpdater.UpdateText);
        }

        public Brush TextMessageLetterInfoBrush
        {
            get => _textMessageLetterInfoBrush;
            private set => SetProperty(ref _textMessageLetterInfoBrush, value);
        }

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

        public AttachmentViewModel AttachmentLink
        {
            get => _attachmentLink;
            private set => SetProperty(ref _attachmentLink, value);
        }

        public override ISendBarViewModel SendBar { get; }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        private ImmutableArray<AdviceButtonStatus> _GetButtonStatus(MessagePatientState state)
        {
            var b = state.BookingLinkState;
            return _MapValidationsToButtonStatuses(b.GetButtonStatus(_appOrigin), b.Validations, b.CommunicationConsent);
        }
    }
}
