/*
 * An attached bool that gives an element keyboard focus when it is set to true. For a TextBox, it
 * also moves the caret to the end of the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserControl = System.Windows.Controls.UserControl;

namespace valviRel.UI.Behaviours
{
    public static class FocusBehaviour
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused", typeof(bool), typeof(FocusBehaviour),
            new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Only a change to true acts, and setting false does not remove focus. Because the
        /// callback runs only on change, the value must go back to false before another true
        /// refocuses.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A direct cast, so attaching this to a non-UIElement throws.
            var uiElement = (UIElement) d;
            if (!(bool) e.NewValue) return;

            Keyboard.Focus(uiElement);

            if (uiElement is TextBox textBox) textBox.CaretIndex = textBox.Text.Length;
        }
    }
}
