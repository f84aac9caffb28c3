/*
 * View model for one scheduled message in an editor list. It shows a numbered title and offers a
 * remove command that logs an analytics event and then asks the patient message service to remove
 * the message. Update refreshes it from newer message data. A subscription to the patient state
 * stream, observed on the dispatcher, keeps the details of the selected template so the remove
 * event can report them. Dispose must be called to end that subscription and to dispose the
 * wrapped advice message view model.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.MessagePatient
{
    public class ScheduledMessageEditorViewModel : ViewModelBase, IScheduledMessageEditorViewModel, IDisposable
    {
        public AdviceMessage InputMessage { get; private set; }
        public string TextMessageTitle { get; }

        private bool _isRemoveMessageEnabled;

        public bool IsRemoveMessageEnabled
        {
            get => _isRemoveMessageEnabled;
            private set => SetProperty(ref _isRemoveMessageEnabled, value);
        }

        public ICommand RemoveMessageCommand { get; }

        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();

        private bool _hasPresetTemplateSelected;
        private string _selectedTemplateName;

        public IAdviceMessageViewModel AdviceMessage { get; }

        private readonly IDisposable _disposable;

        public ScheduledMessageEditorViewModel(IDesktopSchedulerProvider scheduleProvider, Func<IObservable<MessagePatientState>> fnGetObsPatientState, IMessagePatientService messagePatientService, PatientSessionKey sessionKey, AdviceMessage adviceMessage, IAdviceMessageViewModel adviceMessageViewModel, bool canRemove, int totalMessages)
        {
            InputMessage = adviceMessage;
            AdviceMessage = adviceMessageViewModel;
            TextMessageTitle = _GetMessageTitle(totalMessages, adviceMessage);
            IsRemoveMessageEnabled = canRemove;

            // When removal is not allowed at construction the command is null, and a later Update
            // that enables removal does not create it. The handler reads InputMessage when it
            // runs, so it removes the latest message Id, but it reports the Order and
            // totalMessages given to the constructor.
            RemoveMessageCommand = canRemove ? new RelayCommand(() =>
            {
                _composeTracker.TrackClickedRemoveMessage((adviceMessage.Order + 1).ToString(), _hasPresetTemplateSelected, _selectedTemplateName, totalMessages);
                messagePatientService.RemoveMessage(sessionKey, InputMessage.Id);
            }) : null;

            _hasPresetTemplateSelected = false;
            _selectedTemplateName = null;

            _disposable = fnGetObsPatientState()
                .ObserveOn(scheduleProvider.Dispatcher)
                .Subscribe(state =>
                {
                    var selectedMessageTemplate = state.MessagesState.SelectedMessageTemplate;
                    _hasPresetTemplateSelected = selectedMessageTemplate?.IsPresetTemplate == true;
                    _selectedTemplateName = selectedMessageTemplate?.Title;
                });
        }

        private string _GetMessageTitle(int totalMessages, AdviceMessage message)
        {
            // Order is zero-based: Order 0 of 3 messages gives "Title (1/3)".
            return $"{message.Title} ({message.Order + 1}/{totalMessages})";
        }

        public void Update(AdviceMessage message, string messageTail)
        {
            InputMessage = message;
            AdviceMessage.Update(message, messageTail);

            OnPropertyChangedExplicit(nameof(TextMessageTitle));
            // Replaces the canRemove value given at construction: removal is enabled only when no
            // validation entry reports Valid.
            IsRemoveMessageEnabled =
                message.Validations.Validations.None(x => x.Validity.Equals(MessageValidityType.Valid));
        }

        public void Dispose()
        {
            AdviceMessage.Dispose();
            _disposable.Dispose();
        }
    }
}
