/*
 * Extension methods that wrap a warning rule or a validation rule so it reports analytics. Each
 * call creates a new wrapper, and each wrapper keeps its own memory of the last result.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    internal static class RuleWithAnalyticsExtensions
    {
        public static WarningRuleWithAnalytics WithAnalytics(this IWarningRule rule, WarningRuleWithAnalytics.PerformAnalytics performAnalytics)
        {
            return new WarningRuleWithAnalytics(rule, performAnalytics);
        }
        
        public static ValidationRuleWithAnalytics WithAnalytics(this ValidationRule rule, ValidationRuleWithAnalytics.PerformAnalytics performAnalytics)
        {
            return new ValidationRuleWithAnalytics(rule, performAnalytics);
        }
    }
}
