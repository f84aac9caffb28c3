/*
 * Reports clinician messaging events from the server: email replies, created messages and video
 * invites. Each method builds a property set from the global properties and adds message-specific
 * values and the user and organisation identifiers. It then sends a server event with scope All
 * through the inherited _Track. Message creation is the one place where the property set depends
 * on input, since the event source decides which recipient details are added.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics.Trackers;

public class AnalyticsClinicianMessageTracker : AnalyticsTrackerBase
{
    public AnalyticsClinicianMessageTracker(IAnalyticsTracker tracker) : base(tracker) { }

    /// <summary>
    /// Uses NotLoggedIn status and fixes IsReply to true. The sender hash parameter is stored under
    /// RecipientEmailAddressHash, and the recipient organisation id is attached as the user's
    /// organisation id.
    /// </summary>
    public void TrackClinicianEmailReply(
        string applicationUserId,
        int recipientOrganisationId,
        bool isValvirelUser,
        int conversationId,
        string senderEmailAddressHash)
    {
        var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                           1,
                                           EventUserType.HealthcareProfessional,
                                           EventUserLoggedInStatus.NotLoggedIn)
                                           .AddProperty(Properties.IsValvirelUser, isValvirelUser)
                                           .AddProperty(Properties.ClinicianConversationId, conversationId)
                                           .AddProperty(Properties.IsReply, true)
                                           .AddProperty(Properties.RecipientEmailAddressHash, senderEmailAddressHash)
                                           .AddRudderStackUserId(applicationUserId)
                                           .AddRudderStackUserOrganisationId(recipientOrganisationId);
        _Track(
                UserAnalyticsEvent.CreateForServer(EventObjectName.ClinicianEmailReply, EventAction.Create),
                properties,
                AnalyticsTrackerScope.All);
    }

    /// <summary>
    /// The optional template name, level and group default to null, and the two template flags
    /// default to false. All of these are added with plain AddProperty, as are the nullable
    /// test-patient flag and the error reason. HasError is the inverse of sentSuccess, so a failed
    /// send with a reason records both true and that reason.
    /// </summary>
    public void TrackClinicianMessageCreate(
        string applicationUserId,
        int organisationId,
        string organisationNationalCode,
        EventSource source,
        bool sentSuccess,
        bool isReply,
        bool? isTestPatient,
        bool withAttachment,
        int countAttachment,
        bool? withPatientRecord,
        string contactEmailAddressHash,
        string conversationId,
        string practiceOdsCode,
        string errorReason,
        Guid? anonymousPatientId,
        string workspaceConversationId = null,
        bool? isPresetTemplate = false,
        bool? isPostPatientMessage = false,
        string templateLevel = null,
        string templateGroup = null,
        string templateName = null)
    {
        var properties = AnalyticsProperties.CreateWithGlobalProperties(
                                                6,
                                                EventUserType.HealthcareProfessional,
                                                EventUserLoggedInStatus.LoggedIn)
                                                .AddProperty(Properties.ClinicianConversationId, conversationId)
                                                .AddProperty(Properties.IsReply, isReply)
                                                .AddProperty(Properties.IsTestPatient, isTestPatient)
                                                .AddProperty(Properties.HasError, !sentSuccess)
                                                .AddProperty(Properties.ErrorReason, errorReason)
                                                .AddProperty(Properties.WithAttachment, withAttachment)
                                                .AddProperty(Properties.CountAttachment, countAttachment)
                                                .AddProperty(Properties.WorkspaceConversationId, workspaceConversationId)
                                                .AddProperty(Properties.IsPresetTemplate, isPresetTemplate)
                                                .AddProperty(Properties.IsPostPatientMessage, isPostPatientMessage)
                                                .AddProperty(Properties.TemplateLevel, templateLevel)
                                                .AddProperty(Properties.TemplateGroup, templateGroup)
                                                .AddProperty(Properties.TemplateName, templateName)
                                                .AddRudderStackUserId(applicationUserId)
                                                .AddRudderStackUserOrganisationId(organisationId)
                                                .AddRudderStackOrganisationNationalCode(organisationNationalCode)
                                                .AddRudderStackAnonymousPatientId(anonymousPatientId);

        // Only an App source adds the patient-record flag and recipient email hash, and only a Web
        // source adds the recipient ODS code; any other source gets neither. Each result is
        // assigned back to properties, so the extra values are in the set that gets tracked
        // whether AddProperty returns a new set or the same one.
        if (source == EventSource.App)
        {
            properties = properties
                .AddProperty(Properties.WithPatientRecord, withPatientRecord)
                .AddProperty(Properties.RecipientEmailAddressHash, contactEmailAddressHash);
        }

        if (source == EventSource.Web)
        {
            properties = properties.AddProperty(Properties.RecipientOdsCode, practiceOdsCode);
        }

        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.ClinicianMessage, EventAction.Create),
            properties,
            AnalyticsTrackerScope.All);
    }

    /// <summary>
    /// Every value is added with plain AddProperty, including the int lengths and fragment count.
    /// Message id and message UUID are kept as two separate properties, and the user organisation
    /// id and user id are attached last.
    /// </summary>
    public void TrackClinicianVideoInviteCreate(
        int userOrganisationId,
        string applicationUserId,
        bool hasError,
        string messageType,
        string sourceType,
        int messageLength,
        int customMessageLength,
        string messageId,
        string videoConsultationId,
        string messageUuid,
        string inviteType,
        bool isTestPatient,
        int countFragment)
    {
        var properties = AnalyticsProperties.CreateWithGlobalProperties(
                           1,
                           EventUserType.HealthcareProfessional,
                           EventUserLoggedInStatus.LoggedIn)
                             .AddProperty(Properties.HasError, hasError)
                             .AddProperty(Properties.MessageType, messageType)
                             .AddProperty(Properties.SourceType, sourceType)
                             .AddProperty(Properties.MessageLength, messageLength)
                             .AddProperty(Properties.CustomMessageLength, customMessageLength)
                             .AddProperty(Properties.MessageId, messageId)
                             .AddProperty(Properties.VideoConsultationId, videoConsultationId)
                             .AddProperty(Properties.MessageUuid, messageUuid)
                             .AddProperty(Properties.InviteType, inviteType)
                             .AddProperty(Properties.IsTestPatient, isTestPatient)
                             .AddProperty(Properties.CountFragment, countFragment)
                             .AddRudderStackUserOrganisationId(userOrganisationId)
                             .AddRudderStackUserId(applicationUserId);

        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.ClinicianVideoInvite, EventAction.Create),
            properties,
            AnalyticsTrackerScope.All);
    }
}
