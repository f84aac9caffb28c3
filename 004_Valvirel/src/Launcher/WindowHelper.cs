/*
 * Uses Win32 window styles to remove the system menu, and with it the close button, from a WPF
 * window's title bar.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace valviRel.Launcher
{
    public static class WindowHelper
    {
        private const int GWL_STYLE = -16;

        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SYSMENU = 0x80000;
        
        [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        
        public static void RemoveCloseButton(Window window)
        {
            // Deferred to Loaded because the native handle exists only once the window has been
            // created. Clearing WS_SYSMENU in the GWL_STYLE value removes the title-bar close
            // button and the system menu.
            window.Loaded += (sender, args) =>
            {
                var hwnd = new WindowInteropHelper(window).Handle;
                var value = GetWindowLong(hwnd, GWL_STYLE);
                value &= ~WS_SYSMENU;
                SetWindowLong(hwnd, GWL_STYLE, value);
            };
        }
    }
}
