/*
 * Holds the timestamps of one webview's load stages. ViewOpened is always set, while each nullable
 * stage stays null until it is recorded, which makes its logged offset null.
 */
using Microsoft.Web.WebView2.Core;
using System;

namespace valviRel.UI.Webviews
{
    public class WebviewMonitoringData
    {
        public DateTimeOffset ViewOpened { get; set; }
        public DateTimeOffset? InitHandlerStarted { get; set; }
        public DateTimeOffset? InitHandlerCompleted { get; set; }
        public DateTimeOffset? NavigationStarted { get; set; }
        public DateTimeOffset? ContentLoading { get; set; }
        public DateTimeOffset? NavigationCompleted { get; set; }
        public CoreWebView2WebErrorStatus? NavigationCompleteErrorStatus { get; set; }
    }
}
