using System;
using valviRel.UI.Webviews;
using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Wpf;

namespace valviRel.UI.WebViews
{
    public class WebViewWindowEventsService : IWebviewWindowEventService
    {
        private System.Windows.Window _window;

        public WebViewWindowEventsService(System.Windows.Window window)
        {
            _window = window;
        }

        /// <summary>
        /// The Closed handler removes the other two handlers, so this window object does not keep
        /// the service's handlers attached after the window closes.
        /// </summary>
        public void RegisterWindowLifecycleEvents()
        {
            _window.Activated += OnActivated;
            _window.StateChanged += MainWindow_StateChanged;
            _window.Closed += (_, _) =>
            {
                _window.Activated -= OnActivated;
                _window.StateChanged -= MainWindow_StateChanged;
            };
        }
        
        /// <summary>
        /// With the inbox WebView hosted in its own windows and launched with app_mode to match the desktop UI,
        /// we can't use the WPF window's hotkeys to shown and hide the inbox window like before.
        /// We can manually hide the window, but if we don't minimise it as well, the UI would continue to show in the Windows taskbar,
        /// but when clicked doesn't do anything.
        /// Furthermore, since the app_mode window uses a different process to the WPF window, when the inbox window is minimised and you then click the Chain icon
        /// in the taskbar, Windows' default behaviour is that it shouldn't restore the window.
        /// To address the above points, we need to:
        ///   1) minimise the WebView window when the WPF window is minimised
        ///   2) restore the WebView window when the WPF window is restored
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs args)
        {
            System.Windows.Window window = (System.Windows.Window)sender;
            
            // Find the *first* WebView encountered, it assumes this is the inbox WebView window.
            WebviewView webview = window.FindFirstChild<WebviewView>();

            webview.Visibility = window.WindowState == System.Windows.WindowState.Minimized? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        private void OnActivated(object sender, EventArgs args)
        {
            var window = (System.Windows.Window)sender;
            // Showing in the taskbar on every activation means the window can be found again after
            // it has been hidden.
            window.ShowInTaskbar = true;
            
            // Focus moves to the WebView2 only when the window is topmost, focused and holds
            // keyboard focus. BeginInvoke queues the Focus call until activation has finished.
            if (WindowTopMostAndFocusedHelper.IsWindowTopMostAndFocusedSafe(window) == true
                && window.IsKeyboardFocusWithin)
            {
                var webview = window.FindFirstChild<WebView2>();
                webview?.Dispatcher.BeginInvoke(new Action(() => webview.Focus()));
            }
        }
    }
}
