/*
 * Records two server-side analytics events for batch messaging: one when a patient file upload has
 * been checked, and one when a batch of messages is created. Each method builds an event with
 * UserAnalyticsEvent.CreateForServer and a property chain that starts from
 * AnalyticsProperties.CreateWithGlobalProperties, then hands both to the inherited _Track. Values
 * that may be absent go through AddPropertyIfValueNotNull or AddPropertyIfHasElements. Many of
 * them are paired with a With... or Has... flag that plain AddProperty always adds. The upload
 * event passes AnalyticsTrackerScope.All explicitly, while the send event calls the _Track
 * overload without a scope argument.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics.Trackers;

/// <summary>
/// Derives from AnalyticsTrackerWithContextBase rather than the AnalyticsTrackerBase that
/// QuestionTracker and QuestionnaireTracker use, so it needs an explicit constructor to supply a
/// context string.
/// </summary>
public class BatchMessagesTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>
    /// Passes the tracker and the fixed context "Batch" through to the base class; no fields are
    /// declared here, so the class holds no state of its own.
    /// </summary>
    public BatchMessagesTracker(IAnalyticsTracker tracker) : base(tracker, "Batch")
    {
    }

    /// <summary>
    /// Sends one Call event on the batch patient file upload object, typed as Api. hasError is
    /// required and the four other Has...Error flags default to false; all five are always added.
    /// Every count defaults to null and is handed to AddPropertyIfValueNotNull. Both column arrays
    /// are read with Any(), which fails on a default ImmutableArray, so pass
    /// ImmutableArray&lt;string&gt;.Empty when there are none. Example: missingColumns with one
    /// name and an empty duplicateColumns give HasMissingColumnError true with that name sent as
    /// MissingColumn, and HasDuplicateColumnError false with the empty array handed to
    /// AddPropertyIfHasElements.
    /// </summary>
    public void TrackBatchMessagePatientFileUpload(int organisationId,
                                                   string applicationUserId,
                                                   bool hasError,
                                                   ImmutableArray<string> missingColumns,
                                                   ImmutableArray<string> duplicateColumns,
                                                   bool hasUnknownDateFormatError = false,
                                                   bool hasExceedsMaxNumberOfPatientsError = false,
                                                   bool hasNoPatientsFoundError = false,
                                                   bool hasCannotParseRowError = false,
                                                   int? countCannotReadDobErrorRow = null,
                                                   int? countMissingDobErrorRow = null,
                                                   int? countDeceasedPatientRow = null,
                                                   int? countMissingPatientIdentifierRow = null,
                                                   int? countInvalidPatientIdentifierRow = null,
                                                   int? countDobInFutureRow = null,
                                                   int? countInvalidEmailAddressRow = null,
                                                   int? countMultipleContactNumbersRow = null,
                                                   int? countMultipleEmailAddressesRow = null,
                                                   int? countDuplicatePatientErrorRow = null,
                                                   int? countContactNumberTooLongRow = null,
                                                   int? countTotalRow = null,
                                                   int? countErrorRow = null)
    {
        // Properties are added in a different order from the parameters: the total and error row
        // counts come first, ahead of the per-problem counts. Some keys differ from their
        // parameter names, for example countDuplicatePatientErrorRow feeds
        // CountDuplicatePatientRow and countContactNumberTooLongRow feeds
        // CountContactNumberTooLongErrorRow. The organisation and user IDs are attached last.
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BatchPatientFileUpload, EventObjectType.Api,
                                               EventAction.Call),
            AnalyticsProperties.CreateWithGlobalProperties(
                                    1, // Must include 1 for HealthcareProfessional
                                    EventUserType.HealthcareProfessional,
                                    EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.HasError, hasError)
                               .AddProperty(Properties.HasMissingColumnError, missingColumns.Any())
                               .AddPropertyIfHasElements(Properties.MissingColumn, missingColumns)
                               .AddProperty(Properties.HasDuplicateColumnError, duplicateColumns.Any())
                               .AddPropertyIfHasElements(Properties.DuplicateColumn, duplicateColumns)
                               .AddProperty(Properties.HasUnknownDateFormatError, hasUnknownDateFormatError)
                               .AddProperty(Properties.HasExceedMaxNumberOfPatientError, hasExceedsMaxNumberOfPatientsError)
                               .AddProperty(Properties.HasNoPatientFoundError, hasNoPatientsFoundError)
                               .AddProperty(Properties.HasCannotParseRowError, hasCannotParseRowError)
                               .AddPropertyIfValueNotNull(Properties.CountTotalRow, countTotalRow)
                               .AddPropertyIfValueNotNull(Properties.CountErrorRow, countErrorRow)
                               .AddPropertyIfValueNotNull(Properties.CountCannotReadDobErrorRow, countCannotReadDobErrorRow)
                               .AddPropertyIfValueNotNull(Properties.CountMissingDobErrorRow, countMissingDobErrorRow)
                               .AddPropertyIfValueNotNull(Properties.CountDeceasedPatientRow, countDeceasedPatientRow)
                               .AddPropertyIfValueNotNull(Properties.CountDuplicatePatientRow, countDuplicatePatientErrorRow)
                               .AddPropertyIfValueNotNull(Properties.CountMissingPatientIdentifierRow,
                                                          countMissingPatientIdentifierRow)
                               .AddPropertyIfValueNotNull(Properties.CountInvalidPatientIdentifierRow,
                                                          countInvalidPatientIdentifierRow)
                               .AddPropertyIfValueNotNull(Properties.CountDobInFutureRow, countDobInFutureRow)
                               .AddPropertyIfValueNotNull(Properties.CountInvalidEmailAddressRow, countInvalidEmailAddressRow)
                               .AddPropertyIfValueNotNull(Properties.CountMultipleContactNumbersRow, countMultipleContactNumbersRow)
                               .AddPropertyIfValueNotNull(Properties.CountMultipleEmailAddressesRow, countMultipleEmailAddressesRow)
                               .AddPropertyIfValueNotNull(Properties.CountContactNumberTooLongErrorRow, countContactNumberTooLongRow)
                               .AddRudderStackUserOrganisationId(organisationId)
                               .AddRudderStackUserId(applicationUserId), AnalyticsTrackerScope.All);
    }

    /// <summary>
    /// Sends one Create event on the batch patient message object. scheduleDateTime yields
    /// WithSchedule plus the time formatted with the round-trip "O" specifier, which includes the
    /// offset. staggerDays yields WithStaggeredSending plus StaggerDayRange. templateProperties
    /// yields WithTemplate plus its four fields. snomedCode is tested only against null, so an
    /// empty string still sets WithSnomedCode true. The save-to-record flag uses a literal key
    /// rather than a Properties member.
    /// </summary>
    public void TrackBatchMessageSend(string applicationUserId,
                                      int organisationId,
                                      string organisationNationalCode,
                                      int batchId,
                                      int batchMessageItemCount,
                                      int emailCount,
                                      int nhsAppMessageCount,
                                      int smsCount,
                                      string floreyName,
                                      Guid? conditionId,
                                      Guid? graphId,
                                      AnalyticPropertyValue.FloreyType? floreyType,
                                      ImmutableArray<AnalyticPropertyValue.MessageType> messageTypes,
                                      bool hasAttachment,
                                      int customMessageLength,
                                      DateTimeOffset? scheduleDateTime,
                                      int? staggerDays,
                                      bool withPatientInitiatedFollowUpLink,
                                      string snomedCode,
                                      SelfBookAnalytics selfBookAnalytics,
                                      BatchTemplateProperties templateProperties,
                                      bool isViaConversationMessageService,
                                      bool saveMessageBodyToRecord)
    {
        // Self-booking takes priority over a questionnaire. A selfBookAnalytics with a non-null
        // SlotType gives ConditionSelfBook whatever graphId is. Otherwise a non-null graphId gives
        // ConditionQuestionnaire, and with neither the result is Unknown. This covers both a null
        // selfBookAnalytics and one whose SlotType is null, since both fall through to the graphId
        // test.
        var productOrigin = selfBookAnalytics?.SlotType switch
        {
            not null => AnalyticPropertyValue.ProductOrigin.ConditionSelfBook,
            _ => graphId is not null ? AnalyticPropertyValue.ProductOrigin.ConditionQuestionnaire : AnalyticPropertyValue.ProductOrigin.Unknown
        };

        // IsPresetQuestionnaire has three states: a null floreyType gives a null bool?,
        // ValvirelFlorey gives true, and any other type gives false. WithQuestionnaire follows
        // conditionId alone while QuestionnaireName follows floreyName, so a name can be sent with
        // the flag false. messageTypes goes through plain AddProperty even when empty.
        // WithBookingLink is true for any non-null selfBookAnalytics, whatever its SlotType.
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.BatchPatientMessage, EventAction.Create),
            AnalyticsProperties.CreateWithGlobalProperties(
                                    19, // Must include 19 for HealthcareProfessional
                                    EventUserType.HealthcareProfessional,
                                    EventUserLoggedInStatus.LoggedIn)
                               .AddProperty(Properties.CountTotal, batchMessageItemCount)
                               .AddProperty(Properties.CountEmailMessage, emailCount)
                               .AddProperty(Properties.CountNhsAppMessage, nhsAppMessageCount)
                               .AddProperty(Properties.CountSmsMessage, smsCount)
                               .AddProperty(Properties.BatchId, batchId)
                               .AddProperty(Properties.WithAttachment, hasAttachment)
                               .AddProperty(Properties.WithSchedule, scheduleDateTime.HasValue)
                               .AddPropertyIfValueNotNull(Properties.ScheduledTimestampUTC, scheduleDateTime?.ToString("O"))
                               .AddProperty(Properties.WithStaggeredSending, staggerDays.HasValue)
                               .AddPropertyIfValueNotNull(Properties.StaggerDayRange, staggerDays)
                               .AddProperty(Properties.ProductOrigin, productOrigin)
                               .AddProperty(Properties.MessageType, messageTypes)
                               .AddProperty(Properties.CustomMessageLength, customMessageLength)
                               .AddProperty(Properties.WithPatientInitiatedFollowUpLink, withPatientInitiatedFollowUpLink)
                               .AddProperty(Properties.WithTemplate, templateProperties is not null)
                               .AddPropertyIfValueNotNull(Properties.TemplateGroup, templateProperties?.Group)
                               .AddPropertyIfValueNotNull(Properties.TemplateName, templateProperties?.Name)
                               .AddPropertyIfValueNotNull(Properties.IsPresetTemplate, templateProperties?.IsPresetTemplate)
                               .AddPropertyIfValueNotNull(Properties.TemplateLevel, templateProperties?.Level)
                               .AddProperty(Properties.WithQuestionnaire, conditionId != null)
                               .AddPropertyIfValueNotNull(Properties.QuestionnaireName, floreyName)
                               .AddPropertyIfValueNotNull(Properties.QuestionnaireId, conditionId)
                               .AddPropertyIfValueNotNull(Properties.QuestionnaireVersionId, graphId)
                               .AddPropertyIfValueNotNull(Properties.IsPresetQuestionnaire, floreyType.HasValue ? floreyType == AnalyticPropertyValue.FloreyType.ValvirelFlorey : (bool?)null)
                               .AddProperty(Properties.WithSnomedCode, snomedCode != null)
                               .AddPropertyIfValueNotNull(Properties.SnomedCode, snomedCode)
                               .AddProperty("withSaveMessageBodyToRecord", saveMessageBodyToRecord)
                               .AddProperty(Properties.WithBookingLink, selfBookAnalytics != null)
                               .AddSelfBookAnalytics(selfBookAnalytics)
                               .AddRudderStackUserOrganisationId(organisationId)
                               .AddRudderStackOrganisationNationalCode(organisationNationalCode)
                               .AddRudderStackUserId(applicationUserId)
                               .AddProperty(Properties.IsViaConversationMessageService, isViaConversationMessageService)
        );
    }

    /// <summary>
    /// Template details for TrackBatchMessageSend; passing null instead sets WithTemplate false and
    /// gives null for TemplateGroup, TemplateName, IsPresetTemplate and TemplateLevel.
    /// </summary>
    public record BatchTemplateProperties(string Name, bool IsPresetTemplate, string Group, string Level);
}
