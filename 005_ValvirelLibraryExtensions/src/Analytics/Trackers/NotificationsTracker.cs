/*
 * Records that a user has joined an experiment variant. The single method puts the experiment and
 * variant names into a property set and attaches the user ID through both the RudderStack and App
 * Insights helpers. It then sends the shared MixPanelExperimentJoinEvent.Instance with scope All
 * and returns _Track's result to the caller.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public class NotificationsTracker : AnalyticsTrackerWithContextBase
{
    public NotificationsTracker(IAnalyticsTracker tracker) : base(tracker, "Notifications") { }


    public IAnalyticsTracker TrackUserPutInTestGroup(string experimentName,
                                                     string variantName,
                                                     string userId)
    {
        // Starts from AnalyticsProperties.Empty rather than CreateWithGlobalProperties, and uses
        // literal keys with spaces instead of Properties members.
        var properties = AnalyticsProperties.Empty
                                            .AddProperty("Experiment name", experimentName)
                                            .AddProperty("Variant name", variantName)
                                            .AddRudderStackUserId(userId)
                                            .AddAppInsightsApplicationUserId(userId);

        return _Track(MixPanelExperimentJoinEvent.Instance, properties, AnalyticsTrackerScope.All);
    }
}
