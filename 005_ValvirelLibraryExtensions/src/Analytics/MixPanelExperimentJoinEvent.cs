/*
 * Defines an analytics event whose name is always the fixed string returned by GetName.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class MixPanelExperimentJoinEvent : IAnalyticsEvent
    {
        /// <summary>
        /// Returns a new instance on every access.
        /// </summary>
        public static MixPanelExperimentJoinEvent Instance => new MixPanelExperimentJoinEvent();

        public string GetName() => "$experiment_started";
    }
}
