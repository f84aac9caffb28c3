/*
 * Scope argument for _Track; every explicit use in these trackers passes All.
 */
namespace Valvirel.Library.Extensions.Analytics;

public enum AnalyticsTrackerScope
{
    All,
    AppInsightsOnly,
}
