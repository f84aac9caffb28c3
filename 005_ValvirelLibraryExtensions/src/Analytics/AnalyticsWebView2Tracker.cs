/*
 * Sends desktop analytics for the WebView2 error page: the page view, the Refresh and Close
 * buttons, and the contact-support link. Each event uses global properties version 1 with a
 * logged-in healthcare professional and goes to every tracker scope. Optional fields go through
 * AddPropertyIfValueNotNull, so a null session id or origin is left out.
 */
using System;
using Valvirel.Library.Extensions.Analytics;

namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// Has no context string; each event is identified by its object name, object type and action.
    /// </summary>
    public class AnalyticsWebView2Tracker : AnalyticsTrackerBase
    {
        public AnalyticsWebView2Tracker(IAnalyticsTracker tracker) : base(tracker)
        {
        }
            
        /// <summary>
        /// All four details are optional, so a null errorType or errorReason leaves that key out of
        /// the page view event.
        /// </summary>
        public void TrackErrorPageView(string appOrigin, Guid? webviewSessionId, string errorType, string errorReason)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.WebviewError, EventObjectType.Page, EventAction.View),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddPropertyIfValueNotNull(Properties.AppOrigin, appOrigin)
                    .AddPropertyIfValueNotNull(Properties.SessionId, webviewSessionId)
                    .AddPropertyIfValueNotNull(Properties.ErrorType, errorType)
                    .AddPropertyIfValueNotNull(Properties.ErrorReason, errorReason), 
                AnalyticsTrackerScope.All);
        }
                
        /// <summary>
        /// Refresh and Close share the WebviewError Button Click event, and only the ActionSelected
        /// value, "Refresh" here, tells them apart.
        /// </summary>
        public void TrackErrorPageRefreshClick(string appOrigin, Guid? webviewSessionId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.WebviewError, EventObjectType.Button,  EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ActionSelected, "Refresh")
                    .AddPropertyIfValueNotNull(Properties.AppOrigin, appOrigin)
                    .AddPropertyIfValueNotNull(Properties.SessionId, webviewSessionId), 
                AnalyticsTrackerScope.All);
        }
        /// <summary>
        /// Contact support is a separate WebviewErrorContactSupport event of type Link, so it
        /// carries no ActionSelected value.
        /// </summary>
        public void TrackErrorPageContactSupportClick(string appOrigin, Guid? webviewSessionId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.WebviewErrorContactSupport, EventObjectType.Link, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddPropertyIfValueNotNull(Properties.AppOrigin, appOrigin)
                    .AddPropertyIfValueNotNull(Properties.SessionId, webviewSessionId), 
                AnalyticsTrackerScope.All);
        }
        /// <summary>
        /// Same event as TrackErrorPageRefreshClick, with ActionSelected set to "Close" instead.
        /// </summary>
        public void TrackErrorPageCloseClick(string appOrigin, Guid? webviewSessionId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.WebviewError, EventObjectType.Button, EventAction.Click),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        AnalyticsProperties.GlobalPropertiesMinVersion1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ActionSelected, "Close")
                    .AddPropertyIfValueNotNull(Properties.AppOrigin, appOrigin)
                    .AddPropertyIfValueNotNull(Properties.SessionId, webviewSessionId), 
                AnalyticsTrackerScope.All);
        }
    }
}
