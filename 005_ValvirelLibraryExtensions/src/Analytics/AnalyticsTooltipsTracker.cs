/*
 * Records a "Clicked Link" event in the "Tooltips" context with the tooltip content, the url and
 * the succeeded flag, and returns the tracker for chaining.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsTooltipsTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsTooltipsTracker(IAnalyticsTracker tracker) : base(tracker, "Tooltips")
        {
        }
        
        public IAnalyticsTracker TrackClickedTooltipLink(string content, string url, bool succeeded)
            => _Track("Clicked Link", AnalyticsProperties.Empty
                .AddProperty("Content", content)
                .AddProperty("Url", url)
                .AddProperty("Succeeded", succeeded));
    }
}
