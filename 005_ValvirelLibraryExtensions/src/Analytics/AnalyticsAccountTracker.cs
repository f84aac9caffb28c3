/*
 * Records server-side account analytics for pharmacy searches, both completed and failed, and for
 * a user joining an organisation. Each public method builds an event and a property set that
 * starts from the global properties (version 1, healthcare professional, logged in). It passes
 * both to the inherited _Track under Contexts.Account. Both search methods go through one private
 * builder, so a success and a failure send the same event shape.
 */
using Valvirel.Library.Extensions.Debug;
using JetBrains.Annotations;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsAccountTracker : AnalyticsTrackerWithContextBase
{
    public AnalyticsAccountTracker(IAnalyticsTracker tracker)
        : base(tracker, Contexts.Account)
    {
    }

    public void TrackPharmacySearchCompleted(string applicationUserId, int searchStringLength, int numberOfResults)
    {
        _TrackPharmacySearch(applicationUserId, searchStringLength, numberOfResults);
    }

    public void TrackPharmacySearchError(string applicationUserId, string errorReason, int searchStringLength)
    {
        // A failed search is reported as zero results. For example, reason "timeout" with a
        // 5-character search gives HasError true, an ErrorReason property and CountResult 0.
        _TrackPharmacySearch(applicationUserId, searchStringLength, 0, errorReason);
    }

    public void TrackUserJoinedOrganisation(string applicationUserId, int workspaceId, string roleCode, string nationalCode)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.AccountUserOrganisation, EventAction.Create),
            AnalyticsProperties
                .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddRudderStackUserId(applicationUserId)
                .AddRudderStackUserOrganisationId(workspaceId)
                .AddProperty(Properties.OrganisationRoleCode, roleCode)
                .AddProperty(Properties.OrganisationNationalCode, nationalCode));
    }

    [AnalyticsTracked]
    private IAnalyticsTracker _TrackPharmacySearch(string applicationUserId, int searchStringLength, int countResult, string errorReason = null)
    {
        // HasError depends only on errorReason being non-null, and ErrorReason is left out
        // entirely when it is null. A completed search therefore sends HasError false and no
        // ErrorReason key.
        return _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.PharmacySearch, EventObjectType.Api, EventAction.Call),
            AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddRudderStackUserId(applicationUserId)
                .AddPropertyIfValueNotNull(Properties.ErrorReason, errorReason)
                .AddProperty(Properties.HasError, errorReason != null)
                .AddProperty(Properties.SearchStringLength, searchStringLength)
                .AddProperty(Properties.CountResult, countResult));
    }
}
