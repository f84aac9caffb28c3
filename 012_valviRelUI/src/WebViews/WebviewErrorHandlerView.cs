/*
 * Code-behind for a user control that shows either a general error page with a refresh button or
 * an installation error page. It records analytics for page views and clicks, tagged with the
 * component name and session id of the webview instance it was built for. ErrorType and
 * ErrorReason hold the last displayed error, so later support-link clicks report the same values.
 * Visibility changes of the general error page are passed to the view model obtained through
 * WithDataContextOf.
 */
#pragma warning disable 1591

namespace valviRel.UI.Webviews
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Valvirel.Library.Extensions.Analytics;
    using Valvirel.Library.Extensions.Analytics.Trackers;
    using valviRel.ServiceLayerUnityContainer;
    using valviRel.UI.WebViews;

    public partial class WebviewErrorHandlerView : UserControl
    {
        /// <summary>
        /// Built from the shared desktop analytics tracker during field initialisation, before the
        /// constructor body runs.
        /// </summary>
        private readonly AnalyticsWebView2Tracker _analyticsTracker = AnalyticsTrackerExtensions.WebView2(valviRel.ServiceLayer.Services.DesktopAnalytics.Tracker);
        private readonly WebviewInstanceInformation _webviewInstanceInformation;

        /// <summary>
        /// These are null until a display method runs, so a support click before that reports null
        /// type and reason.
        /// </summary>
        private string ErrorType { get; set; }
        private string ErrorReason { get; set; }

        public WebviewErrorHandlerView(WebviewInstanceInformation webviewInstanceInformation)
        {
            _webviewInstanceInformation = webviewInstanceInformation;
            InitializeComponent();
            // Only the general error page reports visibility changes; the installation page does
            // not.
            ErrorPage.IsVisibleChanged += OnErrorPageVisibilityChanged;
        }

        private void OnErrorPageVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.WithDataContextOf<IWebviewViewModel>(vm =>
            {
                // The view model receives true when the page becomes Visible, and false for both
                // Hidden and Collapsed.
                vm.OnErrorPageVisibilityChanged(ErrorPage.Visibility == Visibility.Visible);
            });
        }

        private void ContactSupportArticleHyperlink_Click(object sender, RoutedEventArgs e)
        {
            _analyticsTracker.TrackErrorPageContactSupportArticleClick(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, ErrorType, ErrorReason);
        }

        private void ContactSupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            _analyticsTracker.TrackErrorPageContactSupportClick(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, ErrorType, ErrorReason);
        }

        public void DisplayWebviewNotInstalledErrorPage(WebviewErrorMessagesContent errorMessagesContent)
        {
            // Both installation methods use the same error type. They differ only in the reason
            // and in which message set they apply to the content.
            ErrorType = "InstallationError";
            ErrorReason = "Webview2NotInstalledOrSupported";
            _analyticsTracker.TrackErrorPageView(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, ErrorType, ErrorReason);

            errorMessagesContent.UseInstallWebviewMessages();

            // Only the installation page is shown here; the general error page keeps its current
            // visibility.
            WebviewInstallationErrorPage.Visibility = Visibility.Visible;
        }

        public void DisplayWebviewNeedsRepairErrorPage(WebviewErrorMessagesContent modelErrorMessagesContent)
        {
            ErrorType = "InstallationError";
            ErrorReason = "Webview2NeedsRepair";
            _analyticsTracker.TrackErrorPageView(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, ErrorType, ErrorReason);

            modelErrorMessagesContent.UseRepairWebviewMessages();

            WebviewInstallationErrorPage.Visibility = Visibility.Visible;
        }

        public void ShowErrorPage(Action refreshAction, string errorType, string errorReason)
        {
            ErrorType = errorType;
            ErrorReason = errorReason;
            _analyticsTracker.TrackErrorPageView(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, errorType, errorReason);

            // On a refresh click, the lambda records analytics, runs the caller's action and then
            // hides the page. If refreshAction throws, the hide is not reached.
            Action wrappedAction = () =>
            {
                // Uses the captured parameters, not the properties, so this command keeps
                // reporting the values it was created with.
                _analyticsTracker.TrackErrorPageRefreshClick(_webviewInstanceInformation.ComponentName, _webviewInstanceInformation.SessionId, errorType, errorReason);
                refreshAction();
                ErrorPage.Visibility = Visibility.Hidden;
            };
            RelayCommand refreshPageCommand = new RelayCommand(() =>
                {
                    // Runs the refresh with this instance's log context and the given failure
                    // message.
                    WebviewLogger.PerformSafeWithLogContext(_webviewInstanceInformation, wrappedAction, "Failed reloading page");
                }
            );

            // Each call replaces the button's command, so only the latest refresh action stays
            // bound.
            PrimaryActionButton.Command = refreshPageCommand;
            ErrorPage.Visibility = Visibility.Visible;
        }

        public void HideErrorPage()
        {
            // Hides both pages; ErrorType and ErrorReason keep their last values for analytics.
            ErrorPage.Visibility = Visibility.Hidden;
            WebviewInstallationErrorPage.Visibility = Visibility.Hidden;
        }
    }
}
