/*
 * Decorator that runs an inner warning rule and returns its result unchanged. It calls the
 * analytics callback only when the result moves from no warning to a warning. The last result is
 * kept per instance, and the email tracker is static and shared.
 */
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    internal class WarningRuleWithAnalytics : IWarningRule
    {
        private readonly IWarningRule _warningRule;
        private readonly PerformAnalytics _performAnalytics;
        /// <summary>
        /// Starting with no warning means the first warning does fire.
        /// </summary>
        private WarningResult _previousResult = WarningResult.None();
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        public WarningRuleWithAnalytics(IWarningRule warningRule, PerformAnalytics performAnalytics)
        {
            _warningRule = warningRule;
            _performAnalytics = performAnalytics;
        }

        public WarningResult Check(string value)
        {
            var result = _warningRule.Check(value);

            // Example: none, warn, warn, none, warn fires on the second and fifth checks only.
            if (!_previousResult.HasWarning && result.HasWarning)
            {
                _performAnalytics(_tracker);
            }
            
            _previousResult = result;
            return result;
        }
        
        public delegate void PerformAnalytics(AnalyticsEmailTracker tracker);
    }
}
