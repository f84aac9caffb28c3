/*
 * View model for a split button that has an optional list of alternative actions. The main command
 * and every drop-down item's command come from one factory. Each command checks its can-execute
 * function, puts this button into a busy state (progress text, disabled, spinner, inactive
 * background) and awaits the async action. It then restores the previous text and background,
 * passes the result to the shared post-command callback, and recomputes backgrounds. Backgrounds
 * are refreshed only there and in OnChange, so the owner must call OnChange whenever the
 * can-execute conditions may have changed.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public class DropDownButtonViewModel : ViewModelBase, IDropDownButtonViewModel
    {
        private readonly Brush _inActiveBackground;
        private readonly Brush _activeBackground;

        private Brush _background;
        private string _content;
        private bool _isEnabled;
        private readonly Func<bool> _fnCanExecute;
        private bool _isSpinnerActive;
        private readonly string _whilePerformingCommand;

        /// <summary>
        /// Placeholder with transparent brushes, empty text, a disabled state and no drop-down
        /// items. Its command returns before doing anything because its can-execute function always
        /// returns false.
        /// </summary>
        public static DropDownButtonViewModel CreateEmpty()
        {
            return new DropDownButtonViewModel(Brushes.Transparent,
                                               Brushes.Transparent,
                                               Brushes.Transparent,
                                               string.Empty,
                                               string.Empty,
                                               false,
                                               () => false,
                                               () => Task.FromResult(false),
                                               Actions.Empty,
                                               ImmutableArray<(string title, Func<bool> fnCanExecute, Func<Task<bool>> fnCommand)>.
                                                   Empty);
        }

        /// <summary>
        /// Names the item property that the drop-down list shows for each entry. Items take that
        /// text from each tuple's title.
        /// </summary>
        public string DisplayMemberPath { get; } = "Title";

        public DropDownButtonViewModel(Brush foreground,
                                       Brush activeBackground,
                                       Brush inActiveBackground,
                                       string content,
                                       string whilePerformingCommand,
                                       bool isEnabled,
                                       Func<bool> fnCanExecute,
                                       Func<Task<bool>> fnCommand,
                                       Action<bool> fnPostCommand,
                                       ImmutableArray<(string title, Func<bool> fnCanExecute, Func<Task<bool>> fnCommand)> dropDownSourceData)
        {
            _inActiveBackground = inActiveBackground;
            _activeBackground = activeBackground;
            Foreground = foreground;
            // The button always starts with the inactive brush, whatever fnCanExecute would
            // return. The active brush appears only after OnChange runs or a command finishes.
            _background = _inActiveBackground;
            _content = content;
            _isEnabled = isEnabled;
            _fnCanExecute = fnCanExecute;
            _isSpinnerActive = false;
            // A null progress text becomes empty, so Content is never set to null while a command
            // runs.
            _whilePerformingCommand = whilePerformingCommand ?? string.Empty;
            Command = _CreateCommand(fnCanExecute, fnCommand, fnPostCommand);
            // Each item's command is built by this instance's factory and shares fnPostCommand.
            // Running a drop-down item therefore also changes this button's Content, spinner and
            // enabled state.
            DropDownSource = dropDownSourceData.
                                ToImmutableArray(x => new DropDownButtonItem(x.title, 
                                                                             foreground, 
                                                                             activeBackground, 
                                                                             inActiveBackground,
                                                                             x.fnCanExecute,
                                                                             _CreateCommand(x.fnCanExecute, x.fnCommand, fnPostCommand)));
        }

        public Brush Foreground { get; }
        public Brush Background {
            get => _background; 
            private set => SetProperty(ref _background, value);
        }

        public string Content {
            get => _content;
            private set => SetProperty(ref _content, value);
        }

        public ICommand Command { get; }

        public bool IsEnabled {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        public bool IsSpinnerActive {
            get => _isSpinnerActive;
            private set => SetProperty(ref _isSpinnerActive, value);
        }

        public bool AnyDropOptions => DropDownSource.Any();
        
        public ImmutableArray<DropDownButtonItem> DropDownSource { get; }

        public void OnChange()
        {
            _OnChange();
        }

        private void _OnChange()
        {
            // Only the main button's background follows _fnCanExecute. Each item refreshes its own
            // state through its OnChange.
            Background = _fnCanExecute() ? _activeBackground : _inActiveBackground;
            DropDownSource.ForEach(x => x.OnChange());
        }

        private AsyncRelayCommand _CreateCommand(Func<bool> fnCanExecute,
                                                 Func<Task<bool>> fnCommand,
                                                 Action<bool> fnPostCommand)
        {
            return new AsyncRelayCommand(async () =>
            {
                // The condition is checked again when the command runs, so the action cannot run
                // once its condition no longer holds. Returning here also skips fnPostCommand and
                // _OnChange.
                if (!fnCanExecute())
                {
                    return;
                }

                // These snapshots let the finally block put back the text and background that were
                // shown before the busy state.
                var snapContent = Content;
                var snapBackground = Background;

                Content = _whilePerformingCommand;
                IsEnabled = false;
                IsSpinnerActive = true;
                Background = _inActiveBackground;
                // success stays false if fnCommand throws, so fnPostCommand reports failure before
                // the exception leaves the command.
                var success = false;
                try
                {
                    success = await fnCommand();
                }
                finally
                {
                    Background = snapBackground;
                    IsSpinnerActive = false;
                    // IsEnabled is set to true here rather than restored from a snapshot.
                    IsEnabled = true;
                    Content = snapContent;

                    // The callback runs before _OnChange, so the can-execute checks that recompute
                    // backgrounds see any state the callback changed.
                    fnPostCommand(success);
                    _OnChange();
                }
            });
        }
    }
}
