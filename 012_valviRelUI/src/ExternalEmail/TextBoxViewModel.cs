using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.Shared.Components.Forms
{
    /// <summary>
    /// A form text box (Shared/Components/Forms/TextBox.xaml): its text, watermark and error
    /// state, with the owner told of edits, keys, clicks, focus loss and the clear button.
    /// </summary>
    public class TextBoxViewModel : ViewModelBase, ITextBoxViewModelForDesigner
    {
        private readonly Action<Key, ModifierKeys> _onKeyDown;
        private readonly Action _onLostKeyboardFocus;
        private readonly Action _onMouseLeftButtonDown;
        private readonly Func<string, Task> _onTextChanged;
        private readonly Func<ImageSource> _getInnerRightIcon;
        private string _text;
        private bool _inErrorState;
        private bool _hasFocus;
        private bool _iconHasMouseOver;

        public TextBoxViewModel(
            string placeholderText,
            string text = null,
            bool readOnly = false,
            Action<Key, ModifierKeys> onKeyDown = null,
            Action onLostKeyboardFocus = null,
            Action onMouseLeftButtonDown = null,
            Func<string, Task> onTextChanged = null,
            Action onClearTapped = null,
            Func<ImageSource> getInnerRightIcon = null,
            Func<ImageSource> getInnerLeftIcon = null)
        {
            Watermark = placeholderText;
            _text = text;
            ReadOnly = readOnly;
            _onKeyDown = onKeyDown;
            _onLostKeyboardFocus = onLostKeyboardFocus;
            _onMouseLeftButtonDown = onMouseLeftButtonDown;
            _onTextChanged = onTextChanged;
            _getInnerRightIcon = getInnerRightIcon;
            LeftIcon = getInnerLeftIcon?.Invoke();
            ClearCommand = new RelayCommand(onClearTapped ?? (() => Text = string.Empty));
        }

        /// <summary>
        /// Every change, typed or set by the owner, is passed on.
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetPropertyWithAction(ref _text, value, x => _onTextChanged?.Invoke(x));
        }

        public string Watermark { get; }

        public bool ReadOnly { get; }

        public bool IsMultiLine => false;

        public bool InErrorState
        {
            get => _inErrorState;
            set => SetPropertyWithAction(ref _inErrorState, value, _ => OnPropertyChanged(nameof(BorderBrush)));
        }

        public bool HasFocus
        {
            get => _hasFocus;
            private set => SetProperty(ref _hasFocus, value);
        }

        public bool IconHasMouseOver
        {
            get => _iconHasMouseOver;
            set => SetProperty(ref _iconHasMouseOver, value);
        }

        public SolidColorBrush BorderBrush => InErrorState ? Brushes.Red : Brushes.Gray;

        public int BorderThickness => 1;

        public int BorderPadding => 0;

        public ImageSource Icon => _getInnerRightIcon?.Invoke();

        public ImageSource LeftIcon { get; }

        public ICommand ClearCommand { get; }

        public void OnKeyDown(Key key, ModifierKeys modifierKeys) => _onKeyDown?.Invoke(key, modifierKeys);

        public void OnMouseLeftButtonDown() => _onMouseLeftButtonDown?.Invoke();

        public void OnGotKeyboardFocus() => HasFocus = true;

        public void OnLostKeyboardFocus()
        {
            HasFocus = false;
            _onLostKeyboardFocus?.Invoke();
        }
    }
}
