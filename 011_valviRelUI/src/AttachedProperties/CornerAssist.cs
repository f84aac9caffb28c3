/*
 * Declares an attached CornerRadius property that any DependencyObject can carry, read and written
 * through GetCornerRadius and SetCornerRadius.
 */
using System.Windows;

namespace valviRel.UI.AttachedProperties
{
    public static class CornerAssist
    {
        /// <summary>
        /// default(CornerRadius) has all four radii at zero, giving square corners where unset.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(CornerAssist), new PropertyMetadata(default(CornerRadius)));

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) => element.SetValue(CornerRadiusProperty, value);

        public static CornerRadius GetCornerRadius(DependencyObject element) => (CornerRadius)element.GetValue(CornerRadiusProperty);
    }
}
