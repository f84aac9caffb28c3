/*
 * Drives the compose send bar: the send split button, the schedule dropdown, the add-message,
 * self-book and save-to-record controls. The constructor merges the patient state stream with the
 * self-book feature flag and the allowed weeks, and on the dispatcher turns each emission into
 * enable flags, tooltips, self-book button state and the checked schedule item. Setting
 * ScheduledMessages chooses which ScheduleDateViewModel and attach buttons apply. Each new
 * ScheduleDateViewModel creates or refreshes the three split-button menu items. State updates can
 * only check an item once it exists. CreateScheduleDropdown replaces the simple dropdown with a
 * full one. Dispose stops the subscriptions and disposes the current schedule view model.
 */
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;

namespace valviRel.UI.MessagePatient.Compose
{
    public class SendBarViewModel : ViewModelBase, IDisposable, ISendBarViewModel
    {
        private readonly IMessagePatientService _messagePatientService;
        private readonly SessionKey _sessionKey;
        private readonly Func<Task> _fnSendMessage;
        /// <summary>
        /// Holds both constructor subscriptions so that Dispose can end them together.
        /// </summary>
        private readonly IDisposable _disposable;
        private readonly IDesktopSchedulerProvider _scheduleProvider;
        /// <summary>
        /// Kept so CreateScheduleDropdown can hand the same state stream to each full dropdown menu
        /// it builds.
        /// </summary>
        private readonly Func<IObservable<MessagePatientState>> _fnGetObsPatientState;

        private ScheduleDateViewModel _scheduleDateView;
        private IAttachFileControlButtonsViewModel _attachButtonViewModel;
        private ActiveWorkflow _activeWorkFlow;
        private bool _enableAddMessage;
        private bool _enableScheduleMessage;
        private bool _enableSelfBook;
        private bool _showSelfBookButton;
        private bool _showSelfBookButtonText;
        private Thickness _selfBookButtonMargin;
        private ISplitButtonViewModel _sendButton;
        /// <summary>
        /// Each of these three stays null until a schedule view model supplies the matching
        /// dropdown item. Until then, selection updates for that schedule are skipped.
        /// </summary>
        private ISplitButtonMenuItemViewModel _now;
        private ISplitButtonMenuItemViewModel _nextWorkingDay;
        private ISplitButtonMenuItemViewModel _custom;
        private bool _saveToRecordCheckBoxEnabled;
        private bool _shouldSaveToRecord;
        private bool _showSendAndScheduleAllButton;
        private string _sendButtonToolTip;
        private string _selfBookButtonToolTip;
        private ImmutableArray<IScheduledMessageEditorViewModel> _scheduledMessages = ImmutableArray<IScheduledMessageEditorViewModel>.Empty;
        private readonly IDialogService _dialogService;

        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();
        /// <summary>
        /// Every self-book result uses this left margin of 8, except the multiple-messages case,
        /// which uses zero.
        /// </summary>
        private readonly Thickness _defaultSelfBookButtonMargin = new Thickness(8, 0, 0, 0);

        /// <summary>
        /// Cached from the latest state so _AddMessage can report template details to analytics.
        /// </summary>
        private bool _hasPresetTemplateSelected;
        private string _selectedTemplateName;

        public SendBarViewModel(
            IDesktopSchedulerProvider scheduleProvider,
            ISettingsService settingsService,
            IMessagePatientService messagePatientService,
            IDialogService dialogService,
            PatientSessionKey sessionKey,
            Func<IObservable<MessagePatientState>> fnGetObsPatientState,
            PatientAdviceButtonViewModel sendMessage,
            Action<AnalyticPropertyValue.AppOrigin> fnOnSelfBookButton,
            Func<Task> fnSendMessage,
            Func<MessagePatientState, ImmutableArray<AdviceButtonStatus>> fnGetButtonStatus,
            IObservable<bool> obsCanWriteToRecord,
            ISelfBookConfigurationService selfBookConfigurationService)
        {
            _messagePatientService = messagePatientService;
            _dialogService = dialogService;
            _sessionKey = sessionKey;
            SendMessage = sendMessage;
            _fnSendMessage = fnSendMessage;
            _scheduleProvider = scheduleProvider;
            _fnGetObsPatientState = fnGetObsPatientState;

            AddMessage = new RelayCommand(_AddMessage);
            AddSelfBookLink = new RelayCommand(() => fnOnSelfBookButton(AnalyticPropertyValue.AppOrigin.AccompanyingMessage));

            // This must come before the ScheduleDateViewModel assignment below. That assignment
            // runs _OnScheduleDateViewModelChanged, which adds menu items to SendButton.
            SendButton = SplitButtonViewModel.Create(x => x.DropdownHeading = "Schedule message");

            // EnableScheduleMessage still has its default of false here, so the first schedule
            // view model starts disabled until a state arrives.
            ScheduleDateViewModel = _CreateScheduleDateViewModelFromEmpty();
            
            _hasPresetTemplateSelected = false;
            _selectedTemplateName = null;

            // CombineLatest emits only after all three sources have produced a value. The
            // allowed-weeks task yields once, so every later emission reuses that number.
            var workflowDisposable = fnGetObsPatientState()
                .CombineLatest(
                    settingsService.GetObservableAppSettings().Select(x => x.IsFeatureEnabled(FeatureName.SelfBookFromComposeSendLink)).DistinctUntilChangedSafe(),
                    selfBookConfigurationService.GetSelfBookScheduleAllowedWeeksIntoFuture().ToObservable(),
                    (state, hasSelfBookFeatureFlag, selfBookScheduleAllowedWeeksIntoFuture) => (state, hasSelfBookFeatureFlag, selfBookScheduleAllowedWeeksIntoFuture))
                .ObserveOn(scheduleProvider.Dispatcher)
                .Subscribe(item => {
                    var (state, hasSelfBookFeatureFlag, selfBookScheduleAllowedWeeksIntoFuture) = item;
                    
                    _activeWorkFlow = state.ActiveWorkflow;

                    // This property is computed from _activeWorkFlow and has no setter, so it must
                    // be notified by hand once the field changes.
                    OnPropertyChangedExplicit(nameof(DisabledAttachButtonTooltip));

                    var advice = state.MessagesState;

                    SendMessage.SetAdviceStatusProperties(fnGetButtonStatus(state));

                    // This must follow the call above so the split button takes the Enabled value
                    // that the new statuses produce.
                    SendButton.IsEnabled = SendMessage.Enabled;

                    EnableAddMessage = _activeWorkFlow == ActiveWorkflow.SMS;
                    // Scheduling is on for SMS and Florey, depends on the allowed weeks for
                    // SelfBook, and is off for every other workflow, such as VideoConsult or None.
                    EnableScheduleMessage = _activeWorkFlow switch
                    {
                        ActiveWorkflow.SMS => true,
                        ActiveWorkflow.Florey => true,
                        ActiveWorkflow.SelfBook => SelfBookEligibility.SelfBookMessageIsEligibleForScheduling(selfBookScheduleAllowedWeeksIntoFuture),
                        _ => false
                    };

                    // Shows the hint if any scheduled message has a NoContent validation. Null
                    // clears the tooltip.
                    SendButtonTooltip = advice.ScheduledMessages.Any(m => m.Validations.Validations.Any(x => x.Validity.Equals(MessageValidityType.NoContent))) ? "Type or attach something to send" : null;

                    // SelfBook button is disabled for multiple messages and if unavailable for another reason
                    ShowSelfBookButton = hasSelfBookFeatureFlag;
                    // ShowSelfBookButton has just been set from the flag, so the helper sees the
                    // same value.
                    var (selfBookEnabled, showSelfBookButtonText, selfBookToolTip, selfBookMargin) = _GetSelfBookToolTip(ShowSelfBookButton, state, selfBookScheduleAllowedWeeksIntoFuture);
                    SelfBookToolTip = selfBookToolTip;
                    SelfBookButtonMargin = selfBookMargin;
                    EnableSelfBook = selfBookEnabled;
                    ShowSelfBookButtonText = showSelfBookButtonText;

                    // The view model is null while more than one message is shown, so the
                    // schedule-enabled state is not applied then.
                    if (ScheduleDateViewModel is not null)
                    {
                        ScheduleDateViewModel.IsEnabled = EnableScheduleMessage;
                    }

                    // This writes the field rather than the property, so
                    // _OnShouldSaveToRecordChanged does not send the value the service just
                    // supplied back to it. That is why the notification is raised manually.
                    _shouldSaveToRecord = state.SaveToRecordOnSend;
                    OnPropertyChangedExplicit(nameof(ShouldSaveToRecord));

                    // Florey and SelfBook keep their own selected schedule. Other workflows use
                    // the first scheduled message, which gives null when there are no messages.
                    var selectedSchedule = state.ActiveWorkflow == ActiveWorkflow.Florey ? state.FloreyState.SelectedSchedule
                        : state.ActiveWorkflow == ActiveWorkflow.SelfBook ? state.BookingLinkState.SelectedSchedule
                        : advice.ScheduledMessages.FirstOrDefault()?.SelectedSchedule;
                    _SetSelectedMenuItemFromAdviceMessage(selectedSchedule);

                    if (state.ActiveWorkflow == ActiveWorkflow.Florey)
                    {
                        // In Florey the button shows for more than one schedule time or when
                        // Florey can be scheduled. Other workflows keep the value set by
                        // _OnScheduledMessagesChanged.
                        ShowSendAndScheduleAllButton = state.FloreyState.ScheduleTimes.Length > 1 || state.FloreyState.CanScheduleFlorey;
                    }
                    
                    var selectedTemplate = advice.SelectedMessageTemplate;
                    _hasPresetTemplateSelected = selectedTemplate != null && selectedTemplate.IsPresetTemplate;
                    _selectedTemplateName = selectedTemplate?.Title;
                });

            // Save-to-record enablement comes from its own stream, separate from the patient
            // state.
            var canSaveToRecordDisposable = obsCanWriteToRecord.ObserveOn(scheduleProvider.Dispatcher).Subscribe(canSaveToRecord => SaveToRecordCheckBoxEnabled = canSaveToRecord);

            _disposable = DisposableExtensions.Combine(workflowDisposable, canSaveToRecordDisposable);
        }

        /// <summary>
        /// Checks run in this order: feature flag, exactly one message, eligibility. For example,
        /// with two messages the result is (false, false, "Self-Book not available for multiple
        /// messages", zero margin). One eligible message scheduled Now gives (true, true, "Add a
        /// Self-Book link", default margin).
        /// </summary>
        private (bool selfBookEnabled, bool showSelfBookButtonText, string tooltip, Thickness margin) _GetSelfBookToolTip(bool hasSelfBookFeatureFlag, MessagePatientState state, int selfBookScheduleAllowedWeeksIntoFuture)
        {
            if (!hasSelfBookFeatureFlag)
            {
                return _fail("Self-Book disabled");
            }

            var validity = SelfBookEligibility.MessageIsEligibleForSelfBook(state, selfBookScheduleAllowedWeeksIntoFuture);

            if (state.MessagesState.ScheduledMessages.Length != 1)
            {
                return _fail("Self-Book not available for multiple messages", new Thickness(0));
            }
            
            if (!validity.Success)
            {
                return _fail(validity.Error);
            }

            // Single cannot throw here because the count was checked to be one. Button text shows
            // only when that message is set to send Now.
            var showSelfBookButtonText = state.MessagesState.ScheduledMessages.Single().SelectedSchedule == SelectedSchedule.Now;

            return (true, showSelfBookButtonText, "Add a Self-Book link", _defaultSelfBookButtonMargin);

           (bool,bool,string, Thickness) _fail(string tooltip, Thickness? margin = null) => (false, false, tooltip, margin ?? _defaultSelfBookButtonMargin);
        }

        public PatientAdviceButtonViewModel SendMessage { get; }
        public RelayCommand AddMessage { get; }
        public RelayCommand AddSelfBookLink { get; }

        public bool SaveToRecordCheckBoxEnabled
        {
            get => _saveToRecordCheckBoxEnabled;
            private set => SetProperty(ref _saveToRecordCheckBoxEnabled, value);
        }
        
        public bool ShouldSaveToRecord
        {
            get => _shouldSaveToRecord;
            // Only user changes reach the service. State-driven updates bypass this setter.
            set => SetPropertyWithAction(ref _shouldSaveToRecord, value, _OnShouldSaveToRecordChanged);
        }
        
        private void _OnShouldSaveToRecordChanged(bool newValue)
        {
            _messagePatientService.UpdateSaveToRecordOnSend(_sessionKey, newValue);
        }

        public ScheduleDateViewModel ScheduleDateViewModel
        {
            get => _scheduleDateView;
            // Assigning a different instance runs _OnScheduleDateViewModelChanged, which refreshes
            // the split-button menu items.
            private set => SetPropertyWithActionAndDisposeOldValueOnChange(ref _scheduleDateView, value, _OnScheduleDateViewModelChanged);
        }

        public IAttachFileControlButtonsViewModel AttachButton
        {
            get => _attachButtonViewModel;
            private set => SetProperty(ref _attachButtonViewModel, value);
        }

        public bool EnableAddMessage
        {
            get => _enableAddMessage;
            private set => SetPropertyWithAction(ref _enableAddMessage, value, _ => OnPropertyChangedExplicit(nameof(AddMessageTooltip)));
        }

        public bool EnableScheduleMessage
        {
            get => _enableScheduleMessage;
            private set => SetProperty(ref _enableScheduleMessage, value);
        }

        public bool EnableSelfBook
        {
            get => _enableSelfBook;
            private set => SetProperty(ref _enableSelfBook, value);
        }
        
        public bool ShowSelfBookButton
        {
            get => _showSelfBookButton;
            private set => SetProperty(ref _showSelfBookButton, value);
        }
        
        public bool ShowSelfBookButtonText
        {
            get => _showSelfBookButtonText;
            private set => SetProperty(ref _showSelfBookButtonText, value);
        }
        public Thickness SelfBookButtonMargin
        {
            get => _selfBookButtonMargin;
            private set => SetProperty(ref _selfBookButtonMargin, value);
        }

        public string SelfBookToolTip
        {
            get => _selfBookButtonToolTip;
            private set => SetProperty(ref _selfBookButtonToolTip, value);
        }

        public ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages
        {
            get => _scheduledMessages;
            set => SetPropertyWithAction(ref _scheduledMessages, value, _OnScheduledMessagesChanged);
        }
        
        /// <summary>
        /// Uses the current EnableScheduleMessage, so the view model is enabled only if the latest
        /// state allowed scheduling.
        /// </summary>
        private ScheduleDateViewModel _CreateScheduleDateViewModelFromEmpty() => new ScheduleDateViewModel(new SimpleScheduleDateDropdownMenu(), DateTime.Now, null, EnableScheduleMessage, "Choose when to send this message");
        
        /// <summary>
        /// For example, in Florey this reads "Multiple messages not available for Florey
        /// Questionnaires". The EnableAddMessage setter raises its change notification.
        /// </summary>
        public string AddMessageTooltip => 
            EnableAddMessage ? "Add another message" : $"Multiple messages not available for {_GetWorkflowText(_activeWorkFlow)}"; 

        public string SendButtonTooltip
        {
            get => _sendButtonToolTip;
            private set => SetProperty(ref _sendButtonToolTip, value);
        }

        public string DisabledAttachButtonTooltip => $"Attachments not available for {_GetWorkflowText(_activeWorkFlow)}";

        public ISplitButtonViewModel SendButton
        {
            get => _sendButton;
            private set => SetProperty(ref _sendButton, value);
        }

        public bool ShowSendAndScheduleAllButton
        {
            get => _showSendAndScheduleAllButton;
            private set => SetProperty(ref _showSendAndScheduleAllButton, value);
        }

        /// <summary>
        /// Sets the schedule dropdown date and time for all visible messages
        /// </summary>
        public void CreateScheduleDropdown(SelectedSchedule selectedSchedule, DateTime nextWorkMorning, 
            Action<DateTime?, SelectedSchedule> fnUpdateSendTime, bool enableCustomSchedule = true, int? dateRangeLimitInDays = null)
        {
            // The menu receives the current message count.
            var scheduledMessageCount = _scheduledMessages.Length;

            // Both lambdas read ScheduleDateViewModel when they run, so they act on whichever
            // instance is current. A pick first marks the item in that view model, then passes the
            // time and schedule to the caller.
            var scheduleMenu = new FullScheduleDateDropdownMenu(scheduledMessageCount, selectedSchedule, nextWorkMorning, _dialogService, () => ScheduleDateViewModel.SendDateTime, (s, ss) => {
                ScheduleDateViewModel.UpdateSelectedItem(ss);
                fnUpdateSendTime(s, ss);
                }, _scheduleProvider, _fnGetObsPatientState, enableCustomSchedule, dateRangeLimitInDays);

            // Carries over the previous send date and enabled flag. With no previous view model,
            // it falls back to EnableScheduleMessage. The assignment then refreshes the menu
            // items.
            ScheduleDateViewModel = new ScheduleDateViewModel(scheduleMenu, DateTime.Now, ScheduleDateViewModel?.SendDateTime, ScheduleDateViewModel?.IsEnabled ?? EnableScheduleMessage, null);
        }

        /// <summary>
        /// Sets the schedule dropdown, button text and selected dropdown item when the date or selection changes
        /// </summary>
        private void _OnScheduleDateViewModelChanged(ScheduleDateViewModel updatedValue) {
            if (updatedValue != null)
            {
                // The first call creates each split-button item, and later calls only rewrite its
                // texts and action.
                _InitialiseOrUpdateMenuItem(ref _now, updatedValue.MenuItems.Now, updatedValue);
                _InitialiseOrUpdateMenuItem(ref _nextWorkingDay, updatedValue.MenuItems.NextWorkingMorning, updatedValue);
                _InitialiseOrUpdateMenuItem(ref _custom, updatedValue.MenuItems.Custom, updatedValue);
            }

            // The SendButton reference is unchanged. Raising its notification makes bindings
            // re-read the updated item texts.
            OnPropertyChangedExplicit(nameof(SendButton));
        }

        /// <summary>
        /// uses the advice message schedule property to set the correct button as checked on next load
        /// </summary>
        private void _SetSelectedMenuItemFromAdviceMessage(SelectedSchedule? selectedSchedule)
        {
            // Null means there is nothing to check. An item that does not exist yet yields a null
            // Id, which _UpdateSelectedSendButtonItem ignores.
            if (selectedSchedule != null)
            {
                switch (selectedSchedule)
                {
                    case SelectedSchedule.Now:
                        _UpdateSelectedSendButtonItem(_now?.Id);
                        break;
                    case SelectedSchedule.NextWorkingMorning:
                        _UpdateSelectedSendButtonItem(_nextWorkingDay?.Id);
                        break;
                    case SelectedSchedule.Custom:
                        _UpdateSelectedSendButtonItem(_custom?.Id);
                        break;
                }
            }
        }

        private void _UpdateSelectedSendButtonItem(Guid? id)
        {
            if (id.HasValue)
            {
                SendButton.UpdateSelectedItemNoActions(id.Value);
            }
        }

        /// <summary>
        /// Updates a split button menu item with a date dropdown menu item
        /// </summary>
        private void _InitialiseOrUpdateMenuItem(ref ISplitButtonMenuItemViewModel splitButtonMenuItem, DropDownMenuItem dropDownMenuItem, ScheduleDateViewModel scheduleDateViewModel)
        {
            // A menu that lacks this dropdown item leaves the split-button item as it was, or
            // absent.
            if (dropDownMenuItem == null) return;

            if (splitButtonMenuItem == null)
            {
                // Created once, with _fnSendMessage passed to it, and added to the split button.
                // Later calls keep this instance.
                splitButtonMenuItem = new SplitButtonMenuItemViewModel(dropDownMenuItem.Description, _fnSendMessage);
                SendButton.AddMenuItem(splitButtonMenuItem);
            }

            // Relative times are lowercased, while absolute ones get "on". For example, "Tomorrow
            // 8:00" gives "Send tomorrow 8:00", and "12 March 9:00" gives "Send on 12 March 9:00".
            string FormatDateString(string sendTime)
            {
                if (sendTime.StartsWith("tomorrow", StringComparison.InvariantCultureIgnoreCase) ||
                    sendTime.StartsWith("today", StringComparison.InvariantCultureIgnoreCase) ||
                    sendTime.StartsWith("now", StringComparison.InvariantCultureIgnoreCase))
                {
                    return scheduleDateViewModel.SendTime.ToLowerInvariant();
                }

                return $"on {scheduleDateViewModel.SendTime}";
            }

            // A null SendDateTime means the message sends immediately, so the tooltip and dropdown
            // wording use the unscheduled texts.
            splitButtonMenuItem.TooltipText = scheduleDateViewModel.SendDateTime != null ? $"Schedule this message to send {FormatDateString(scheduleDateViewModel.SendTime)}" : "Send this message now";
            splitButtonMenuItem.PrimaryButtonDisplayText = $"Send {FormatDateString(scheduleDateViewModel.SendTime)}";
            splitButtonMenuItem.ToggleDropdownButtonTooltipText = scheduleDateViewModel.SendDateTime != null ? "Reschedule message" : "Schedule message";
            splitButtonMenuItem.OnSelectAction = dropDownMenuItem.OnSelectAction;
        }

        /// <summary>
        /// None and SMS share the same label.
        /// </summary>
        private static string _GetWorkflowText(ActiveWorkflow activeWorkFlow) => activeWorkFlow switch
        {
            ActiveWorkflow.None => "Patient Messages",
            ActiveWorkflow.SMS => "Patient Messages",
            ActiveWorkflow.Florey => "Florey Questionnaires",
            ActiveWorkflow.VideoConsult => "Video Consultations",
            ActiveWorkflow.SelfBook => "Self-Book",
            _ => Unknown(activeWorkFlow)
        };

        /// <summary>
        /// An unmapped workflow is logged and yields an empty label, so tooltips end with "not
        /// available for ".
        /// </summary>
        private static string Unknown(ActiveWorkflow activeWorkFlow)
        {
            Serilog.Log.Warning("No workflow text mapped for {workflow}", activeWorkFlow);
            return string.Empty;
        }

        /// <summary>
        /// Subscriptions are ended first, so no state update can reach the schedule view model
        /// while it is being disposed.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
            ScheduleDateViewModel?.Dispose();
        }

        /// <summary>
        /// With no messages, a fresh disabled-or-enabled simple dropdown is used. With one message,
        /// that message's own schedule view model and attach buttons are used. With several, both
        /// are cleared.
        /// </summary>
        private void _OnScheduledMessagesChanged(ImmutableArray<IScheduledMessageEditorViewModel> messages)
        {
            switch(messages.Length)
            {
                case 0: 
                    ScheduleDateViewModel = _CreateScheduleDateViewModelFromEmpty();
                    AttachButton = null;
                    break;
                case 1:
                    var advice = messages.Single().AdviceMessage;
                    ScheduleDateViewModel = advice.ScheduleDateViewModel;
                    AttachButton = advice.AttachFile.Buttons;
                    break;
                default: 
                    ScheduleDateViewModel = null;
                    AttachButton = null;
                    break;
            }

            // A later Florey state emission can override this value.
            ShowSendAndScheduleAllButton = messages.Length > 1;
        }

        private void _AddMessage()
        {
            // The count includes the message about to be added, so two existing messages report 3.
            var totalMessageCount = ScheduledMessages.Length + 1;

            _composeTracker.TrackClickedAddMessage(totalMessageCount.ToString(), _hasPresetTemplateSelected, _selectedTemplateName, totalMessageCount);
            _messagePatientService.AddMessage(_sessionKey);
        }
    }
}
