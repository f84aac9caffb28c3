/*
 * Records create, edit and delete events for a question inside a custom questionnaire. Each method
 * pairs CreateForServer on the questionnaire question object with the matching action. It uses a
 * property chain started by CreateWithGlobalProperties for a logged-in healthcare professional,
 * then calls the inherited _Track without a scope argument. Unlike QuestionnaireTracker, no
 * organisation or user ID is attached.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

/// <summary>
/// The primary constructor hands the tracker to AnalyticsTrackerBase; unlike BatchMessagesTracker,
/// no context string is passed and no field is declared here.
/// </summary>
public class QuestionTracker(IAnalyticsTracker tracker) : AnalyticsTrackerBase(tracker)
{
    /// <summary>
    /// Uses the Create action and adds the three IDs and the question type through plain
    /// AddProperty. questionTemplateType is the only optional value and is handed to
    /// AddPropertyIfValueNotNull, so callers need no null guard for it.
    /// </summary>
    public void TrackCustomFloreyQuestionCreated(int questionId,
                                                 string questionType,
                                                 int questionnaireVersionId,
                                                 int questionnaireId,
                                                 string questionTemplateType)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireQuestion, EventAction.Create),
               AnalyticsProperties.CreateWithGlobalProperties(
                                      2, // for question ID and questionnaire version ID
                                      EventUserType.HealthcareProfessional,
                                      EventUserLoggedInStatus.LoggedIn)
                                  .AddProperty(Properties.CustomQuestionnaireQuestionId, questionId)
                                  .AddProperty(Properties.CustomQuestionnaireQuestionType, questionType)
                                  .AddProperty(Properties.CustomQuestionnaireVersionId, questionnaireVersionId)
                                  .AddProperty(Properties.CustomQuestionnaireId, questionnaireId)
                                  .AddPropertyIfValueNotNull(Properties.QuestionTemplateType, questionTemplateType));
    }

    /// <summary>
    /// Same properties as the created event minus the template type, with the Update action;
    /// questionType goes through plain AddProperty here as well.
    /// </summary>
    public void TrackCustomFloreyQuestionEdited(int questionId, string questionType, int questionnaireVersionId, int questionnaireId)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireQuestion, EventAction.Update),
               AnalyticsProperties.CreateWithGlobalProperties(
                                      2, // for question ID and questionnaire version ID
                                      EventUserType.HealthcareProfessional,
                                      EventUserLoggedInStatus.LoggedIn)
                                  .AddProperty(Properties.CustomQuestionnaireQuestionId, questionId)
                                  .AddProperty(Properties.CustomQuestionnaireQuestionType, questionType)
                                  .AddProperty(Properties.CustomQuestionnaireVersionId, questionnaireVersionId)
                                  .AddProperty(Properties.CustomQuestionnaireId, questionnaireId));
    }

    /// <summary>
    /// Delete action carrying only the three IDs; question type is not a parameter, so the deleted
    /// event has no question type property.
    /// </summary>
    public void TrackCustomFloreyQuestionDeleted(int questionId, int questionnaireVersionId, int questionnaireId)
    {
        _Track(UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireQuestion, EventAction.Delete),
               AnalyticsProperties.CreateWithGlobalProperties(
                                      2, // for question ID and questionnaire version ID
                                      EventUserType.HealthcareProfessional,
                                      EventUserLoggedInStatus.LoggedIn)
                                  .AddProperty(Properties.CustomQuestionnaireQuestionId, questionId)
                                  .AddProperty(Properties.CustomQuestionnaireVersionId, questionnaireVersionId)
                                  .AddProperty(Properties.CustomQuestionnaireId, questionnaireId));
    }
}
