/*
 * Lets XAML set the corner radius of the Border named PART_BadgeContainer inside a control's
 * template. When the value changes before the element has loaded, the work waits for the Loaded
 * event, because the template parts may not exist yet. Otherwise it runs at once. Applying builds
 * the template, finds the Border, removes any binding on its CornerRadius and writes the current
 * attached value as a local value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace valviRel.UI.Behaviours
{
    public static class BadgeCornerBehaviour
    {
        /// <summary>
        /// Defaults to a radius of 0 on every corner, and setting 0 on an element calls no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(BadgeCornerBehaviour), new PropertyMetadata(new CornerRadius(0), OnCornerRadiusChanged));

        public static void SetCornerRadius(DependencyObject element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        public static CornerRadius GetCornerRadius(DependencyObject element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement frameworkElement)) return;

            // Before load, the template parts may not exist yet, so FindName would find nothing.
            if (!frameworkElement.IsLoaded)
            {
                frameworkElement.Loaded += OnElementLoaded;
            }
            else
            {
                ApplyCornerRadius(frameworkElement);
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element)) return;
            // Unsubscribes before applying, so the radius is applied on the first load only and
            // not again on later reloads.
            element.Loaded -= OnElementLoaded;
            ApplyCornerRadius(element);
        }

        private static void ApplyCornerRadius(FrameworkElement element)
        {
            // Only templated Controls are affected. Any other FrameworkElement, or a Control
            // without a template, is silently left alone.
            if (!(element is Control control) || control.Template == null)
                return;

            // ApplyTemplate builds the visual tree if needed, so FindName can resolve the named
            // part.
            control.ApplyTemplate();
            if (control.Template.FindName("PART_BadgeContainer", control) is Border badgeContainer)
            {
                BindingOperations.ClearBinding(badgeContainer, Border.CornerRadiusProperty);
                // Reads the attached value now rather than the changed value, so a deferred apply
                // uses the latest value set before load.
                badgeContainer.CornerRadius = GetCornerRadius(control);
            }
        }
    }
}
