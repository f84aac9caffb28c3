/*
 * Runs the patient message compose screen. The constructor builds a template selector, an assignee
 * selector and a send bar. It then subscribes to the patient state combined with the ticket stream
 * and keeps a list of scheduled-message editors in step with that state. When the ordered message
 * ids change, the editors and their attachment subscriptions are rebuilt; otherwise the existing
 * editors are updated in place. The contact method list is built once, from the first emission.
 * Button statuses come from state validations, contact checks and consent, and Dispose releases
 * everything the constructor subscribed to or created.
 */
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.UI.MessagePatient.Compose;
using Valvirel.Library.Extensions.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public class PatientMessagesViewModel : PatientSenderViewModel, IPatientMessagesViewModel
    {
        private readonly TicketIdentity _ticketIdentity;
        private readonly Action _fnTrackClickedSendSms;
        private readonly ILocalPersistence _localPersistence;
        private readonly ISettingsService _settingsService;
        private readonly IDisposable _disposable;
        /// <summary>
        /// Starts empty, so a first state that also has no messages compares equal in the id check
        /// and takes the in-place update path, which then has nothing to update.
        /// </summary>
        private ImmutableArray<IScheduledMessageEditorViewModel> _scheduledMessages = ImmutableArray.Create<IScheduledMessageEditorViewModel>();
        /// <summary>
        /// Refreshed on every combined state emission and read lazily by the template-apply lambda,
        /// so applying a template uses the most recent value, or null before the first emission.
        /// </summary>
        private OutOfHoursDelayResult _outOfHoursDelayResult;
        /// <summary>
        /// Written directly on the first emission to skip the setter's analytics and service
        /// update; user changes go through SelectedContactMethod.
        /// </summary>
        private ContactMethodListItem _selectedContactMethod;

        private ImmutableArray<string> _codeDescriptions = ImmutableArray.Create<string>();
        private IAdviceMessageViewModel _quickReplyAdviceMessage;
        private bool _showSingleMessage;
        /// <summary>
        /// Built only once, from the first combined emission.
        /// </summary>
        private ImmutableArray<ContactMethodListItem> _allContactMethods = ImmutableArray.Create<ContactMethodListItem>();

        public PatientMessagesViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            ISettingsService settingsService,
            ILocalPersistence localPersistence,
            PatientSessionKey sessionKey,
            TicketIdentity ticketIdentity,
            ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            IClinicalSystemService clinicalSystemService,
            IAttachmentService attachmentService,
            IChainWebAppService chainWebAppService,
            Func<IObservable<MessagePatientState>> fnGetObsPatientState,
            Func<IObservable<Assignee>, Action<Assignee>, PatientThread.PatientThreadViewModel.AssigneeType, string, ISelectAssigneeViewModel> fnCreateAssigneeViewModel,
            IObservable<PatientThreadTicket> obsTicket,
            Action<AnalyticPropertyValue.AppOrigin> onAddSelfBookLink,
            ISelfBookConfigurationService selfBookConfigurationService,
            CompleteWorkflowDelegate completeWithSendAndWriteToRecord,
            GetPreSendParams fnGetPreSendParams,
            AnalyticPropertyValue.AppOrigin appOrigin,
            Action fnTrackClickedSendSms,
            IObservable<bool> obsCanWriteToRecord,
            Action fnSendTyping) :
            base(messagePatientService, dialogService, completeWithSendAndWriteToRecord, sessionKey, fnGetPreSendParams, appOrigin, obsCanWriteToRecord, schedulerProvider)
        {
            _settingsService = settingsService;
            _ticketIdentity = ticketIdentity;
            _fnTrackClickedSendSms = fnTrackClickedSendSms;
            _localPersistence = localPersistence;

            // The template list is filtered through _GetMessageTemplates using _isQuickReply, and
            // the apply callback closes over _outOfHoursDelayResult as a field, not a copied
            // value.
            var templateSelectorViewModel = new MessageTemplateSelectorViewModel(
                    schedulerProvider,
                    messagePatientService.GetObservableMessagePatientTemplates().Select(messageTemplates => _GetMessageTemplates(_isQuickReply, false, messageTemplates)),
                    pt => messagePatientService.ApplyPatientMessageTemplate(sessionKey, pt, _outOfHoursDelayResult),
                    fnGetObsPatientState(),
                    () => _OpenManageTemplates(chainWebAppService)
                    );
            // The same selector instance is exposed through exactly one of the two properties,
            // depending on _isQuickReply; the other stays null.
            TemplateSelector = _isQuickReply ? null : templateSelectorViewModel;
            QuickReplyTemplateSelector = _isQuickReply ? templateSelectorViewModel : null;

            AddMessage = new RelayCommand(() => _messagePatientService.AddMessage(sessionKey));

            var assigneeViewModel = _CreateSelectAssigneeViewModel(fnGetObsPatientState, fnCreateAssigneeViewModel);
            AssignTo = assigneeViewModel;

            // This captured local is reassigned inside the subscription below, and the dispose
            // lambda reads the same variable, so disposal always releases the latest set of
            // editors and attachment subscriptions.
            IDisposable messagesDisposable = Disposable.Empty;

            var sendBarViewModel = new SendBarViewModel(
                schedulerProvider,
                settingsService,
                messagePatientService,
                dialogService,
                sessionKey,
                fnGetObsPatientState,
                this.SendMessage,
                onAddSelfBookLink,
                _fnSendMessage,
                state => _GetSendBarButtonStatus(state),
                obsCanWriteToRecord,
                selfBookConfigurationService
                );
            SendBar = sendBarViewModel;

            var attachmentsFromProvider = new AttachmentsFromProvider(attachmentService, schedulerProvider, sessionKey.PatientIdentity);

            // CombineLatest waits until both state and ticket have emitted. After that, any change
            // in either re-runs the handler with the latest pair, and SelectWithIndex numbers each
            // pair so the first one can be recognised.
            var sub1 = fnGetObsPatientState().CombineLatest(obsTicket, (state, patientThreadTicket) => new { state, patientThreadTicket })
                .SelectWithIndex()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(dataIndex =>
                {
                    var state = dataIndex.Item.state;
                    var patientThreadTicket = dataIndex.Item.patientThreadTicket;

                    var messageState = state.MessagesState;

                    CodeDescriptions = messageState.CodeDescriptions;
                    _outOfHoursDelayResult = messageState.OutOfHoursDelayResult;

                    // Zero or one scheduled message shows the single-message layout: lengths 0 and
                    // 1 give true, 2 or more give false.
                    ShowSingleMessage = messageState.ScheduledMessages.Length == 1 || messageState.ScheduledMessages.Length == 0;

                    var messageTail = messageState.MessageTail;

                    // Compares the ids of the current editors' input messages with the new state's
                    // messages, in order. Existing [a,b] against new [a,b] updates in place, while
                    // new [a,c] or [b,a] rebuilds every editor.
                    if (!ScheduledMessages.Select(x => x.InputMessage).SequenceEqualByField(messageState.ScheduledMessages, x => x.Id))
                    {
                        // Each editor gets a stream that picks its own message out of later states
                        // by Id and drops states where that message is gone. It also gets its own
                        // assignee selector and can be removed only when more than one message
                        // exists.
                        ScheduledMessages = messageState.ScheduledMessages.ToImmutableArray(sm => _CreateScheduledMessageEditorViewModel(
                                sessionKey,
                                schedulerProvider,
                                settingsService,
                                systemCalls,
                                uriOpenerService,
                                attachmentService,
                                clinicalSystemService,
                                chainWebAppService,
                                () =>
                                    fnGetObsPatientState()
                                    .Select(x => x.MessagesState.ScheduledMessages.FirstOrDefault(a => a.Id == sm.Id))
                                    .WhereNotNull(),
                                fnGetObsPatientState,
                                sm,
                                attachmentsFromProvider,
                                messageState.ScheduledMessages.Length > 1,
                                messageState.ScheduledMessages.Length,
                                _CreateSelectAssigneeViewModel(fnGetObsPatientState, fnCreateAssigneeViewModel),
                                onAddSelfBookLink: () => onAddSelfBookLink(AnalyticPropertyValue.AppOrigin.ChainMessageQuickReply),
                                selfBookConfigurationService,
                                onTyping: fnSendTyping
                            ));

                        // The quick-reply view binds to the advice message of the first editor in
                        // the new set.
                        QuickReplyAdviceMessage = ScheduledMessages.First().AdviceMessage;

                        // The previous editors and their attachment subscriptions are released
                        // before the new set replaces them.
                        messagesDisposable.Dispose();

                        // Each editor is gathered together with its attachment-validation
                        // subscription, so disposing the combined result ends both.
                        messagesDisposable = ScheduledMessages
                            .SelectMany(x => new[] { x.AdviceMessage.AttachmentValidationObservable.Subscribe(valid => _OnAttachmentValidationChanged(valid, x.InputMessage.Id)), x })
                            .Combine();
                    }
                    else
                    {
                        // Zip pairs editors and messages by position, which lines up because the
                        // id check just confirmed the same ids in the same order. Each editor also
                        // receives the shared message tail.
                        ScheduledMessages
                            .Zip(messageState.ScheduledMessages, (existing, updated) => (existing, updated))
                            .ForEach(d => d.existing.Update(d.updated, messageTail));
                    }

                    // The send bar is handed the current editors after every emission, rebuilt or
                    // not.
                    SendBar.ScheduledMessages = ScheduledMessages;

                    PatientThreadTicket = patientThreadTicket;

                    // Only the first combined emission builds the contact list. Later changes to
                    // the SMS number, email or ticket items do not rebuild it.
                    if (dataIndex.Index == 0)
                    {
                        // A missing ticket yields an empty item list rather than null.
                        var consentCodeFromItems = patientThreadTicket?.GetContactMethodFromItems() ?? ImmutableArray.Create<PatientThreadTicket.ContactItem>();
                        var contactMethodListItems = PatientSenderViewModel._BuildContactList(state.SMSNumber, state.EmailAddress, true, consentCodeFromItems);

                        AllContactMethods = contactMethodListItems;

                        _selectedContactMethod = contactMethodListItems.FirstOrDefault();

                        // In quick reply the service layer must be told about the default choice
                        // here, because the field assignment above bypasses the setter that
                        // normally does this.
                        if (_selectedContactMethod != null && _isQuickReply)
                        {
                            _UpdateServiceLayerContactDetails(_selectedContactMethod);
                        }

                        // Raised by hand because the backing field was assigned directly.
                        OnPropertyChangedExplicit(nameof(SelectedContactMethod));
                    }
                });

            // Recomputes the advice button statuses for every state change, using the quick-reply
            // rules when _isQuickReply is set.
            var sub2 = fnGetObsPatientState().ObserveOn(schedulerProvider.Dispatcher).Subscribe(state => SendMessage.SetAdviceStatusProperties(_GetButtonStatus(state, _isQuickReply)));
            
            // Joins the non-null validation failure messages with newlines and passes only changes
            // on, so the same disabled reason is tracked once in a row and empty text is never
            // tracked.
            var sub3 = Observable.Select<MessagePatientState, string>(fnGetObsPatientState(), (state) =>
            {
                return state
                    .MessagesState.Validations.Failures.Select(x => x.Message)
                    .WhereNotNull()
                    .ToJoinedWithNewline();
            }).DistinctUntilChangedSafe()
            .Subscribe(reasonForError =>
            {
                if (reasonForError.IsNullOrEmpty() == false)
                {
                    _composeTracker.TrackSendButtonDisabled(reasonForError);
                }
            });

            // Disposes the template selector, the three subscriptions, the send bar and then the
            // current editor set.
            _disposable = Disposable.Create(() =>
            {
                templateSelectorViewModel.Dispose();
                sub1.Dispose();
                sub2.Dispose();
                sub3.Dispose();
                sendBarViewModel.Dispose();
                messagesDisposable.Dispose();
            });
        }

        /// <summary>
        /// Turns attachment validation for one message into service calls. A workflow in progress
        /// marks that message's document upload as in progress; anything else marks it finished.
        /// </summary>
        private void _OnAttachmentValidationChanged(AttachmentValidationNotification attachmentValidationNotification, string messageId)
        {
            if (attachmentValidationNotification.HasWorkflowInProgress)
            {
                _messagePatientService.MarkDocumentUploadInProgress(_sessionKey, messageId);
            }
            else
            {
                _messagePatientService.MarkDocumentUploadFinished(_sessionKey, messageId);
            }
        }

        public override ISendBarViewModel SendBar { get; }

        /// <summary>
        /// True when any editor holds a successful attachment that is a file.
        /// </summary>
        protected override bool _AreDocumentsAttached()
            => ScheduledMessages.Any(x => x.AdviceMessage.AttachFile.SuccessfulAttachments.Any(a => a.IsFile));

        /// <summary>
        /// True when any editor's attachment area reports errors.
        /// </summary>
        protected override bool _AreDocumentsInErrorStateAttached()
            => ScheduledMessages.Any(x => x.AdviceMessage.AttachFile.HasAttachmentErrors);

        protected override bool _MessageContainsProfaneLanguage()
            => _messagePatientService.DoMessagesContainProfaneLanguage(_sessionKey);

        public MessageTemplateSelectorViewModel TemplateSelector { get; }
        public MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }

        public IAdviceMessageViewModel QuickReplyAdviceMessage
        {
            get { return _quickReplyAdviceMessage; }
            private set
            {
                SetProperty(ref _quickReplyAdviceMessage, value);
            }
        }

        /// <summary>
        /// The selector is shown only when there is more than one contact method to choose from.
        /// </summary>
        public bool ShowContactMethodSelector => AllContactMethods.Length > 1;

        public ImmutableArray<ContactMethodListItem> AllContactMethods
        {
            get { return _allContactMethods; }
            private set
            {
                SetProperty(ref _allContactMethods, value);
            }
        }

        public ContactMethodListItem SelectedContactMethod
        {
            get { return _selectedContactMethod; }
            set
            {
                // On a change, the action records the chosen type and source for analytics and
                // then pushes the contact details to the service layer.
                SetPropertyWithAction(ref _selectedContactMethod, value, val =>
                {
                    _composeTracker.TrackSelectedContactOption(val.Type.GetAnalyticsName(), AnalyticPropertyValue.AppOrigin.ChainMessageQuickReply);

                    _smsTracker.TrackSelectedContactMethod(val.Type.ToString(), val.Source.ToString());
                    _UpdateServiceLayerContactDetails(val);
                });
            }
        }

        public ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages
        {
            get { return _scheduledMessages; }
            private set
            {
                SetProperty(ref _scheduledMessages, value);
            }
        }

        public ISelectAssigneeViewModel AssignTo { get; }


        public ICommand AddMessage { get; }

        public bool ShowSingleMessage
        {
            get
            {
                return _showSingleMessage;
            }
            private set { SetProperty(ref _showSingleMessage, value); }
        }

        /// <summary>
        /// Depends on CodeDescriptions, whose setter raises the change notification for this
        /// property.
        /// </summary>
        public bool ShowCodesMessage => CodeDescriptions.Any();

        public ImmutableArray<string> CodeDescriptions
        {
            get { return _codeDescriptions; }
            private set { SetPropertyWithAction(ref _codeDescriptions, value, _ => OnPropertyChangedExplicit(nameof(ShowCodesMessage))); }
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        protected override async Task<Result> _Send()
        {
            // Records whether any editor's body was edited, then turns off attachment preview and
            // removal on every editor before the send is awaited; nothing here turns them back on.
            _smsTracker.TrackEditedMessageBody(ScheduledMessages.Any(x => x.AdviceMessage.EditedMessageBody()));
            ScheduledMessages.ForEach(x => x.AdviceMessage.AttachFile.SetIsPreviewEnabled(isPreviewEnabled: false));
            ScheduledMessages.ForEach(x => x.AdviceMessage.AttachFile.SetIsRemoveEnabled(isRemoveEnabled: false));

            // Sends all scheduled messages for the session together with the ticket identity, app
            // origin and the latest ticket received from the stream.
            return await _messagePatientService.SendMessages(_sessionKey, _ticketIdentity, _appOrigin, PatientThreadTicket);
        }

        protected override void _TrackActionTimer()
        {
            // Only quick reply invokes the send-click tracker.
            if (_isQuickReply)
            {
                _fnTrackClickedSendSms();
            }
        }

        /// <summary>
        /// Each call creates a fresh selector. It is fed from the state's Assignee and writes picks
        /// back through UpdateMessagesAssignee for this session; it is used once for AssignTo and
        /// once per editor on every rebuild.
        /// </summary>
        private ISelectAssigneeViewModel _CreateSelectAssigneeViewModel(Func<IObservable<MessagePatientState>> fnGetObsPatientState, Func<IObservable<Assignee>, Action<Assignee>, PatientThread.PatientThreadViewModel.AssigneeType, string, ISelectAssigneeViewModel> fnCreateAssigneeViewModel)
            => fnCreateAssigneeViewModel(
                fnGetObsPatientState().Select(x => x.MessagesState.Assignee),
                assignee => _messagePatientService.UpdateMessagesAssignee(_sessionKey, assignee),
                PatientThread.PatientThreadViewModel.AssigneeType.PatientResponse,
                ""
                );

        /// <summary>
        /// Builds an advice message view model for one message, passing the current local time and
        /// the _isQuickReply flag, then wraps it in an editor that knows whether it can be removed
        /// and the total message count.
        /// </summary>
        private IScheduledMessageEditorViewModel _CreateScheduledMessageEditorViewModel(
            PatientSessionKey sessionKey,
            IDesktopSchedulerProvider schedulerProvider,
            ISettingsService settingsService,
            ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            IAttachmentService attachmentService,
            IClinicalSystemService clinicalSystemService,
            IChainWebAppService chainWebAppService,
            Func<IObservable<AdviceMessage>> fnGetObservableAdviceMessageState,
            Func<IObservable<MessagePatientState>> fnGetObsPatientState,
            AdviceMessage message,
            AttachmentsFromProvider attachmentsFromProvider,
            bool canRemove,
            int totalMessages,
            ISelectAssigneeViewModel selectAssigneeViewModel,
            Action onAddSelfBookLink,
            ISelfBookConfigurationService selfBookConfigurationService,
            Action onTyping
            )
        {
            var adviceMessage = new AdviceMessageViewModel(
                schedulerProvider,
                _messagePatientService,
                _dialogService,
                systemCalls,
                uriOpenerService,
                settingsService,
                clinicalSystemService,
                attachmentService,
                chainWebAppService,
                sessionKey,
                message,
                attachmentsFromProvider,
                fnGetObservableAdviceMessageState,
                fnGetObsPatientState,
                DateTime.Now,
                selectAssigneeViewModel,
                isQuickReply: _isQuickReply,
                onAddSelfBookLink,
                selfBookConfigurationService,
                onTyping);

            return new ScheduledMessageEditorViewModel(
                schedulerProvider,
                fnGetObsPatientState,
                _messagePatientService,
                sessionKey,
                message,
                adviceMessage,
                canRemove,
                totalMessages
                );
        }

        /// <summary>
        /// Adds one error status per validation, using empty text when a validation is null. It
        /// then checks the contact status: in quick reply, a selected method whose source is not
        /// the medical record yields a visible status with no text, while none selected or a record
        /// source yields the add-contact error. The non-quick-reply path adds an error with empty
        /// text. A valid contact status goes through the consent code check instead, and Distinct
        /// collapses equal statuses.
        /// </summary>
        private ImmutableArray<AdviceButtonStatus> _GetButtonStatus(MessagePatientState state, bool isQuickReply)
        {
            var messagesState = state.MessagesState;
            var validations = messagesState.Validations;
            var status = messagesState.GetButtonStatus(_appOrigin);

            var result = new List<AdviceButtonStatus>();

            foreach (var validation in validations.Validations)
            {
                result.Add(AdviceButtonStatus.CreateError(validation?.Message ?? string.Empty, _appOrigin));
            }

            if (_IsInvalidContactMessage(status.StatusText))
            {
                if (isQuickReply)
                {
                    result.Add(SelectedContactMethod != null && SelectedContactMethod.Source != ContactMethodSource.MedicalRecord
                        ? AdviceButtonStatus.CreateVisible(string.Empty, AdviceButtonStatusTextType.None, true, _appOrigin)
                        : AdviceButtonStatus.CreateError("Add contact method to record", _appOrigin));
                } else
                {
                    result.Add(AdviceButtonStatus.CreateError(string.Empty, _appOrigin));
                }
            }
            else
            {
                result.Add(ConsentCodeViewModelValidity.WithConsentCode(status, state.CommunicationConsent, _appOrigin));
            }

            return result.Distinct().ToImmutableArray();
        }

        /// <summary>
        /// The send bar always uses the non-quick-reply rules, so an invalid contact gives an
        /// empty-text error there instead of the add-contact hint.
        /// </summary>
        private ImmutableArray<AdviceButtonStatus> _GetSendBarButtonStatus(MessagePatientState state)
                => _GetButtonStatus(state, isQuickReply: false);
    }
}
