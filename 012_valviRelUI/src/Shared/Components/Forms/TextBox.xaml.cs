using System.Windows.Input;

namespace valviRel.UI.Shared.Components.Forms
{
    /// <summary>
    /// The form text box: a bordered text field with an optional icon, bound to an
    /// ITextBoxViewModel. TextBoxControl is the inner WPF text box.
    /// </summary>
    public partial class TextBox
    {
        public TextBox()
        {
            InitializeComponent();
        }

        // The view model hears of keys, clicks and focus through these (its owner's callbacks).
        private TextBoxViewModel _ViewModel => DataContext as TextBoxViewModel;

        private void TextBoxControl_KeyDown(object sender, KeyEventArgs e) => _ViewModel?.OnKeyDown(e.Key, Keyboard.Modifiers);

        private void TextBoxControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => _ViewModel?.OnGotKeyboardFocus();

        private void TextBoxControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) => _ViewModel?.OnLostKeyboardFocus();

        private void TextBoxControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => _ViewModel?.OnMouseLeftButtonDown();
    }
}
