/*
 * An attached bool that ties an element's visibility to its enabled state. Setting it true
 * subscribes to IsEnabledChanged and applies the current state at once. A disabled element is
 * Collapsed and an enabled one Visible. Setting it false unsubscribes and forces Visible.
 */
using System.Windows;

namespace valviRel.UI.Behaviours
{
    public static class CollapseWhenDisabledBehaviour
    {
        public static DependencyProperty CollapseWhenDisabledProperty =
            DependencyProperty.RegisterAttached("CollapseWhenDisabled", typeof(bool),
                typeof(CollapseWhenDisabledBehaviour),
                new PropertyMetadata(false, OnCollapseWhenDisabledPropertyChanged));

        public static bool GetCollapseWhenDisabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(CollapseWhenDisabledProperty);
        }

        public static void SetCollapseWhenDisabled(DependencyObject obj, bool value)
        {
            obj.SetValue(CollapseWhenDisabledProperty, value);
        }

        /// <summary>
        /// The property system calls this only when the value actually changes. Setting true twice
        /// therefore does not subscribe twice.
        /// </summary>
        private static void OnCollapseWhenDisabledPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element && (bool) e.NewValue)
            {
                element.IsEnabledChanged += Element_IsEnabledChanged;
                // Applies the current state now, because no IsEnabledChanged event arrives for an
                // element that is already disabled.
                UpdateVisibility(element);
            }
            else if (d is UIElement element2 && !(bool) e.NewValue)
            {
                element2.IsEnabledChanged -= Element_IsEnabledChanged;
                // Forces Visible even if the element was hidden for an unrelated reason before the
                // property was turned off.
                element2.Visibility = Visibility.Visible;
            }
        }

        private static void Element_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIElement element) UpdateVisibility(element);
        }

        private static void UpdateVisibility(UIElement element)
        {
            // Collapsed rather than Hidden, so a disabled element also gives up its layout space.
            element.Visibility = element.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
