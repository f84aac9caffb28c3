/*
 * Merges a window's activation, deactivation, focus changes and preview mouse clicks into one
 * stream of Unit ticks, throttled by Sample. Sample emits the latest tick once per period and
 * nothing for a period with no events. With the default 100 ms, five events inside one period
 * yield a single tick. Subscribing attaches all five handlers, and disposing detaches them.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.UI
{
    public static class WindowStateChangeHelper
    {
        public static IObservable<Unit> GetWindowStateChangeTicks(this Window window, TimeSpan? overrideSamplePeriod = null)
        {
            return Observable
                  .Merge(
                       Observable.FromEventPattern<EventHandler, EventArgs>(
                                          e => window.Activated += e, e => window.Activated -= e)
                                 .Select(x => Unit.Instance),
                       Observable.FromEventPattern<EventHandler, EventArgs>(
                                          e => window.Deactivated += e, e => window.Deactivated -= e)
                                 .Select(x => Unit.Instance),
                       Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                                          e => window.GotFocus += e,
                                          e => window.GotFocus -= e)
                                 .Select(x => Unit.Instance),
                       Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                                          e => window.LostFocus += e,
                                          e => window.LostFocus -= e)
                                 .Select(x => Unit.Instance),
                       Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                                          e => window.PreviewMouseDown += e,
                                          e => window.PreviewMouseDown -= e)
                                 .Select(x => Unit.Instance))
                  .Sample(overrideSamplePeriod ?? TimeSpan.FromMilliseconds(100));
        }
    }
}
