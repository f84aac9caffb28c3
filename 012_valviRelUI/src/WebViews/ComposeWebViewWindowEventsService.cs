/*
 * Adds close handling for a compose webview window on top of the shared WebViewWindowEventsService
 * registration. A click on the title-bar close button reports a close attempt and arms a flag that
 * cancels the next Closing event. Real closes come from the close command stream, observed on the
 * dispatcher scheduler, which either minimises and hides the window or lets Close go through.
 * _closeToBeIntercepted, _hideOnClose and _isWindowClosing carry that decision into OnClosing.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.UI.Webviews;
using Valvirel.Library.Extensions;
using MahApps.Metro.Controls;
using Serilog;
using Serilog.Context;

namespace valviRel.UI.WebViews
{
    public class ComposeWebViewWindowEventsService : IWebviewWindowEventService
    {
        /// <summary>
        /// Set by the close command just before it calls Close and read by OnClosing; true turns
        /// that Close into a hide.
        /// </summary>
        private bool _hideOnClose;
        /// <summary>
        /// One-shot: cancels exactly one Closing event, and OnClosing clears it when it does.
        /// </summary>
        private bool _closeToBeIntercepted;

        private readonly IWebviewViewModel _webviewViewModel;
        private readonly IComposeWindowCloseCommandService _closeCommandService;
        private readonly IComposeWindowCloseAttemptService _closeAttemptService;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly Window _window;
        /// <summary>
        /// Set once a Closing event is let through; after that _OptionallyHideOnClose never
        /// minimises.
        /// </summary>
        private bool _isWindowClosing;

        private readonly IWebviewWindowEventService _windowEventService;

        public ComposeWebViewWindowEventsService(Window window, IWebviewViewModel webviewViewModel, IComposeWindowCloseCommandService closeCommandService, IComposeWindowCloseAttemptService closeAttemptService, IDesktopSchedulerProvider schedulerProvider)
        {
            _windowEventService = new WebViewWindowEventsService(window);
            _window = window;
            _webviewViewModel = webviewViewModel;
            _closeCommandService = closeCommandService;
            _closeAttemptService = closeAttemptService;
            _schedulerProvider = schedulerProvider;
        }

        public void RegisterWindowLifecycleEvents()
        {
            _windowEventService.RegisterWindowLifecycleEvents();

            var button = _window.FindFirstChild<Button>(x => x.Name == "PART_Close");
            // The interception flag is cleared first so that this Close is not swallowed the way a
            // button-driven close is.
            _closeCommandService.Changes().ObserveOn(_schedulerProvider.Dispatcher).Subscribe(_ =>
            {
                _closeToBeIntercepted = false;
                _hideOnClose = _OptionallyHideOnClose();
                _window.Close();
            });
            if (button != null)
                button.Click += OnCloseClick;

            _window.Closing += OnClosing;

            _window.Closed += (_, _) =>
            {
                if (button != null)
                    button.Click -= OnCloseClick;
                _window.Closing -= OnClosing;
            };
        }

        private bool _OptionallyHideOnClose()
        {
            if (_webviewViewModel.HideOnClose && !_isWindowClosing && !_webviewViewModel.IsErrorPageVisible)
            {
                _MinimiseWebview();
                return true;
            }

            return false;
        }

        private void _MinimiseWebview()
        {
            _window.WindowState = WindowState.Minimized;
            _window.ShowInTaskbar = false;
            _LogWithEnrichers("Minimising");
        }


        private void OnCloseClick(object sender, EventArgs args)
        {
            _closeAttemptService.Trigger();
            // While the error page is shown no interception is armed, so a Closing that follows is
            // not cancelled by this flag.
            _closeToBeIntercepted = !_webviewViewModel.IsErrorPageVisible;
            _hideOnClose = false;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs args)
        {
            if (_closeToBeIntercepted)
            {
                _closeToBeIntercepted = false;
                args.Cancel = true;
                return;
            }

            // Example: with HideOnClose true, no error page and no close yet, the command
            // minimises the window, this branch cancels Close and calls OnHide, and the flag
            // resets so the next Close is judged afresh.
            if (_hideOnClose)
            {
                args.Cancel = true;
                _hideOnClose = false;
                _webviewViewModel?.OnHide();
                return;
            }

            _isWindowClosing = true;
            _LogWithEnrichers("Closing");
        }

        private void _LogWithEnrichers(string message)
        {
            // With no WebviewView child found, an empty enricher array is pushed and the message
            // is logged without webview context.
            using (LogContext.Push(_window.FindFirstChild<WebviewView>()?.GetWebviewInstanceInformation().CreateLogEventEnrichers() ?? Array.Empty<Serilog.Core.ILogEventEnricher>()))
                Log.Information(message);
        }
    }
}
