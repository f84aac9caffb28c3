/*
 * Records server-side workspace events under the "Workspace" context, covering creation and update
 * of a workspace, an invite and a join request. Every method builds a server UserAnalyticsEvent
 * from a fixed object name and a Create or Update action. It adds the global properties for a
 * logged-in healthcare professional and attaches the acting user id and the workspace id through
 * the RudderStack helpers. It then passes the result to _Track. None of the methods returns a
 * value or passes a tracker scope.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics
{
      public class AnalyticsWorkspaceTracker : AnalyticsTrackerWithContextBase
      {
            public AnalyticsWorkspaceTracker(IAnalyticsTracker tracker) : base(tracker, "Workspace")
            {
            }

          /// <summary>
          /// The workspace id is attached through AddRudderStackUserOrganisationId, while the
          /// user's default organisation goes under UserDefaultOrganisationId. HasError is true
          /// exactly when errorReason is not null, and the reason itself is added either way. The
          /// nullable isExample and isRecommended flags are passed on unchanged.
          /// </summary>
          public void TrackWorkspaceCreated(
              string applicationUserId,
              int workspaceId,
              int defaultOrganisationId,
              bool withDescription,
              ImmutableArray<string> specialties,
              bool? isExample,
              bool? isRecommended,
              string errorReason = null)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Workspace, EventAction.Create),
                  AnalyticsProperties.CreateWithGlobalProperties(
                    3,
                    EventUserType.HealthcareProfessional,
                    EventUserLoggedInStatus.LoggedIn)
                        .AddRudderStackUserId(applicationUserId)
                        .AddRudderStackUserOrganisationId(workspaceId)
                        .AddProperty(Properties.UserDefaultOrganisationId, defaultOrganisationId)
                        .AddProperty(Properties.WithDescription, withDescription)
                        .AddProperty(Properties.Specialties, specialties)
                        .AddProperty(Properties.IsExample, isExample)
                        .AddProperty(Properties.IsRecommended, isRecommended)
                    .AddProperty(Properties.HasError, errorReason != null)
                    .AddProperty(Properties.ErrorReason, errorReason));
          }

          /// <summary>
          /// Here the default organisation id is nullable, and the updates list is sent as
          /// UpdateType. Error reporting follows TrackWorkspaceCreated, with HasError derived from
          /// errorReason being non-null.
          /// </summary>
          public void TrackWorkspaceUpdated(
              string applicationUserId,
              int workspaceId,
              int? defaultOrganisationId,
              ImmutableArray<string> updates,
              string errorReason = null)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.Workspace, EventAction.Update),
                  AnalyticsProperties.CreateWithGlobalProperties(
                          1,
                          EventUserType.HealthcareProfessional,
                          EventUserLoggedInStatus.LoggedIn)
                      .AddRudderStackUserId(applicationUserId)
                      .AddRudderStackUserOrganisationId(workspaceId)
                      .AddProperty(Properties.UserDefaultOrganisationId, defaultOrganisationId)
                      .AddProperty(Properties.UpdateType, updates)
                      .AddProperty(Properties.HasError, errorReason != null)
                      .AddProperty(Properties.ErrorReason, errorReason));
          }

          /// <summary>
          /// Reports whether the invited user is an admin, alongside the default organisation id.
          /// </summary>
          public void TrackWorkspaceInviteCreated(
              string applicationUserId,
              int workspaceId,
              int defaultOrganisationId,
              bool isUserAdmin)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.WorkspaceInvite, EventAction.Create),
                  AnalyticsProperties.CreateWithGlobalProperties(
                          2,
                          EventUserType.HealthcareProfessional,
                          EventUserLoggedInStatus.LoggedIn)
                      .AddRudderStackUserId(applicationUserId)
                      .AddRudderStackUserOrganisationId(workspaceId)
                      .AddProperty(Properties.UserDefaultOrganisationId, defaultOrganisationId)
                      .AddProperty(Properties.IsUserAdmin, isUserAdmin));
          }

          /// <summary>
          /// Same as TrackWorkspaceInviteCreated apart from the Update action and an UpdateType
          /// that is always "Accept", whatever the caller passes.
          /// </summary>
          public void TrackWorkspaceInviteUpdated(
              string applicationUserId,
              int workspaceId,
              int defaultOrganisationId,
              bool isUserAdmin)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.WorkspaceInvite, EventAction.Update),
                  AnalyticsProperties.CreateWithGlobalProperties(
                          2,
                          EventUserType.HealthcareProfessional,
                          EventUserLoggedInStatus.LoggedIn)
                      .AddRudderStackUserId(applicationUserId)
                      .AddRudderStackUserOrganisationId(workspaceId)
                      .AddProperty(Properties.UserDefaultOrganisationId, defaultOrganisationId)
                      .AddProperty(Properties.IsUserAdmin, isUserAdmin)
                      .AddProperty(Properties.UpdateType, "Accept"));
          }

          /// <summary>
          /// The join request events put the default organisation under
          /// Properties.DefaultOrganisationId, rather than the UserDefaultOrganisationId key that
          /// the workspace and invite events use.
          /// </summary>
          public void TrackWorkspaceJoinRequestCreated(
              string applicationUserId,
              int workspaceId,
              int defaultOrganisationId,
              bool? isRecommended)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.WorkspaceJoinRequest, EventAction.Create),
                  AnalyticsProperties.CreateWithGlobalProperties(
                          2,
                          EventUserType.HealthcareProfessional,
                          EventUserLoggedInStatus.LoggedIn)
                      .AddRudderStackUserId(applicationUserId)
                      .AddRudderStackUserOrganisationId(workspaceId)
                      .AddProperty(Properties.DefaultOrganisationId, defaultOrganisationId)
                      .AddProperty(Properties.IsRecommended, isRecommended));
          }

          /// <summary>
          /// Maps accepted to UpdateType: true gives "Accept", and false gives "Decline".
          /// </summary>
          public void TrackWorkspaceJoinRequestUpdated(
              string applicationUserId,
              int workspaceId,
              int defaultOrganisationId,
              bool accepted)
          {
              _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.WorkspaceJoinRequest, EventAction.Update),
                  AnalyticsProperties.CreateWithGlobalProperties(
                          3,
                          EventUserType.HealthcareProfessional,
                          EventUserLoggedInStatus.LoggedIn)
                      .AddRudderStackUserId(applicationUserId)
                      .AddRudderStackUserOrganisationId(workspaceId)
                      .AddProperty(Properties.DefaultOrganisationId, defaultOrganisationId)
                      .AddProperty(Properties.UpdateType, accepted
                          ? "Accept"
                          : "Decline")
                      );
          }
    }
}
