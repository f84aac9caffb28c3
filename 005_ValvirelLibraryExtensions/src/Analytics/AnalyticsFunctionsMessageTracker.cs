/*
 * Records a server event when a user is automatically approved into an organisation. The class
 * derives from AnalyticsTrackerBase, so unlike the context trackers it passes no context to its
 * base.
 */
using JetBrains.Annotations;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsFunctionsMessageTracker : AnalyticsTrackerBase
{
    public AnalyticsFunctionsMessageTracker(IAnalyticsTracker tracker) : base(tracker)
    {
    }

    [AnalyticsTracked]
    public void TrackAutoApproveUser(string applicationUserId, string userRole, int organisationId, EventSource source, bool isTrust, bool isDefaultWorkspace, bool isElevatedToAdmin)
    {
        // The global properties fix version 1, healthcare professional and logged in. The role
        // goes under the literal key userOrganisationRole, and the user and organisation ids are
        // added last.
        var properties = AnalyticsProperties
            .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
            .AddProperty(Properties.SourceType, source)
            .AddProperty(Properties.IsTrust, isTrust)
            .AddProperty(Properties.IsDefaultWorkspace, isDefaultWorkspace)
            .AddProperty(Properties.IsElevatedToAdmin, isElevatedToAdmin)
            .AddProperty("userOrganisationRole", userRole)
            .AddRudderStackUserId(applicationUserId)
            .AddRudderStackUserOrganisationId(organisationId);


        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.UserAutoApproval, EventAction.Update), properties);
    }
}
