/*
 * Keeps an inbox webview window alive by turning every close request into a minimise: OnClosing
 * cancels the close and removes the window from the taskbar. HideWindow is public, so callers can
 * hide the window the same way without going through Closing.
 */
using System;
using System.Windows;
using valviRel.UI.Webviews;
using MahApps.Metro.Controls;
using Serilog;
using Serilog.Context;

namespace valviRel.UI.WebViews
{
    public class InboxWebViewWindowService : IWebviewWindowEventService
    {
        private readonly Window _window;
        private readonly WebViewWindowEventsService _windowEventsService;

        public InboxWebViewWindowService(Window window)
        {
            _window = window;
            _windowEventsService = new WebViewWindowEventsService(_window);
        }

        public void RegisterWindowLifecycleEvents()
        {
            _windowEventsService.RegisterWindowLifecycleEvents();
            _window.Closing += OnClosing;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            // Cancel is set unconditionally, so while this handler is attached no Closing event
            // ever lets the window close.
            HideWindow();
            args.Cancel = true;
        }

        public void HideWindow()
        {
            _window.WindowState = WindowState.Minimized;
            _window.ShowInTaskbar = false;
            _LogWithEnrichers("Minimising");
        }

        private void _LogWithEnrichers(string message)
        {
            using (LogContext.Push(_window.FindFirstChild<WebviewView>()?.GetWebviewInstanceInformation().CreateLogEventEnrichers() ?? Array.Empty<Serilog.Core.ILogEventEnricher>()))
                Log.Information(message);
        }
    }
}
