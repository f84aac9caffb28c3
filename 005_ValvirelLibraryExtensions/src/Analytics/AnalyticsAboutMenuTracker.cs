/*
 * Records About menu events in the "AboutMenu" context: sentSuccess picks the diagnostics success
 * or failure event, and the upgrade-chain click maps to one fixed event.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsAboutMenuTracker(IAnalyticsTracker tracker) : AnalyticsTrackerWithContextBase(tracker, "AboutMenu")
    {
        public void TrackSendDiagnositcs(bool sentSuccess)
        {
            _Track(sentSuccess ? Events.AboutMenuSentDiagnosticsSuccess : Events.AboutMenuSendDiagnosticsFailed);
        }

        public void TrackClickUpgradeChain()
        {
            _Track(Events.AboutMenuClickedUpgradeChain);
        }
    }
}
