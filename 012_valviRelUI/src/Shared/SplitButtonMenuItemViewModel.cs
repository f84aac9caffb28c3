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
    /// Provides api for usage of <see cref="SplitButtonView"/>. <br/>
    /// This interface provides a <see cref="SplitButtonMenuItemViewModel"/> for the Split Button <br/>
    /// E.g, a <see cref="ISplitButtonMenuItemViewModel"/> might represent "New Immediate Message"
    /// </summary>
    public interface ISplitButtonMenuItemViewModel : IViewModelBase
    {
        /// <summary>
        /// A unique identifier for the menuItem. Useful for comparing menu items and selecting which is displayed as the current item.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// The command to fire when the menu item is selected through a <see cref="ISplitButtonViewModel"/> that contains this <see cref="ISplitButtonMenuItemViewModel"/>
        /// </summary>
        ICommand OnSelectAction { get; }

        /// <summary>
        /// The command to fire if user clicks the menu item <br/>
        /// Currently this is executed asynchronously
        /// </summary>
        ICommand OnExecuteAction { get; }

        /// <summary>
        /// The context of the menu item - a friendly name. <br/>
        /// E.g, for the actions "New Immediate Message" and "New Non-Urgent Task" would be "New Immediate Message" and "New Non-Urgent Task"
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Indicates whether <see cref="OnExecuteAction"/> is currently executing.
        /// </summary>
        bool IsExecuting { get; }

        /// <summary>
        /// Text to display in the header - initially set to <see cref="Text"/>
        /// </summary>
        string PrimaryButtonDisplayText { get; set; }

        /// <summary>
        /// If set, used as an explicit tooltip
        /// </summary>
        string TooltipText { get; set; }

        /// <summary>
        /// If set, used as an explicit tooltip for the dropdown toggle button
        /// </summary>
        string ToggleDropdownButtonTooltipText { get; set; }
    }

    /// <summary>
    /// Represents a Split Button Menu Item
    /// </summary>
    public class SplitButtonMenuItemViewModel : ViewModelBase, ISplitButtonMenuItemViewModel
    {
        /// <summary>
        /// A new Guid per instance, so items with equal Text stay distinct as map keys.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Fixed at construction, unlike OnSelectAction, which can be replaced and raises a change
        /// notification.
        /// </summary>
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
        /// With this constructor, selecting the item runs no action of its own.
        /// </summary>
        public SplitButtonMenuItemViewModel(string text, Func<Task> onExecute) : this(text, Actions.Empty, onExecute)
        {
        }

        public SplitButtonMenuItemViewModel(string text, Action onSelect, Func<Task> onExecute)
        {
            Text = text;

            // Starts equal to text but is set on its own afterwards; changing Text later does not
            // update it.
            PrimaryButtonDisplayText = text;

            // An exception from onSelect is logged at Warning level, with a message naming
            // OnSelectAction.
            OnSelectAction = new RelayCommand(() =>
                PerformSafe.Action(
                    onSelect,
                    _CreateCommandErrorLogMessage(nameof(OnSelectAction)), LogEventLevel.Warning
                )
            );

            // IsExecuting stays true for the whole await of onExecute, so bindings can show an
            // action in progress. Exceptions are logged at Warning level.
            OnExecuteAction = new AsyncRelayCommand(async () =>
            {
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
        /// E.g. for OnExecuteAction this gives "SplitButtonMenuItemViewModel: Exception thrown
        /// during OnExecuteAction".
        /// </summary>
        private static string _CreateCommandErrorLogMessage(string commandName)
        {
            return $"{nameof(SplitButtonMenuItemViewModel)}: Exception thrown during {commandName}";
        }
    }
}
