/*
 * Minimises a webview window instead of closing it when the view model asks for hide-on-close,
 * layered over the shared WebViewWindowEventsService registration. A close-button click minimises
 * the window and drops it from the taskbar. OnClosing then cancels any close request that finds
 * the window minimised, and otherwise records that the window is closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using valviRel.UI.Webviews;
using MahApps.Metro.Controls;
using Serilog;
using Serilog.Context;

namespace valviRel.UI.WebViews
{
    public class HideWebViewWindowEventsService : IWebviewWindowEventService
    {
        private readonly Window _window;
        private readonly IWebviewViewModel _webviewViewModel;
        private bool _isWindowClosing;

        private readonly WebViewWindowEventsService _windowEventsService;

        public HideWebViewWindowEventsService(Window window, IWebviewViewModel webviewViewModel)
        {
            _window = window;
            _webviewViewModel = webviewViewModel;
            _windowEventsService = new WebViewWindowEventsService(_window);
        }

        public void RegisterWindowLifecycleEvents()
        {
            _windowEventsService.RegisterWindowLifecycleEvents();

            var button = _window.FindFirstChild<Button>(x => x.Name == "PART_Close");
            if (button != null)
                button.Click += OnCloseClick;

            _window.Closing += OnClosing;

            // Detaching on Closed releases the handlers that the button and the window hold on
            // this instance.
            _window.Closed += (_, _) =>
            {
                if (button != null)
                    button.Click -= OnCloseClick;
                _window.Closing -= OnClosing;
            };
        }

        private void _MinimiseWindow()
        {
            _window.WindowState = WindowState.Minimized;
            _window.ShowInTaskbar = false;
            _LogWithEnrichers("Minimising");
        }

        private void OnCloseClick(object sender, EventArgs args)
        {
            // No minimising while the error page is visible or once a close has been allowed, so
            // OnClosing finds the window not minimised and lets the close proceed.
            if (_webviewViewModel.HideOnClose && !_isWindowClosing && !_webviewViewModel.IsErrorPageVisible)
                _MinimiseWindow();
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            // Any minimised window has its close cancelled, whether the click handler or the user
            // minimised it.
            if (_window.WindowState == WindowState.Minimized)
            {
                args.Cancel = true;
                return;
            }

            // Blocks later clicks from minimising a window that is already on its way to closing.
            _isWindowClosing = true;
            _LogWithEnrichers("Closing");
        }

        private void _LogWithEnrichers(string message)
        {
            using (LogContext.Push(_window.FindFirstChild<WebviewView>()?.GetWebviewInstanceInformation().CreateLogEventEnrichers() ?? Array.Empty<Serilog.Core.ILogEventEnricher>()))
                Log.Information(message);
        }
    }
}
