/*
 * Decorator that runs an inner WPF validation rule and returns its result unchanged. It calls the
 * analytics callback only when a value goes from valid to invalid.
 */
using System.Globalization;
using System.Windows.Controls;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class ValidationRuleWithAnalytics : ValidationRule
    {
        private readonly ValidationRule _validationRule;
        private readonly PerformAnalytics _performAnalytics;
        /// <summary>
        /// Starting as valid means the first invalid result does trigger analytics.
        /// </summary>
        private ValidationResult _previousResult = ValidationResult.ValidResult;
        /// <summary>
        /// Static, so every wrapper instance shares one email tracker.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();
        
        public ValidationRuleWithAnalytics(ValidationRule validationRule, PerformAnalytics performAnalytics)
        {
            _validationRule = validationRule;
            _performAnalytics = performAnalytics;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = _validationRule.Validate(value, cultureInfo);
            // Example: valid, invalid, invalid, valid, invalid fires on the second and fifth calls
            // only, so repeated failures while the user keeps typing are counted once.
            if (_previousResult.IsValid && !result.IsValid)
            {
                _performAnalytics(_tracker);
            }
            
            _previousResult = result;
            return result;
        }
        
        public delegate void PerformAnalytics(AnalyticsEmailTracker tracker);
    }
}
