/*
 * Records changes to practice message-template sending settings. Both methods send the same event
 * name and differ only in the "Template sending method" value, "Individual SMS" or "Batch", sent
 * alongside the IsEnabled flag.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class ManagePracticeTracker : AnalyticsTrackerWithContextBase
    {
        /// <summary>
        /// Passes "Manage Practice" to the base as this tracker's context.
        /// </summary>
        public ManagePracticeTracker(IAnalyticsTracker tracker) : base(tracker, "Manage Practice") { }

        public void TrackUpdatedMessageTemplateSmsSending(bool isEnabled)
        {
            _Track(Events.ManagePracticeUpdatedMessageTemplateSending.NameWithoutContext, AnalyticsProperties.Empty
               .AddProperty("Template sending method", "Individual SMS")
               .AddProperty("IsEnabled", isEnabled));
        }

        public void TrackUpdatedMessageTemplateBatchSending(bool isEnabled)
        {
            _Track(Events.ManagePracticeUpdatedMessageTemplateSending.NameWithoutContext, AnalyticsProperties.Empty
               .AddProperty("Template sending method", "Batch")
               .AddProperty("IsEnabled", isEnabled));
        }
    }
}
