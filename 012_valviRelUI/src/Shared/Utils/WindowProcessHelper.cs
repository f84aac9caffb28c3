using System;
using System.Runtime.InteropServices;

namespace valviRel.UI.Shared.Utils
{
    /// <summary>
    /// Window calls of user32 that WPF does not offer.
    /// </summary>
    public static class WindowProcessHelper
    {
        /// <summary>
        /// Handle of the window the user is working in now (IntPtr.Zero when none has focus).
        /// </summary>
        public static IntPtr GetForegroundWindow() => _GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr _GetForegroundWindow();
    }
}
