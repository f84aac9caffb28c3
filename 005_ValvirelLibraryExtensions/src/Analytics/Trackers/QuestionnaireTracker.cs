/*
 * Records lifecycle events for custom questionnaires: creation, edits, status changes, sharing and
 * import. Each method builds one server event with CreateForServer and a property chain from
 * CreateWithGlobalProperties. The chain ends by attaching the organisation ID with
 * AddRudderStackUserOrganisationId before the inherited _Track is called without a scope argument.
 * The create, edit and status methods pick the user type from isValvirelUser, while share and
 * import always use HealthcareProfessional. Two ID families run side by side: the int
 * questionnaire and version IDs go to the Custom... keys, while the Guid conditionId and graphId
 * go to QuestionnaireId and QuestionnaireVersionId, the same pairing BatchMessagesTracker uses.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics.Trackers;

/// <summary>
/// The primary constructor passes the tracker to AnalyticsTrackerBase; no context string and no
/// fields are involved.
/// </summary>
public class QuestionnaireTracker(IAnalyticsTracker tracker) : AnalyticsTrackerBase(tracker)
{
    /// <summary>
    /// Records a new custom questionnaire. The user type separates internal collaborators from
    /// healthcare professionals, and the caller supplies that through isValvirelUser.
    /// </summary>
    public void TrackCustomFloreyCreated(int questionnaireId,
                                         Guid graphId,
                                         Guid conditionId,
                                         int latestVersionId,
                                         int organisationId,
                                         bool isValvirelUser,
                                         string name)
    {
        // Create action on the questionnaire object; name goes through plain AddProperty here,
        // whereas the edit event hands it to AddPropertyIfValueNotNull.
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.Questionnaire, EventAction.Create),
            AnalyticsProperties.CreateWithGlobalProperties(
                                   3, // for questionnaireId, conditionId and graphId
                                   isValvirelUser ? EventUserType.ValvirelCollaborator : EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                               .AddProperty(Properties.QuestionnaireVersionId, graphId)
                               .AddProperty(Properties.QuestionnaireId, conditionId)
                               .AddProperty(Properties.CustomQuestionnaireVersionId, latestVersionId)
                               .AddProperty(Properties.QuestionnaireName, name)
                               .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    /// <summary>
    /// Sends an Update on the questionnaire object with the fixed UpdateType "Edit" and the version
    /// number, which the create event lacks. contentClassificationGroups is typed object, so
    /// whatever the caller passes is handed as is to AddPropertyIfValueNotNull under
    /// ContentClassificationList, and its shape is up to the caller.
    /// </summary>
    public void TrackCustomFloreyEdited(int questionnaireId,
                                        Guid graphId,
                                        Guid conditionId,
                                        int latestVersionId,
                                        int versionNumber,
                                        int organisationId,
                                        bool isValvirelUser,
                                        string name,
                                        object contentClassificationGroups)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.Questionnaire, EventAction.Update),
            AnalyticsProperties.CreateWithGlobalProperties(
                                   2, // for questionnaireId and graphId
                                   isValvirelUser ? EventUserType.ValvirelCollaborator : EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                               .AddProperty(Properties.QuestionnaireVersionId, graphId)
                               .AddProperty(Properties.QuestionnaireId, conditionId)
                               .AddProperty(Properties.CustomQuestionnaireVersionId, latestVersionId)
                               .AddProperty(Properties.CustomQuestionnaireVersionNumber, versionNumber)
                               .AddProperty(Properties.UpdateType, "Edit")
                               .AddPropertyIfValueNotNull(Properties.QuestionnaireName, name)
                               .AddPropertyIfValueNotNull(Properties.ContentClassificationList, contentClassificationGroups)
                               .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    /// <summary>
    /// Sends an Update on the questionnaire status object rather than on the questionnaire itself,
    /// so status changes differ from edits by object name, not by an UpdateType.
    /// questionnaireStatus is a free string sent as given. The nullable isGloballyAvailable goes to
    /// AddPropertyIfValueNotNull and questionTypes goes to AddPropertyIfHasElements.
    /// </summary>
    public void TrackCustomFloreyStatusChange(string questionnaireStatus,
                                              int questionnaireId,
                                              Guid graphId,
                                              Guid conditionId,
                                              int latestVersionId,
                                              int versionNumber,
                                              int organisationId,
                                              bool isValvirelUser,
                                              bool? isGloballyAvailable,
                                              ImmutableArray<string> questionTypes)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireStatus, EventAction.Update),
            AnalyticsProperties.CreateWithGlobalProperties(
                                   2, // for questionnaireId and graphId
                                   isValvirelUser ? EventUserType.ValvirelCollaborator : EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.QuestionnaireStatus, questionnaireStatus)
                               .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                               .AddProperty(Properties.QuestionnaireVersionId, graphId)
                               .AddProperty(Properties.QuestionnaireId, conditionId)
                               .AddProperty(Properties.CustomQuestionnaireVersionId, latestVersionId)
                               .AddProperty(Properties.CustomQuestionnaireVersionNumber, versionNumber)
                               .AddPropertyIfValueNotNull(Properties.IsGlobal, isGloballyAvailable)
                               .AddPropertyIfHasElements(Properties.QuestionTypes, questionTypes)
                               .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    /// <summary>
    /// Sends an Update on the questionnaire share object. TrackCustomFloreyImported sends its
    /// shareId under the same ShareId key, so a share and the imports made from it can be matched
    /// on that value.
    /// </summary>
    public void TrackCustomFloreyShared(int questionnaireId,
                                        int questionnaireVersionId,
                                        string shareId,
                                        int organisationId)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireShare, EventAction.Update),
            AnalyticsProperties.CreateWithGlobalProperties(
                                   2, // for questionnaireId and questionnaireVersionId
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                               .AddProperty(Properties.ShareId, shareId)
                               .AddProperty(Properties.CustomQuestionnaireVersionId, questionnaireVersionId)
                               .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    /// <summary>
    /// Sends a Create on the questionnaire import object. importedVersionId goes under
    /// CustomQuestionnaireVersionId, the key the other methods use for their latest version ID, and
    /// questionnaireId goes under CustomQuestionnaireId.
    /// </summary>
    public void TrackCustomFloreyImported(int questionnaireId,
                                          int organisationId,
                                          int importedVersionId,
                                          string shareId)
    {
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireImport, EventAction.Create),
            AnalyticsProperties.CreateWithGlobalProperties(
                                   2, // for import ID and questionnaire ID
                                   EventUserType.HealthcareProfessional,
                                   EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                               .AddProperty(Properties.ShareId, shareId)
                               .AddProperty(Properties.CustomQuestionnaireVersionId, importedVersionId)
                               .AddRudderStackUserOrganisationId(organisationId)
        );
    }
}
