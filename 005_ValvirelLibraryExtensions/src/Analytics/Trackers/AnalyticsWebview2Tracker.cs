/*
 * Records WebView2 error-page interactions as web events with scope All. Each public method wraps
 * its four arguments in an AnalyticsWebview2Data record, and every event's properties come from
 * _CreateAnalyticsProperties; button clicks add the chosen action on top.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
  public class AnalyticsWebView2Tracker : AnalyticsTrackerBase
  {
    public AnalyticsWebView2Tracker(IAnalyticsTracker tracker) : base(tracker)
    {
    }

    public void TrackErrorPageView(string appOrigin, Guid? webviewSessionId, string errorType = null, string errorReason = null)
    {
      // The page view itself uses the WebviewError object with Page and View, distinct from the
      // link and button clicks below.
      _Track(
        UserAnalyticsEvent.CreateForWeb(EventObjectName.WebviewError, EventObjectType.Page, EventAction.View),
        _CreateAnalyticsProperties(new(appOrigin, webviewSessionId, errorType, errorReason)),
        AnalyticsTrackerScope.All
        );        
    }

    public void TrackErrorPageContactSupportClick(string appOrigin, Guid? webviewSessionId, string errorType = null, string errorReason = null)
    {
      _TrackPageViewAnalytics(EventObjectName.WebviewErrorContactSupport, new(appOrigin, webviewSessionId, errorType, errorReason));
    }

    public void TrackErrorPageContactSupportArticleClick(string appOrigin, Guid? webviewSessionId, string errorType = null, string errorReason = null)
    {
      _TrackPageViewAnalytics(EventObjectName.WebviewErrorSupportArticle, new(appOrigin, webviewSessionId, errorType, errorReason));
    }

    public void TrackErrorPageRefreshClick(string appOrigin, Guid? webviewSessionId, string errorType = null, string errorReason = null)
    {
      _TrackButtonClickAnalytics("Refresh", new(appOrigin, webviewSessionId, errorType, errorReason));
    }

    public void TrackErrorPageCloseClick(string appOrigin, Guid? webviewSessionId, string errorType = null, string errorReason = null)
    {
      _TrackButtonClickAnalytics("Close", new(appOrigin, webviewSessionId, errorType, errorReason));
    }

    #region Private

    /// <summary>
    /// Records a Click on a Link whose object name is supplied by the caller; contact support and
    /// the support article differ only in that name.
    /// </summary>
    private void _TrackPageViewAnalytics(EventObjectName eventName, AnalyticsWebview2Data analyticsData)
    {
      _Track(
        UserAnalyticsEvent.CreateForWeb(eventName, EventObjectType.Link, EventAction.Click),
        _CreateAnalyticsProperties(analyticsData),
        AnalyticsTrackerScope.All
      );
    }

    /// <summary>
    /// Refresh and Close share the WebviewError button object and are told apart only by the
    /// ActionSelected string.
    /// </summary>
    private void _TrackButtonClickAnalytics(string actionSelected, AnalyticsWebview2Data analyticsData)
    {
      _Track(
        UserAnalyticsEvent.CreateForWeb(EventObjectName.WebviewError, EventObjectType.Button, EventAction.Click),
        _CreateAnalyticsProperties(analyticsData)
          .AddProperty(Properties.ActionSelected, actionSelected),
        AnalyticsTrackerScope.All
      );
    }

    /// <summary>
    /// Version 1 properties for a logged-in healthcare professional. The four record fields go
    /// through AddPropertyIfValueNotNull, while AccessType is always added as Desktop.
    /// </summary>
    private AnalyticsProperties _CreateAnalyticsProperties(AnalyticsWebview2Data analyticsData)
    {
      return AnalyticsProperties
        .CreateWithGlobalProperties(
          eventVersion: 1,
          EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn
        )
        .AddPropertyIfValueNotNull(Properties.AppOrigin, analyticsData.AppOrigin)
        .AddPropertyIfValueNotNull(Properties.SessionId, analyticsData.WebviewSessionId)
        .AddPropertyIfValueNotNull(Properties.ErrorType, analyticsData.ErrorType)
        .AddPropertyIfValueNotNull(Properties.ErrorReason, analyticsData.ErrorReason)
        .AddProperty(Properties.AccessType, AccessType.Desktop);
    }

    #endregion
  }

  /// <summary>
  /// Carries one error-page context from the public methods to the property builder; ErrorType and
  /// ErrorReason default to null, matching the optional parameters of those methods.
  /// </summary>
  public record AnalyticsWebview2Data(string AppOrigin, Guid? WebviewSessionId, string ErrorType = null, string ErrorReason = null);
}
