/*
 * Reports whether a window is both active and the OS foreground window as a three-state value,
 * where null means some part could not be determined. The subscribe method turns window-state
 * ticks into such values on the UI dispatcher and passes them to a callback. The one-off method
 * computes the same value once. Lookups go through PerformSafe helpers whose nullable results lead
 * to the null case.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using valviRel.UI.Shared.Utils;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.UI
{
    public static class WindowTopMostAndFocusedHelper
    {
        /// <summary>
        /// Returns null when the element has no parent window, so callers must handle a null
        /// subscription. The dispatcher scheduler is taken from the calling thread, and the window
        /// handle is read once here and reused for every tick.
        /// </summary>
        public static IDisposable SubscribeToParentWindowIsTopMostAndFocused(this DependencyObject element, bool addInitialTick,
                                                                             Action<bool?> fnOnWindowIsTopMostAndFocusedChanged)
        {
            var window = element.FindParent<Window>();
            if (window == null)
                return null;

            var uiScheduler = DispatcherScheduler.Current;

            var windowStateChangeTicks = window.GetWindowStateChangeTicks();

            var windowHandle = PerformSafe.PerformNoLogStruct(() => new WindowInteropHelper(window).Handle);

            // With addInitialTick, the current state is computed at once on subscribing instead of
            // waiting for the first event.
            return (addInitialTick ? windowStateChangeTicks.StartWith(Unit.Instance) : windowStateChangeTicks)
                  .ObserveOn(uiScheduler)
                  .Select(_ => _IsWindowTopMostAndFocusedSafe(window, windowHandle))
                  .DistinctUntilChangedStruct()
                  .Subscribe(fnOnWindowIsTopMostAndFocusedChanged);
        }

        public static bool? IsWindowTopMostAndFocusedSafe(this Window window)
        {
            return _IsWindowTopMostAndFocusedSafe(window, PerformSafe.PerformNoLogStruct(() => new WindowInteropHelper(window).Handle));
        }

        private static bool? _IsWindowTopMostAndFocusedSafe(Window window, IntPtr? windowHandle)
        {
            if (!windowHandle.HasValue)
            {
                return null;
            }

            var windowActive = _IsWindowActiveSafe(window);
            if (!windowActive.HasValue)
            {
                return null;
            }

            var windowIsTopMost = _IsWindowTopMostSafe(windowHandle.Value);
            if (!windowIsTopMost.HasValue)
            {
                return null;
            }

            // Reached only when all three inputs are known. For example, an active window that is
            // not the foreground window yields false, not null.
            return windowActive.Value && windowIsTopMost.Value;
        }

        private static bool? _IsWindowActiveSafe(Window window)
        {
            // A null window gives false, not null, because window?.IsActive == true is then false.
            // A minimized, hidden or disabled window also gives false.
            return PerformSafe.PerformWithDefault<bool?>(() => window?.IsActive == true
                                                            && window.IsEnabled
                                                            && window.IsVisible
                                                            && window.IsLoaded
                                                            && window.IsInitialized
                                                            && window.WindowState != WindowState.Minimized,
                                                         null,
                                                         "Get Window Active State");
        }

        private static bool? _IsWindowTopMostSafe(IntPtr windowHandle)
        {
            // Topmost here means the handle equals the current foreground window, not the WPF
            // Topmost property.
            var foregroundWindow = PerformSafe.PerformNoLogStruct(WindowProcessHelper.GetForegroundWindow);

            return foregroundWindow.HasValue
                       ? windowHandle == foregroundWindow.Value
                       : default(bool?);
        }
    }
}
