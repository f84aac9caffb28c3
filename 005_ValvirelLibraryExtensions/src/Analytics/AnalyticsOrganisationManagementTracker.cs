/*
 * Records organisation management changes as analytics events through the base tracker, which is
 * given the context name "Organisation Management". Each public method builds a flat property set
 * from its arguments and hands it to _Track with a fixed event, returning whatever _Track returns.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsOrganisationManagementTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsOrganisationManagementTracker(IAnalyticsTracker tracker) : base(tracker, "Organisation Management")
        { }

        /// <summary>
        /// The nullable isEnabled flag is turned into a three-way State text by _GetEnabledState
        /// rather than sent as a boolean.
        /// </summary>
        public IAnalyticsTracker TrackFeatureChanged(int organisationId, string organisationName, string email, string reason, string feature, string featureFriendlyName, bool? isEnabled)
            => _Track(Events.FeatureChanged,
                AnalyticsProperties.Empty
                    .AddProperty("OrganisationId", organisationId)
                    .AddProperty("OrganisationName", organisationName)
                    .AddProperty("Email", email)
                    .AddProperty("Reason", reason)
                    .AddProperty("Feature", feature)
                    .AddProperty("FeatureFriendlyName", featureFriendlyName)
                    .AddProperty("State", _GetEnabledState(isEnabled))
            );

        /// <summary>
        /// Unlike the feature event, State is passed through exactly as given, and DealId and
        /// DealName are added even when they are left at their null defaults.
        /// </summary>
        public IAnalyticsTracker TrackModuleChange(int organisationId, string organisationName, string email, string reason, string module, string state, string dealId = null, string dealName = null)
            => _Track(Events.ModuleChanged,
                AnalyticsProperties.Empty
                    .AddProperty("OrganisationId", organisationId)
                    .AddProperty("OrganisationName", organisationName)
                    .AddProperty("Email", email)
                    .AddProperty("Reason", reason)
                    .AddProperty("DealId", dealId)
                    .AddProperty("DealName", dealName)
                    .AddProperty("Module", module)
                    .AddProperty("State", state)
                );
        
        /// <summary>
        /// Null gives "Unset", true gives "Enabled" and false gives "Disabled".
        /// </summary>
        private static string _GetEnabledState(bool? isEnabled) => isEnabled.HasValue ? isEnabled.GetValueOrDefault() ? "Enabled" : "Disabled" : "Unset";
    }
}
