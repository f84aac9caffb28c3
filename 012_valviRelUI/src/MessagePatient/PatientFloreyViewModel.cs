/*
 * Drives a compose panel that sends a templated questionnaire message to a patient. Each user edit
 * (body, sign-off, template, schedule dates, delay, contact method or assignee) is forwarded to
 * the message-patient service under the session key. The service's state stream then flows back
 * and refreshes the bound properties. The constructor wires two typing updaters, two template
 * selectors, the send bar and two subscriptions. The first subscription joins state with the
 * ticket stream on the dispatcher and copies FloreyState into properties, while the second maps
 * each state to send-button statuses; all of these are released through one composite disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using ReactiveUI;
using static Valvirel.Library.Extensions.Analytics.AnalyticPropertyValue;
using static valviRel.ServiceLayer.Entities.MultiMessageTemplate;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// Supplies the send call and the profanity check that the base sender workflow uses, and
    /// exposes the state it keeps for data binding.
    /// </summary>
    public class PatientFloreyViewModel : PatientSenderViewModel, IPatientFloreyViewModel, IDisposable
    {
        /// <summary>
        /// Caps the number of schedule dates; the state subscription hides the add-date hyperlink
        /// once ScheduleDates reaches this count, so 9 dates still show the link and 10 hide it.
        /// </summary>
        const int _scheduleDateCountLimit = 10;
        private readonly TicketIdentity _ticketIdentity;
        private readonly FloreyTemplateSelectorViewModel _messageTemplateSelectorModel;
        private readonly TextBoxTypingUpdater _textBoxTypingUpdater;

        private string _textMessageTail;
        private string _textMessageBody;
        private string _textMessageSignoff;
        private string _textMessageGeneratedLinks;
        private string _textMessageGeneratedHeader;
        /// <summary>
        /// Set to true by either typing updater when it commits text, and reset to false whenever a
        /// template is applied; _Send reports it to analytics, so it means edited since the last
        /// template choice.
        /// </summary>
        private bool _didEditMessage;
        private bool _showScheduleDates;
        private ImmutableArray<FloreyScheduleViewModel> _scheduleDates = ImmutableArray<FloreyScheduleViewModel>.Empty;
        private bool _showAddDateHyperlink;
        private CornerRadius _cornerRadius;
        /// <summary>
        /// The state subscription writes this field directly instead of going through
        /// DelayCheckboxState, so reflecting service state does not call UpdateFloreySendDate back
        /// into the service.
        /// </summary>
        private bool _delayCheckboxState;
        private bool _delayCheckboxVisibility;
        private bool _isTemplateEmpty = true;
        private string _delayMessageText;
        private string _delayMessageHoverText;
        private Brush _textMessageLetterInfoBrush;
        private string _textMessageLetterInfoShort;
        private string _textMessageLetterInfoExtended;
        private ImmutableArray<string> _codeDescriptions = ImmutableArray<string>.Empty;
        private ImmutableArray<ContactMethodListItem> _allContactMethods = ImmutableArray<ContactMethodListItem>.Empty;
        private ContactMethodListItem _selectedContactMethod;
        private readonly TextBoxTypingUpdater _textSignoffBoxTypingUpdater;
        /// <summary>
        /// Holds the latest out-of-hours delay from state, for callbacks that run outside the
        /// subscription: quick-reply template application and the DelayCheckboxState setter.
        /// </summary>
        private OutOfHoursDelayResult _outOfHoursDelayResult;
        /// <summary>
        /// The default assignee id of the currently selected template;
        /// _CreateSelectAssigneeViewModel passes it to the assignee factory, and a change in it
        /// triggers recreation.
        /// </summary>
        private string _selectedFloreyTemplateDefaultId;
        private ISelectAssigneeViewModel _assignTo;
        private readonly IDisposable _disposable;
        private static readonly CornerRadius _defaultCornerRadius = new CornerRadius(4.0);
        /// <summary>
        /// Used when schedule dates can be shown: only the top corners are rounded, while the
        /// default radius rounds all four.
        /// </summary>
        private static readonly CornerRadius _schedulableFloreyCornerRadius = new CornerRadius(4.0, 4.0, 0.0, 0.0);
        public AttachmentViewModel AttachmentLink { get; } = AttachmentViewModel.CreateFloreyAttachment();

        public PatientFloreyViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ISettingsService settingsService,
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            IUriOpenerService uriOpenerService,
            PatientSessionKey sessionKey,
            TicketIdentity ticketIdentity,
            Func<IObservable<MessagePatientState>> fnGetObservableMessagePatientState,
            Func<IObservable<Assignee>, Action<Assignee>, PatientThreadViewModel.AssigneeType, string, ISelectAssigneeViewModel> fnCreateAssigneeViewModel,
            IObservable<PatientThreadTicket> obsTicket,
            CompleteWorkflowDelegate completeWithSendAndWriteToRecord,
            GetPreSendParams fnGetPreSendParams,
            IChainWebAppService chainWebAppService,
            AppOrigin appOrigin,
            IObservable<bool> obsCanWriteToRecord,
            ISelfBookConfigurationService selfBookConfigurationService
            ) : base(messagePatientService, dialogService, completeWithSendAndWriteToRecord, sessionKey, fnGetPreSendParams, appOrigin, obsCanWriteToRecord, schedulerProvider)
        {
            _ticketIdentity = ticketIdentity;
            var assigneeViewModel =
                _CreateSelectAssigneeViewModel(fnGetObservableMessagePatientState, fnCreateAssigneeViewModel);

            AssignTo = assigneeViewModel;

            // The first callback pushes typed body text to the service and marks the message
            // edited. The second takes text arriving from state and writes the backing field via
            // SetPropertyExplicit, skipping the setter so the text is not fed back into the
            // updater.
            _textBoxTypingUpdater = new TextBoxTypingUpdater(schedulerProvider, fnGetObservableMessagePatientState().Select(x => x.FloreyState.MessageBody), msg =>
            {
                messagePatientService.UpdateFloreyTextMessageBody(_sessionKey, msg);
                _didEditMessage = true;
            }, msg =>
            {
                SetPropertyExplicit(ref _textMessageBody, msg, nameof(TextMessageBody));
            });
            // Same arrangement as the body updater, with the sign-off service call and backing
            // field.
            _textSignoffBoxTypingUpdater = new TextBoxTypingUpdater(schedulerProvider, fnGetObservableMessagePatientState().Select(x => x.FloreyState.MessageSignoff), msg =>
            {
                messagePatientService.UpdateFloreyTextMessageSignoff(_sessionKey, msg);
                _didEditMessage = true;
            }, msg =>
            {
                SetPropertyExplicit(ref _textMessageSignoff, msg, nameof(TextMessageSignoff));
            });
            // Selecting a template first calls TakeChangeEager on the body updater, so pending
            // body text is taken before the service applies the template. The edited flag is then
            // cleared, because the text now comes from the template.
            _messageTemplateSelectorModel = new FloreyTemplateSelectorViewModel(schedulerProvider, messagePatientService.GetObservableFloreyTemplates(), mt =>
            {
                _textBoxTypingUpdater.TakeChangeEager();
                messagePatientService.SelectFloreyTemplate(sessionKey, mt);
                _didEditMessage = false;
            }, fnGetObservableMessagePatientState().Select(x => x.FloreyState.SelectedFloreyTemplate), () => _SuggestNewFlorey(uriOpenerService));

            // The quick-reply selector lists templates filtered by _GetMessageTemplates and
            // applies a choice with the current out-of-hours delay; it also flushes the body
            // updater and clears the edited flag first.
            QuickReplyTemplateSelector = new MessageTemplateSelectorViewModel(schedulerProvider,
                messagePatientService.GetObservableMessagePatientTemplates().Select(messageTemplates =>
                _GetMessageTemplates(messageTemplates)), mt =>
            {
                _textBoxTypingUpdater.TakeChangeEager();
                messagePatientService.ApplyPatientMessageTemplate(sessionKey, mt, _outOfHoursDelayResult);
                _didEditMessage = false;
            }, fnGetObservableMessagePatientState(),
            () => _OpenManageTemplates(chainWebAppService), null);

            AddNewScheduleDate = new RelayCommand(() => _messagePatientService.AddFloreyScheduleDate(sessionKey));

            // CombineLatest emits only after both state and ticket have produced a value, then on
            // every later change of either. SelectWithIndex tags each value with a running index,
            // so the contact list is built only once, for index 0.
            var sub1 = fnGetObservableMessagePatientState().CombineLatest(obsTicket,
                    (state, patientThreadTicket) => new { state, patientThreadTicket })
                .SelectWithIndex()
                .ObserveOn(schedulerProvider
                    .Dispatcher) // Ensure state is processed on UI thread - don't do this in the ObservableAdvicec
                .Subscribe(inputIdex =>
                {
                    var input = inputIdex.Item;
                    var state = input.state;
                    var floreyState = state.FloreyState;
                    IsTemplateEmpty = floreyState.SelectedFloreyTemplate == null;
                    // The assignee is only rebuilt while a template is selected; clearing the
                    // template keeps the current assignee view model and the stored default id.
                    if (!IsTemplateEmpty)
                    {
                        // The assignee view model is recreated when the template's default
                        // assignee id changes, so it receives that template's default assignee id.
                        // _CreateSelectAssigneeViewModel reads this field, so the field must be
                        // set first.
                        if (_selectedFloreyTemplateDefaultId != floreyState.SelectedFloreyTemplate?.DefaultAssigneeId)
                        {
                            _selectedFloreyTemplateDefaultId = floreyState.SelectedFloreyTemplate?.DefaultAssigneeId;
                            (AssignTo as IDisposable)?.Dispose();
                            var assigneeViewModel2 =
                                _CreateSelectAssigneeViewModel(fnGetObservableMessagePatientState, fnCreateAssigneeViewModel);
                            AssignTo = assigneeViewModel2;
                        }
                    }

                    // Stored so callbacks outside this subscription see the latest delay result.
                    _outOfHoursDelayResult = state.MessagesState.OutOfHoursDelayResult;
                    CodeDescriptions = floreyState.CodeDescriptions;
                    TextMessageTail = floreyState.MessageTail;
                    TextMessageGeneratedLinks = floreyState.MessageGeneratedLinks.WithContentOrNull();
                    TextMessageGeneratedHeader = floreyState.MessageGeneratedHeader.WithContentOrNull();

                    var validations = floreyState.Validations;
                    // The short count falls back to an empty string when state has none; the
                    // extended text is passed through as is.
                    TextMessageLetterInfoShort = validations.CharacterCountDisplayShort ?? String.Empty;
                    TextMessageLetterInfoBrush = _GetTextMessageLetterInfoBrush(validations.Validations);
                    TextMessageLetterInfoExtended = validations.CharacterCountDisplayExtended;

                    ShowScheduleDates = floreyState.CanScheduleFlorey;
                    // Schedule view models are rebuilt from the service's times on every state
                    // change, each with its position index.
                    ScheduleDates = floreyState.ScheduleTimes.ToImmutableArray(_CreateScheduleViewModel);
                    // The link shows only when scheduling is allowed and fewer than
                    // _scheduleDateCountLimit dates exist; with CanScheduleFlorey false it stays
                    // hidden whatever the count.
                    ShowAddDateHyperlink = floreyState.CanScheduleFlorey && ScheduleDates.Length < _scheduleDateCountLimit;
                    MessageBoxCornerRadius = floreyState.CanScheduleFlorey ? _schedulableFloreyCornerRadius : _defaultCornerRadius;

                    var delayState = floreyState.DelayState;
                    DelayCheckboxVisibility = delayState.CanBeDelayed;
                    DelayMessageText = delayState.DelayText;
                    DelayMessageHoverText = delayState.DelayHoverText;

                    var outOfHoursDelayResult = state.MessagesState.OutOfHoursDelayResult;
                    // With no out-of-hours result, the fallback is tomorrow at midnight plus
                    // ScheduleDefaultHour; on a Monday it lands on Tuesday at that hour.
                    var delayTime = outOfHoursDelayResult?.DelayTime ?? DateTime.Now.Date.AddDays(1).Add(valviRel.Domain.SmartDelayConstants.ScheduleDefaultHour);

                    // The field is set without the setter, so the change is raised explicitly to
                    // refresh the binding.
                    _delayCheckboxState = delayState.IsDelayed;
                    OnPropertyChangedExplicit(nameof(DelayCheckboxState));

                    // The send bar's date mirrors the first schedule time, or null when the list
                    // is empty.
                    SendBar.ScheduleDateViewModel.SendDateTime =
                        floreyState.ScheduleTimes.Length > 0
                            ? floreyState.ScheduleTimes.First().AsNullable()
                            : default(DateTime?);
                    // The dropdown is recreated on every state change; a choice made in it goes
                    // back to the service as the send time and schedule.
                    SendBar.CreateScheduleDropdown(state.FloreyState.SelectedSchedule, delayTime, (sendTime, selectedSchedule) =>
                    {
                        _messagePatientService.UpdateFloreySendDate(_sessionKey, sendTime, selectedSchedule);
                    });

                    // Updated on every emission, so _Send passes the latest ticket, which may be
                    // null.
                    PatientThreadTicket = input.patientThreadTicket;
                    if (inputIdex.Index == 0)
                    {
                        // Uses the contact items carried by the ticket, or none when there is no
                        // ticket.
                        var ticketContactType = input.patientThreadTicket?.GetContactMethodFromItems() ?? ImmutableArray<PatientThreadTicket.ContactItem>.Empty;
                        var contactMethods = _BuildContactList(state.SMSNumber, state.EmailAddress, true, ticketContactType);
                        AllContactMethods = contactMethods;
                        // First item in array has been purpously chosen. Changing that purposely may break contact related logic.
                        _selectedContactMethod = contactMethods.FirstOrDefault();
                        // The preselection bypasses the SelectedContactMethod setter, so in
                        // quick-reply mode it is pushed to the service here, without the analytics
                        // the setter records. Outside quick-reply mode nothing reaches the service
                        // until the user picks a method.
                        if (_selectedContactMethod != null && _isQuickReply)
                        {
                            _UpdateServiceLayerContactDetails(_selectedContactMethod);
                        }
                        OnPropertyChangedExplicit(nameof(SelectedContactMethod));
                    }
                });

            // Recomputes send-button statuses from state alone, not the ticket, and applies them
            // to SendMessage on the dispatcher.
            var sub2 = fnGetObservableMessagePatientState()
                .Select(_GetButtonStatus)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(buttonStatus => SendMessage.SetAdviceStatusProperties(buttonStatus));

            // The send bar receives the same state factory, send command and status function, so
            // it works from the same state as this view model.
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
            // This view model owns everything created in the constructor, and it releases the
            // typing updaters, the selector, both subscriptions, the send bar and the assignee
            // view model together.
            _disposable = System.Reactive.Disposables.Disposable.Create(() =>
            {
                (AssignTo as IDisposable)?.Dispose();
                _textBoxTypingUpdater.Dispose();
                _textSignoffBoxTypingUpdater.Dispose();
                _messageTemplateSelectorModel.Dispose();
                sub1.Dispose();
                sub2.Dispose();
                sendBarViewModel.Dispose();
            });

            OpenWhatIsFragmentPage = new RelayCommand(uriOpenerService.OpenWhatsAFragmentSupportPage);
        }

        public override ISendBarViewModel SendBar { get; }

        /// <summary>
        /// Records whether the text was edited since the last template choice, then sends with the
        /// ticket identity, the origin and the latest thread ticket.
        /// </summary>
        protected override Task<Result> _Send()
        {
            DesktopAnalytics.Tracker.Florey().TrackEditedMessageBody(_didEditMessage);

            return _messagePatientService.SendFloreyMessage(_sessionKey, _ticketIdentity, _appOrigin, PatientThreadTicket);
        }

        protected override bool _MessageContainsProfaneLanguage()
        {
            return _messagePatientService.DoesFloreyMessageContainProfaneLanguage(_sessionKey);
        }

        public ISearchableMenuViewModel FloreyTemplateSelectorModel => _messageTemplateSelectorModel;

        public bool IsTemplateEmpty
        {
            get => _isTemplateEmpty;
            private set => SetProperty(ref _isTemplateEmpty, value);
        }

        /// <summary>
        /// Derived from CodeDescriptions; the CodeDescriptions setter raises this change too, since
        /// nothing else would notify it.
        /// </summary>
        public bool ShowCodesMessage => CodeDescriptions.Any();

        public ImmutableArray<string> CodeDescriptions
        {
            get => _codeDescriptions;
            private set => SetPropertyWithAction(ref _codeDescriptions, value, _ => OnPropertyChangedExplicit(nameof(ShowCodesMessage)));
        }

        public string TextMessageBody
        {
            get => _textMessageBody;
            // A user edit stores the text and hands it to the typing updater, which later calls
            // the service; text from state arrives through the updater instead and skips this
            // setter.
            set => SetPropertyWithAction(ref _textMessageBody, value, _textBoxTypingUpdater.UpdateText);
        }

        public string TextMessageSignoff
        {
            get => _textMessageSignoff;
            // A sign-off edit is handed to its own typing updater in the same way.
            set => SetPropertyWithAction(ref _textMessageSignoff, value, _textSignoffBoxTypingUpdater.UpdateText);
        }

        public string TextMessageLetterInfoShort
        {
            get => _textMessageLetterInfoShort;
            private set => SetProperty(ref _textMessageLetterInfoShort, value);
        }

        public string TextMessageLetterInfoExtended
        {
            get => _textMessageLetterInfoExtended;
            private set => SetProperty(ref _textMessageLetterInfoExtended, value);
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

        public string TextMessageGeneratedHeader
        {
            get => _textMessageGeneratedHeader;
            private set => SetProperty(ref _textMessageGeneratedHeader, value);
        }

        public bool ShowScheduleDates
        {
            get => _showScheduleDates;
            private set => SetProperty(ref _showScheduleDates, value);
        }

        public ImmutableArray<FloreyScheduleViewModel> ScheduleDates
        {
            get => _scheduleDates;
            private set => SetProperty(ref _scheduleDates, value);
        }

        public ICommand AddNewScheduleDate { get; }

        public bool ShowAddDateHyperlink
        {
            get => _showAddDateHyperlink;
            private set => SetProperty(ref _showAddDateHyperlink, value);
        }

        public bool DelayCheckboxVisibility
        {
            get => _delayCheckboxVisibility;
            private set => SetProperty(ref _delayCheckboxVisibility, value);
        }

        public string DelayMessageText
        {
            get => _delayMessageText;
            private set => SetProperty(ref _delayMessageText, value);
        }

        public string DelayMessageHoverText
        {
            get => _delayMessageHoverText;
            private set => SetProperty(ref _delayMessageHoverText, value);
        }

        public bool DelayCheckboxState
        {
            get => _delayCheckboxState;
            // Checking the box sends the out-of-hours delay time with NextWorkingMorning.
            // Unchecking clears the send date and selects Now.
            set => SetPropertyWithAction(ref _delayCheckboxState, value, shouldDelay =>
                _messagePatientService.UpdateFloreySendDate(
                _sessionKey,
                shouldDelay ? _outOfHoursDelayResult.DelayTime.AsNullable() : null,
                shouldDelay ? SelectedSchedule.NextWorkingMorning : SelectedSchedule.Now));
        }

        public CornerRadius MessageBoxCornerRadius
        {
            get => _cornerRadius;
            private set => SetProperty(ref _cornerRadius, value);
        }
        public MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }
        public ImmutableArray<ContactMethodListItem> AllContactMethods
        {
            get => _allContactMethods;
            private set => SetProperty(ref _allContactMethods, value);
        }

        public ContactMethodListItem SelectedContactMethod
        {
            get => _selectedContactMethod;
            // A user choice is tracked by both analytics trackers and then written to the service;
            // the initial preselection in the subscription skips this path.
            set => SetPropertyWithAction(ref _selectedContactMethod, value, val =>
            {
                _composeTracker.TrackSelectedContactOption(val.Type.GetAnalyticsName(), AppOrigin.Compose);
                _smsTracker.TrackSelectedContactMethod(val.Type.ToString(), val.Source.ToString());
                _UpdateServiceLayerContactDetails(val);
            });
        }

        public ISelectAssigneeViewModel AssignTo
        {
            get => _assignTo;
            private set => SetProperty(ref _assignTo, value);
        }

        /// <summary>
        /// Releases everything created in the constructor through the single composite disposable.
        /// </summary>
        public void Dispose() => _disposable.Dispose();

        /// <summary>
        /// Builds an assignee selector that reads the assignee from state and writes selections
        /// back to the service. It reads _selectedFloreyTemplateDefaultId at call time, so callers
        /// must set that field first.
        /// </summary>
        private ISelectAssigneeViewModel _CreateSelectAssigneeViewModel(
            Func<IObservable<MessagePatientState>> fnGetObsPatientState,
            Func<IObservable<Assignee>, Action<Assignee>, PatientThreadViewModel.AssigneeType, string, ISelectAssigneeViewModel> fnCreateAssigneeViewModel)
        {

            var assigneeViewModel2 =
                fnCreateAssigneeViewModel(
                    fnGetObsPatientState().Select(x => x.FloreyState.Assignee),
                    (assignee) => _messagePatientService.UpdateFloreyAssignee(_sessionKey, assignee),
                    PatientThreadViewModel.AssigneeType.Florey,
                    _selectedFloreyTemplateDefaultId);

            return assigneeViewModel2;
        }

        /// <summary>
        /// today is captured once, so the display text and the fallback for unset dates use the
        /// same instant. model is declared before assignment so the remove callback can refer to
        /// the instance being built. The edit callback rewrites the whole list from ScheduleDates,
        /// replacing any unset SendDate with today. The remove callback rewrites the list without
        /// this model.
        /// </summary>
        private FloreyScheduleViewModel _CreateScheduleViewModel(DateTime dateTime, int index)
        {
            var today = DateTime.Now;

            FloreyScheduleViewModel model = null;
            model = new FloreyScheduleViewModel(
                _dialogService,
                today,
                dateTime,
                st => HumanFriendlyTimeSpan.GetShortSendTime(st, today),
                () => _messagePatientService.SetFloreyScheduleDates(_sessionKey, ImmutableExtensions.ToImmutableArray(ScheduleDates, x => x.SendDate.GetValueOrDefault(today))),
                index,
                () => _messagePatientService.SetFloreyScheduleDates(_sessionKey, ImmutableExtensions.ToImmutableArray(ScheduleDates.Remove(model), x => x.SendDate.GetValueOrDefault(today))));
            return model;
        }

        /// <summary>
        /// Opens a support article, records the click, and returns an already completed task
        /// because the work is synchronous.
        /// </summary>
        private static Task _SuggestNewFlorey(IUriOpenerService uriOpenerService)
        {
            uriOpenerService.Open(
                "https://support.example/en/articles/3542649-using-florey-questionnaires-for-qof-data-collection#suggest-a-new-florey-survey");

            DesktopAnalytics.Tracker.Florey().TrackClickedSuggestNewFlorey();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Merges the validation statuses with contact and template checks into one list.
        /// </summary>
        private ImmutableArray<AdviceButtonStatus> _GetButtonStatus(MessagePatientState state)
        {
            var floreyState = state.FloreyState;
            var validationButtonStatus = floreyState.GetButtonStatus(_appOrigin);
            var listOfStatuses = new List<AdviceButtonStatus>();
            listOfStatuses.AddRange(_MapValidationsToButtonStatuses(validationButtonStatus, floreyState.Validations, floreyState.CommunicationConsent));

            // Applies only in quick-reply mode when validation reports an invalid contact. With no
            // method chosen, or one taken from the medical record, an error is added. Otherwise a
            // visible, enabled info status with empty text is added.
            if (_IsInvalidContactMessage(validationButtonStatus.StatusText) && _isQuickReply)
            {
                if (SelectedContactMethod == null || SelectedContactMethod.Source == ContactMethodSource.MedicalRecord)
                {
                    listOfStatuses.Add(AdviceButtonStatus.CreateError("Add contact method to record", _appOrigin));
                }
                else
                {
                    listOfStatuses.Add(AdviceButtonStatus.CreateVisible(String.Empty,
                        AdviceButtonStatusTextType.Info, isEnabled: true, _appOrigin));
                }
            }

            // A missing template, or an enrolment result of NoTemplateSelected, adds an error with
            // empty text.
            if (floreyState.SelectedFloreyTemplate == null || floreyState.FloreyCanEnrolResult.CanEnrol == CanEnrolResult.NoTemplateSelected)
            {
                listOfStatuses.Add(AdviceButtonStatus.CreateError(String.Empty, _appOrigin));
            }

            // Distinct drops statuses that compare equal, so the same status added twice appears
            // once.
            return listOfStatuses
                .Distinct()
                .ToImmutableArray();
        }

        /// <summary>
        /// Keeps templates whose source is neither Florey nor a Florey template, plus the custom
        /// template whatever its source, then appends the Florey templates with prefixed titles. A
        /// normal A, a Florey-source B and a non-Florey custom C give A, C, then B renamed with the
        /// prefix.
        /// </summary>
        private static ImmutableArray<MessageTemplate> _GetMessageTemplates(ImmutableArray<MessageTemplate> messageTemplates)
        {
            var floreyTemplates = messageTemplates
                .Where(x => MessageTemplate.IsFloreyTemplate(x.Source))
                .Select(_AppendHeadingToTitle);

            return messageTemplates
                .Where(template =>
                    (template.Source != MessageTemplate.MessageTemplateSource.Florey &&
                     !MessageTemplate.IsFloreyTemplate(template.Source)) ||
                    template.Id == valviRel.Domain.MultiMessageTemplate.CustomTemplate.Id)
                .Concat(floreyTemplates)
                .ToImmutableArray();
        }

        /// <summary>
        /// Returns a new template with the prefixed title and copies the other four values, leaving
        /// the input unchanged.
        /// </summary>
        private static MessageTemplate _AppendHeadingToTitle(MessageTemplate template)
        {
            return new MessageTemplate(template.Id, "Florey - " + template.Title, template.Source, template.Path, template.FloreyAvailabilityState);
        }
    }
}
