/*
 * An attached VerticalOffset that lets XAML or a binding drive a ScrollViewer's vertical scroll
 * position, which ScrollViewer does not allow to be set directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.Behaviours
{
    public class ScrollViewerBehaviour
    {
        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(
          FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }

        /// <summary>
        /// The flow is one way. User scrolling does not write back into this property, so setting
        /// the same value again will not rescroll.
        /// </summary>
        public static DependencyProperty VerticalOffsetProperty =
            DependencyProperty.RegisterAttached("VerticalOffset",
              typeof(double),
              typeof(ScrollViewerBehaviour),
              new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));
        private static void OnVerticalOffsetChanged(
          DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = target as ScrollViewer;
            // Targets that are not a ScrollViewer are silently ignored.
            scrollViewer?.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
