/*
 * Lets XAML set the padding of the Border named PART_BadgeContainer inside a control's template.
 * It works like the corner-radius behaviour: it defers to the first Loaded event while the element
 * is not loaded, and applies at once otherwise. Applying builds the template, locates the Border,
 * removes any binding on its Padding and writes the current attached Thickness as a local value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace valviRel.UI.Behaviours
{
    public static class BadgePaddingBehaviour
    {
        /// <summary>
        /// Defaults to a Thickness of 0, so setting 0 explicitly triggers no apply.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty =
            DependencyProperty.RegisterAttached("Padding", typeof(Thickness), typeof(BadgePaddingBehaviour), new PropertyMetadata(new Thickness(0), OnPaddingChanged));

        public static void SetPadding(DependencyObject element, Thickness value)
        {
            element.SetValue(PaddingProperty, value);
        }

        public static Thickness GetPadding(DependencyObject element)
        {
            return (Thickness)element.GetValue(PaddingProperty);
        }

        private static void OnPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element)) return;
            // Waits for load because the template part is not guaranteed to exist before then.
            if (!element.IsLoaded)
            {
                element.Loaded += OnElementLoaded;
            }
            else
            {
                ApplyPadding(element);
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;
            // Detaches first, so the padding is applied once on the first load and reloads do not
            // repeat it.
            element.Loaded -= OnElementLoaded;
            ApplyPadding(element);
        }

        private static void ApplyPadding(FrameworkElement control)
        {
            // Non-Control elements and Controls without a template are ignored, and nothing is
            // thrown.
            if (!(control is Control buttonControl) || buttonControl.Template == null)
                return;

            buttonControl.ApplyTemplate();
            // If the template has no Border with this name, the padding is not applied anywhere.
            if (buttonControl.Template.FindName("PART_BadgeContainer", buttonControl) is Border badgeContainer)
            {
                BindingOperations.ClearBinding(badgeContainer, Border.PaddingProperty);
                // Reads the attached value at apply time, so the last value set before load is the
                // one used.
                badgeContainer.Padding = GetPadding(control);
            }
        }
    }
}
