/*
 * Turns a ComboBox into a type-to-filter box. On load it finds the template's editable TextBox and
 * makes the combo editable with built-in text search off. It then subscribes to focus, text and
 * selection changes. Typing filters items by a case-insensitive substring match on each item's
 * ToString and opens the drop-down while matches exist. The combo's Tag carries a two-state flag
 * shared between the handlers. When an item is picked, the selection handler sets "Selection". The
 * text change that the combo then makes itself is skipped, and the flag returns to "TextInput".
 * References to the wired controls and handlers are kept, so a later load can unsubscribe before
 * wiring again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Behaviours
{
    public class SearchableComboBoxBehaviour : BehaviourBase<ComboBox>
    {
        private TextBox _textBox;
        private ComboBox _comboBox;
        private RoutedEventHandler _gotFocusHandler;
        private TextChangedEventHandler _textChangedHandler;
        private SelectionChangedEventHandler _selectionChangedHandler;

        protected override void OnSetup()
        {
            var targetComboBox = AssociatedObject;
            // FindName returns null before the template is applied, and the method then exits
            // without changing the combo.
            var textBoxTemplate = targetComboBox?.Template.FindName("PART_EditableTextBox", targetComboBox);
            if (!(textBoxTemplate is TextBox targetTextBox)) return;

            // Starts the Tag flag in its typing state, and OnTextChanged relies on Tag being
            // non-null.
            targetComboBox.Tag = "TextInput";
            targetComboBox.StaysOpenOnEdit = true;
            targetComboBox.IsEditable = true;
            targetComboBox.IsTextSearchEnabled = false;
            
            // Handlers from an earlier setup are removed first, so repeated loads do not stack
            // them.
            if (_textBox != null)
            {
                _textBox.GotFocus -= _gotFocusHandler;
                _textBox.TextChanged -= _textChangedHandler;
            }
            if (_comboBox != null)
                _comboBox.SelectionChanged -= _selectionChangedHandler;

            _textBox = targetTextBox;
            _comboBox = targetComboBox;
            // The lambdas capture this load's combo and text box, and the fields keep them so they
            // can be removed later.
            _gotFocusHandler = (o, args) => OnGotFocus(targetComboBox);
            _textChangedHandler = (o, args) => OnTextChanged(o, targetComboBox, targetTextBox);
            _selectionChangedHandler = (o, args) => OnSelectionChanged(o);

            targetTextBox.GotFocus += _gotFocusHandler; 
            
            targetTextBox.TextChanged += _textChangedHandler;

            targetComboBox.SelectionChanged += _selectionChangedHandler;
        }
        
        #region OnSetup Events

        private static void OnGotFocus(ComboBox targetComboBox)
        {
            targetComboBox.IsDropDownOpen = true;
        }

        private static void OnTextChanged(object o, ComboBox targetComboBox, TextBox targetTextBox)
        {
            var searchText = ((TextBox) o).Text;

            // This text change came from picking an item, so the filter is left alone and the flag
            // is reset for the next keystroke.
            if (targetComboBox.Tag.ToString() == "Selection")
            {
                targetComboBox.Tag = "TextInput";
                return;
            }

            // Typing over a shown selection clears it. Clearing changes the box's text, so the
            // typed text is then written back.
            if (targetComboBox.SelectionBoxItem != null)
            {
                targetComboBox.SelectedItem = null;
                targetTextBox.Text = searchText;
            }

            if (searchText.IsNullEmptyOrWhiteSpace())
            {
                // Empty or whitespace text removes the filtering by letting every item through.
                targetComboBox.Items.Filter = item => true;
                targetComboBox.SelectedItem = null;
            }
            else
            {
                targetComboBox.Items.Filter = filterItem =>
                    filterItem?.ToString().IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) >= 0;
                targetComboBox.IsDropDownOpen = targetComboBox.HasItems;
                // int.MaxValue puts the caret at the end of the text so typing continues after the
                // restored text.
                targetTextBox.CaretIndex = int.MaxValue;
            }
        }

        private static void OnSelectionChanged(object o)
        {
            // A change to no selection leaves the flag unchanged.
            if (!(o is ComboBox targetComboBox) || targetComboBox.SelectedItem == null)
                return;
            targetComboBox.Tag = "Selection";
        }
        #endregion
    }
}
