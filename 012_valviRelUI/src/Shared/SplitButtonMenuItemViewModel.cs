/*
 * Wraps a select callback and an async execute callback as commands for one entry of a split
 * button, along with bindable text and a busy flag. The select command runs its callback through
 * PerformSafe.Action with a warning-level log message. The execute command sets IsExecuting,
 * awaits its callback through PerformSafe.ActionTask the same way, then clears the flag. Id is a
 * fresh Guid per instance, and the split button view model uses it to look items up.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;

using valviRel.UI.Annotations;

namespace valviRel.UI.Shared
{

    /// <summary>
    /// Represents a Split Button Menu Item
    /// </summary>
    public class SplitButtonMenuItemViewModel : ViewModelBase, ISplitButtonMenuItemViewModel
    {
        /// <summary>
        /// Each instance gets a new Guid, so two items built with the same text still have distinct
        /// Ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public ICommand OnExecuteAction { get; }

        private ICommand _onSelectAction;

        public ICommand OnSelectAction
        {
            get => _onSelectAction;
            set => this.SetProperty(ref _onSelectAction, value);
        }

        public string Text
        {
            get => _text;
            set => this.SetProperty(ref _text, value);
        }

        public string TooltipText
        {
            get => _tooltipText;
            set => this.SetProperty(ref _tooltipText, value);
        }

        public string ToggleDropdownButtonTooltipText
        {
            get => _toggleDropdownButtonTooltipText;
            set => this.SetProperty(ref _toggleDropdownButtonTooltipText, value);
        }

        public bool IsExecuting
        {
            get => _isExecuting;
            private set => this.SetProperty(ref _isExecuting, value);
        }

        public string PrimaryButtonDisplayText
        {
            get => _primaryButtonDisplayText;
            set => this.SetProperty(ref _primaryButtonDisplayText, value);
        }

        private bool _isExecuting;
        private string _primaryButtonDisplayText;
        private string _text;
        private string _tooltipText;
        private string _toggleDropdownButtonTooltipText;

        /// <summary>
        /// Passes Actions.Empty as the select callback, so selecting this item does no select work
        /// of its own.
        /// </summary>
        public SplitButtonMenuItemViewModel(string text, Func<Task> onExecute) : this(text, Actions.Empty, onExecute)
        {
        }

        public SplitButtonMenuItemViewModel(string text, Action onSelect, Func<Task> onExecute)
        {
            Text = text;

            // PrimaryButtonDisplayText starts out equal to Text, but each property can be set
            // independently afterwards.
            PrimaryButtonDisplayText = text;

            OnSelectAction = new RelayCommand(() =>
                PerformSafe.Action(
                    onSelect,
                    _CreateCommandErrorLogMessage(nameof(OnSelectAction)), LogEventLevel.Warning
                )
            );

            OnExecuteAction = new AsyncRelayCommand(async () =>
            {
                // IsExecuting brackets the awaited callback so bound views can reflect the work;
                // it is reset only after PerformSafe.ActionTask returns.
                IsExecuting = true;
                await PerformSafe.ActionTask(
                    onExecute,
                    _CreateCommandErrorLogMessage(nameof(OnExecuteAction)),
                    LogEventLevel.Warning
                );
                IsExecuting = false;
            });
        }

        /// <summary>
        /// Builds the message logged by PerformSafe; for the execute command it reads
        /// "SplitButtonMenuItemViewModel: Exception thrown during OnExecuteAction".
        /// </summary>
        private static string _CreateCommandErrorLogMessage(string commandName)
        {
            return $"{nameof(SplitButtonMenuItemViewModel)}: Exception thrown during {commandName}";
        }
    }
}
