using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// A toolbar row with a title, helper text and an optional link; choosing it runs onChoose.
    /// Warning and error rows get a coloured border.
    /// </summary>
    public class ToolbarItemViewModel : ViewModelBase, IToolbarItemViewModel
    {
        public enum ItemType
        {
            Normal,
            Loading,
            Warning,
            Error
        }

        private bool _isSpinnerActive;

        public ToolbarItemViewModel(string title, string helperText, string toolTip, string linkText, bool showIsLoading, ItemType itemType, Func<Task> onChoose)
        {
            Title = title;
            HelperText = helperText;
            ToolTip = toolTip;
            LinkText = linkText;
            Type = itemType;
            Command = new AsyncRelayCommand(() => onChoose?.Invoke() ?? Task.CompletedTask);
            BorderBrush = itemType switch
            {
                ItemType.Warning => BrushesHelper.Orange.Intensity100,
                ItemType.Error => BrushesHelper.Red.Intensity100,
                _ => Brushes.Transparent
            };
            _isSpinnerActive = showIsLoading && itemType == ItemType.Loading;
        }

        public ItemType Type { get; }
        public string Title { get; }
        public string ToolTip { get; }
        public string HelperText { get; }
        public ICommand Command { get; }
        public Brush BorderBrush { get; }
        public string LinkText { get; }
        public bool IsEnabled => true;
        public string BadgeDisplay => null;
        public Brush BadgeDisplayBrush => Brushes.Transparent;
        public string LabelText => null;

        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => SetProperty(ref _isSpinnerActive, value);
        }
    }
}
