/*
 * Routed handlers for focus, mouse and key events on the search box and popup, forwarding them to
 * the view model.
 */
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.SyneNor
{
    public partial class SyneNorView2
    {
        private void UIElement_OnGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var focusManager = _ViewModel?.FocusManager;
            if (focusManager != null && !focusManager.IsFocused)
            {
                focusManager.IsFocused = true;
            }
        }

        private void SearchBox_OnGotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Re-runs the text change before setting the focus flag, and sets IsFocused even when
            // it is already true.
            _ViewModel.TriggerTextChange();
            _ViewModel.FocusManager.IsFocused = true;
        }

        private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AutoCompleteTextBoxHelpers.SearchBox_OnPreviewMouseDown(_ViewModel);
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            _ViewModel?.OnSearchBoxKeyDown(e.Key, Keyboard.Modifiers);
        }

        private void Popup_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking MouseUp handled keeps it from bubbling past the popup.
            e.Handled = true;
        }
    }
}
