/*
 * Backs a send button. Its command marks a send as in progress, runs the send callback through
 * PerformSafe with the latest record-write flag, then clears the mark. Enabled combines that mark
 * with a flag derived from statuses. The record-write flag comes from a subscription, observed on
 * the dispatcher when a scheduler provider is given, which Dispose ends. SetAdviceStatusProperties
 * recomputes enabled, visible, error and warning state from each batch of statuses.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public class PatientAdviceButtonViewModel : ViewModelBase, IPatientAdviceButtonViewModel, IDisposable
    {
        /// <summary>
        /// Subscription feeding _canWriteToRecord; released in Dispose.
        /// </summary>
        private readonly IDisposable _disposable;

        /// <summary>
        /// True while the send command runs, so Enabled reads false for the whole send.
        /// </summary>
        private bool _isSendingSms = false;

        /// <summary>
        /// Starts false, so Enabled stays false until the first SetAdviceStatusProperties call.
        /// </summary>
        private bool _buttonStatusIsEnabled;
        private bool _visible;
        /// <summary>
        /// Latest value pushed by obsCanWriteToRecord; false until the first value arrives.
        /// </summary>
        private bool _canWriteToRecord;

        public static PatientAdviceButtonViewModel Create(Func<bool, Task> fnSendMessage, IObservable<bool> obsCanWriteToRecord, IDesktopSchedulerProvider schedulerProvider)
        {
            return new PatientAdviceButtonViewModel(fnSendMessage, obsCanWriteToRecord, schedulerProvider);
        }

        public static PatientAdviceButtonViewModel CreateMock()
        {
            // With a null scheduler provider the constructor subscribes without ObserveOn, and
            // Observable.Return emits during Subscribe, so the write flag is already true once
            // construction ends.
            return new PatientAdviceButtonViewModel(x => Task.CompletedTask, Observable.Return(true), null);
        }

        protected PatientAdviceButtonViewModel(Func<bool, Task> fnSendMessage, IObservable<bool> obsCanWriteToRecord, IDesktopSchedulerProvider schedulerProvider)
        {
            Button = new ButtonImageViewModel(
                new AsyncRelayCommand(async () =>
                {
                    // Set before awaiting so observers see Enabled turn false while the send is
                    // pending.
                    _MarkSendStart();
                    await PerformSafe.ActionTask(
                        () => fnSendMessage(_canWriteToRecord),
                        $"{nameof(PatientAdviceButtonViewModel)}: Sending Message");
                    _MarkSendComplete();
                }),
                true,
                "Send",
                null);

            // Without a scheduler provider, values are handled on whichever thread the source
            // pushes them.
            _disposable = (schedulerProvider == null ? obsCanWriteToRecord : obsCanWriteToRecord.ObserveOn(schedulerProvider.Dispatcher))
              .Subscribe(canWriteToRecord =>
              {
                  _canWriteToRecord = canWriteToRecord;
              });

            _visible = true;
            _buttonStatusIsEnabled = false;
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public ButtonImageViewModel Button { get; }

        public ICommand Command => Button.Command;

        public bool Visible
        {
            get => _visible;
            private set => SetProperty(ref _visible, value);
        }

        /// <summary>
        /// Computed, so changes to either input must be announced through
        /// _NotifyEnabledStateUpdated.
        /// </summary>
        public bool Enabled => _buttonStatusIsEnabled && !_isSendingSms;

        private ImmutableArray<string> _errors = ImmutableArray<string>.Empty;
        public ImmutableArray<string> Errors
        {
            get => _errors;
            private set => SetProperty(ref _errors, value);
        }

        private bool _showErrors;
        public bool ShowErrors
        {
            get => _showErrors;
            private set => SetProperty(ref _showErrors, value);
        }

        private ImmutableArray<string> _warnings = ImmutableArray<string>.Empty;
        public ImmutableArray<string> Warnings
        {
            get => _warnings;
            private set
            {
                SetProperty(ref _warnings, value);
            }
        }

        private bool _showWarnings;
        public bool ShowWarnings
        {
            get => _showWarnings;
            private set
            {
                SetProperty(ref _showWarnings, value);
            }
        }

        public void SetAdviceStatusProperties(ImmutableArray<AdviceButtonStatus> statuses)
        {
            // Keeps, in input order, the texts of one type, dropping null, empty or
            // whitespace-only texts.
            ImmutableArray<string> GetDisplayFor(AdviceButtonStatusTextType adviceButtonStatusTextType) =>
                statuses.Where(x => x.StatusTextType == adviceButtonStatusTextType && !x.StatusText.IsNullEmptyOrWhiteSpace())
                        .ToImmutableArray(x => x.StatusText);

            // True only when every status is enabled; an empty batch gives true, while [enabled,
            // disabled] gives false.
            _buttonStatusIsEnabled = statuses.None(x => !x.IsEnabled);
            _NotifyEnabledStateUpdated();

            Errors = GetDisplayFor(AdviceButtonStatusTextType.Error);
            ShowErrors = Errors.Any();

            Warnings = GetDisplayFor(AdviceButtonStatusTextType.Warning);
            ShowWarnings = Warnings.Any();

            // Same rule as enabled: any single hidden status hides the button, and an empty batch
            // leaves it visible.
            Visible = statuses.None(x => !x.IsVisible);
        }

        private void _MarkSendStart()
        {
            _isSendingSms = true;
            _NotifyEnabledStateUpdated();
        }

        private void _MarkSendComplete()
        {
            _isSendingSms = false;
            _NotifyEnabledStateUpdated();
        }

        /// <summary>
        /// Enabled has no setter, so its change is raised explicitly.
        /// </summary>
        private void _NotifyEnabledStateUpdated()
        {
            OnPropertyChangedExplicit(nameof(Enabled));
        }
    }
}
