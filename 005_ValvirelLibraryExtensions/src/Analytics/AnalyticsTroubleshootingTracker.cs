/*
 * Tracks troubleshooting steps under a context built from the caller's name, so "Network" gives
 * "Troubleshoot - Network". Outcomes are single-word events, and button clicks reuse the
 * clicked-button event name without its context, plus the button type.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsTroubleshootingTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsTroubleshootingTracker(IAnalyticsTracker tracker, string troubleShootingContext)
            : base(tracker, $"Troubleshoot - {troubleShootingContext}") { }

        public void TrackOpened() => _Track("Opened");

        public void TrackClickedButtonType(string type) => _Track(Events.ClickedButton.NameWithoutContext, type);

        public void TrackSuccess() => _Track("Success");

        public void TrackFailed() => _Track("Failed");
    }
}
