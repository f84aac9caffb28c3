/*
 * Shows each drop-shadow border only when content lies past that edge: the header shadow once
 * scrolled off the top, the base shadow until the bottom is reached.
 */
using System.Windows;
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient.Compose
{
    public static class DropShadowComposeHelper
    {
        public static void HandleScrollChanged(ScrollChangedEventArgs scrollChangedEventArgs, Border headerBorderDropShadow, Border baseBorderDropShadow) 
        {
            if (scrollChangedEventArgs.OriginalSource is ScrollViewer scrollViewer) 
            {
                headerBorderDropShadow.Visibility = scrollChangedEventArgs.VerticalOffset == 0 ? Visibility.Collapsed : Visibility.Visible;
                // At the bottom, VerticalOffset equals ScrollableHeight; if content fits without
                // scrolling, ScrollableHeight is 0, so both shadows collapse.
                baseBorderDropShadow.Visibility = scrollChangedEventArgs.VerticalOffset >= scrollViewer.ScrollableHeight ? Visibility.Collapsed : Visibility.Visible;
            }
        }        
    }
}
