using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared.Utils;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// How much of a view's window the user can see: on top and focused, partly visible, or hidden
    /// (minimised, or wholly covered by one window above it).
    /// </summary>
    public static class WindowOverlapHelper
    {
        private static readonly TimeSpan _recheckPeriod = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Checked on the window's own events and every second (other windows moving raise none),
        /// emitting only changes. Must be subscribed from the UI thread; a view with no window
        /// never emits.
        /// </summary>
        public static IObservable<WindowVisibility> GetObservableIsWindowFullyHidden(FrameworkElement view)
        {
            var window = view.FindParent<Window>();
            if (window == null)
                return Observable.Never<WindowVisibility>();

            var uiScheduler = DispatcherScheduler.Current;
            return window.GetWindowStateChangeTicks()
                .Merge(Observable.Interval(_recheckPeriod, uiScheduler).Select(_ => Unit.Instance))
                .StartWith(Unit.Instance)
                .ObserveOn(uiScheduler)
                .Select(_ => _GetVisibility(window))
                .DistinctUntilChangedReference();
        }

        private static WindowVisibility _GetVisibility(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (!window.IsVisible || window.WindowState == WindowState.Minimized || handle == IntPtr.Zero)
                return WindowVisibility.WindowFullyHidden;
            if (window.IsActive && WindowProcessHelper.GetForegroundWindow() == handle)
                return WindowVisibility.TopMost;
            return _IsCoveredByAWindowAbove(handle) ? WindowVisibility.WindowFullyHidden : WindowVisibility.AnyOfWindowVisible;
        }

        /// <summary>
        /// Walks up the z-order from the window: covered when one visible, not minimised window
        /// above it holds its whole rectangle.
        /// </summary>
        private static bool _IsCoveredByAWindowAbove(IntPtr handle)
        {
            if (!GetWindowRect(handle, out var own))
                return false;
            for (var above = GetWindow(handle, _gwHwndPrev); above != IntPtr.Zero; above = GetWindow(above, _gwHwndPrev))
            {
                if (IsWindowVisible(above) && !IsIconic(above) && GetWindowRect(above, out var other)
                    && other.Left <= own.Left && other.Top <= own.Top && other.Right >= own.Right && other.Bottom >= own.Bottom)
                    return true;
            }
            return false;
        }

        private const uint _gwHwndPrev = 3;

        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out Rect rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr hWnd);
    }
}
