/*
 * An attached bool that asks UIHelpers.TryScrollToCenter to scroll the element into the centre of
 * its view when the value becomes true.
 */
using System.Windows;

namespace valviRel.UI.Behaviours
{
    public static class ScrollToBehaviour
    {
        public static readonly DependencyProperty IsCenterScrollProperty = DependencyProperty.RegisterAttached(
            "IsCenterScroll", typeof(bool), typeof(ScrollToBehaviour),
            new UIPropertyMetadata(false, OnIsCenterScrollPropertyChanged));

        public static bool GetIsCenterScroll(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsCenterScrollProperty);
        }

        public static void SetIsCenterScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCenterScrollProperty, value);
        }

        private static void OnIsCenterScrollPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Setting false does nothing. Since callbacks run only on change, the value must
            // return to false before the next true scrolls again.
            if (!(bool) e.NewValue) return;

            // Passes null when the target is not a FrameworkElement, together with the fixed
            // argument 600.
            UIHelpers.TryScrollToCenter(d as FrameworkElement, 600);
        }
    }
}
