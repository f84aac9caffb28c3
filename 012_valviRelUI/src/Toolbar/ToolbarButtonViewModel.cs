using System;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// One toolbar button: its command, icon, badge and spinner. The subscriptions made by
    /// fnCreateDispose (badges, notifications) live as long as the button and end on Dispose.
    /// </summary>
    public class ToolbarButtonViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _disposable;
        private bool _isEnabled;
        private bool _isSpinnerActive;
        private bool _showPurpleBadge;
        private string _badgeDisplay;

        private ToolbarButtonViewModel(bool isVisible, bool isEnabled, bool isSpinnerActive, ICommand command, ImageSource icon,
            Func<ToolbarButtonViewModel, IDisposable> fnCreateDispose)
        {
            IsVisible = isVisible;
            _isEnabled = isEnabled;
            _isSpinnerActive = isSpinnerActive;
            Command = command;
            Icon = icon;
            _disposable = fnCreateDispose?.Invoke(this);
        }

        public static ToolbarButtonViewModel CreateEmpty() => new ToolbarButtonViewModel(false, false, false, null, null, null);

        public static ToolbarButtonViewModel CreateVisible(ICommand command, ImageSource iconUri, Func<ToolbarButtonViewModel, IDisposable> fnCreateDispose) =>
            new ToolbarButtonViewModel(true, true, false, command, iconUri, fnCreateDispose);

        public static ToolbarButtonViewModel CreateVisibleDisabled(bool isSpinnerActive, ImageSource icon, Func<ToolbarButtonViewModel, IDisposable> fnCreateDispose = null) =>
            new ToolbarButtonViewModel(true, false, isSpinnerActive, null, icon, fnCreateDispose);

        public bool IsVisible { get; }
        public ICommand Command { get; }
        public ImageSource Icon { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => SetProperty(ref _isSpinnerActive, value);
        }

        public bool ShowPurpleBadge
        {
            get => _showPurpleBadge;
            set => SetProperty(ref _showPurpleBadge, value);
        }

        /// <summary>
        /// Null when there is no count to show.
        /// </summary>
        public string BadgeDisplay
        {
            get => _badgeDisplay;
            set => SetProperty(ref _badgeDisplay, value);
        }

        public void Dispose() => _disposable?.Dispose();
    }
}
