/*
 * Gives IAnalyticsTracker two kinds of extension: accessors that wrap the tracker in a new
 * feature-specific tracker object, and Track methods that build one analytics event and pass it
 * straight to x.TrackEvent. Server and desktop events are made with
 * UserAnalyticsEvent.CreateForServer or CreateForDesktop. Each is paired with an
 * AnalyticsProperties chain that starts with CreateWithGlobalProperties and is extended by fluent
 * Add calls, then sent with an AnalyticsTrackerScope. A few events go through the string-named
 * TrackEvent overload instead and pass no scope. The class keeps no state beyond one constant, so
 * its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using Valvirel.Library.Extensions.Analytics.Trackers;

namespace Valvirel.Library.Extensions.Analytics
{
	
    /// <summary>
    /// Static holder for the extensions. Methods returning IAnalyticsTracker return whatever
    /// x.TrackEvent returns, so calls can be chained, as
    /// TrackSingleUserFlowDownloadedLocalChainInstaller does, while void methods drop that result.
    /// </summary>
    public static class AnalyticsTrackerExtensions
    {
        /// <summary>
        /// Organisation id used by TrackMessageTemplateModificationUltrasound. It is sent both as
        /// the RudderStack organisation id and, through AnalyticsHelpers.ToStableOrganisationGuid,
        /// as the RudderStack user id, so changing it moves those template events to a different
        /// organisation key.
        /// </summary>
        private const int _rudderstackUserOrgNa = 0;
        
     
        /// <summary>
        /// Turns a ProductAnalyticsEvent into a string-named event. Name is built from Context and
        /// NameWithoutContext by AnalyticsHelpers.BuildEventName, the second TrackEvent argument is
        /// always null, and properties default to null. The three TrackSupport methods call it
        /// without properties; being private, it is reachable only inside this class.
        /// </summary>
        private static void _TrackEvent(this IAnalyticsTracker x, ProductAnalyticsEvent eventDefinition, AnalyticsProperties properties = null)
        {
	       
            x.TrackEvent(eventDefinition.Name, null, properties);
        }  
        /// <summary>
        /// Sends a desktop page-view event for the patient message compose page, using global
        /// properties for a logged-in healthcare professional and scope All. It is the only event
        /// here built with CreateForDesktop rather than CreateForServer.
        /// </summary>
        public static IAnalyticsTracker TrackMessageOpenPatientThreadSms(
            this IAnalyticsTracker x,
            bool isFromPatientSelector,
            int openSmsOnlyCount,
            bool isSendSMSOnlyWindow,
            TimeSpan elapsed
        )
        {

            return x.TrackEvent(UserAnalyticsEvent.CreateForDesktop(EventObjectName.PatientMessageCompose, EventObjectType.Page, EventAction.View), AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn), AnalyticsTrackerScope.All);
            
        }
        
         /// <summary>
         /// This accessor and the ones after it, down to SelfBook, build a new tracker around x on
         /// every call and cache nothing. Callers that fire several events in one area can keep the
         /// returned object instead of calling the accessor again.
         /// </summary>
         public static AnalyticsSmsTracker Sms(this IAnalyticsTracker x)
            {
                return new AnalyticsSmsTracker(x);
            }
            public static AnalyticsComposeTracker Compose(this IAnalyticsTracker x)
            {
                return new AnalyticsComposeTracker(x);
            }
            public static AnalyticsAmbientScribeTracker AmbientScribe(this IAnalyticsTracker x)
            {
                return new AnalyticsAmbientScribeTracker(x);
            }
            public static AnalyticsFloreyTracker Florey(this IAnalyticsTracker x)
            {
                return new AnalyticsFloreyTracker(x);
            }
            public static AnalyticsVideoConsultTracker VideoConsult(this IAnalyticsTracker x)
            {
                return new AnalyticsVideoConsultTracker(x);
            }
            
            public static AnalyticsEmailTracker Email(this IAnalyticsTracker x)
            {
                // Email and ContactBrowser return the same AnalyticsEmailTracker type and differ
                // only in the context string. That string is the EmailContext enum member name
                // taken via ToString, so renaming ExternalEmail or ContactBrowser in that enum
                // changes the value the tracker receives.
                return new AnalyticsEmailTracker(x, AnalyticPropertyValue.EmailContext.ExternalEmail.ToString());
            }
            
            public static AnalyticsEmailTracker ContactBrowser(this IAnalyticsTracker x)
            {
                return new AnalyticsEmailTracker(x, AnalyticPropertyValue.EmailContext.ContactBrowser.ToString());
            }
            
            public static AnalyticsAttachmentsTracker Attachments(this IAnalyticsTracker x)
            {
                return new AnalyticsAttachmentsTracker(x);
            }
            
            public static AnalyticsContentTracker Content(this IAnalyticsTracker x)
            {
                return new AnalyticsContentTracker(x);
            }
            
            public static AnalyticsTemplateTracker Templates(this IAnalyticsTracker x)
            {
                return new AnalyticsTemplateTracker(x);
            }
            
            public static AnalyticsPatientThreadTracker PatientThread(this IAnalyticsTracker x)
            {
                return new AnalyticsPatientThreadTracker(x);
            }

            public static AnalyticsUnifiedInboxTracker UnifiedInbox(this IAnalyticsTracker x)
            {
                return new AnalyticsUnifiedInboxTracker(x);
            }

            public static AnalyticsUnifiedComposeTracker UnifiedCompose(this IAnalyticsTracker x)
            {
                return new AnalyticsUnifiedComposeTracker(x);
            }

            public static AnalyticsWebView2Tracker WebView2(this IAnalyticsTracker x)
            {
                return new AnalyticsWebView2Tracker(x);
            }

            public static AnalyticsReferralTracker Referral(this IAnalyticsTracker x)
            {
                return new AnalyticsReferralTracker(x);
            }

            public static AnalyticsToolbarTracker Toolbar(this IAnalyticsTracker x)
            {
                return new AnalyticsToolbarTracker(x);
            }

            public static AnalyticsPatientMessageTracker PatientMessage(this IAnalyticsTracker x)
            {
                return new AnalyticsPatientMessageTracker(x);
            }
            public static AnalyticsClinicianMessageTracker ClinicianMessage(this IAnalyticsTracker x)
            {
                return new AnalyticsClinicianMessageTracker(x);
            }

            public static AnalyticsAccountTracker Account(this IAnalyticsTracker x)
            {
                return new AnalyticsAccountTracker(x);
            }
            
            public static AnalyticsLoginTracker Login(this IAnalyticsTracker x)
            {
                return new AnalyticsLoginTracker(x);
            }

            public static SelfBookTracker SelfBook(this IAnalyticsTracker x)
            {
                return new SelfBookTracker(x);
            }

             /// <summary>
             /// Records an organisation feature flag change as a server event with scope All. The
             /// organisation id is sent twice: directly as the RudderStack organisation id and,
             /// converted by ToStableOrganisationGuid, as the RudderStack user id, so the event is
             /// keyed to the organisation and not to a person. For id 42, both values derive from
             /// 42. Old and new values are booleans here, unlike in the module variant below.
             /// </summary>
             public static void TrackOrganisationFeatureUpdated(this IAnalyticsTracker x, EventUserType userType, string objectName, string objectDescription, bool oldValue, bool newValue, string updateType, string reason, string internalEmail, int userOrganisationId)
            {
                    // requires org id for properly identify the event against org, OR set global orgid to N/a, and buildForServer for server but not heap
                x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.OrganisationFeatureFlag, EventAction.Update),
                        AnalyticsProperties.CreateWithGlobalProperties(1, userType, EventUserLoggedInStatus.LoggedIn)
                            .AddRudderStackUserOrganisationId(userOrganisationId)
                            .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(userOrganisationId))
                            .AddProperty(Properties.ObjectName, objectName)
                            .AddProperty(Properties.ObjectDescription, objectDescription)
                            .AddProperty(Properties.OldValue, oldValue)
                            .AddProperty(Properties.NewValue, newValue)
                            .AddProperty(Properties.UpdateType, updateType)
                            .AddProperty(Properties.Reason, reason)
                            .AddProperty(Properties.InternalEmail, internalEmail),
                    AnalyticsTrackerScope.All);
            }

            /// <summary>
            /// Module counterpart of TrackOrganisationFeatureUpdated. It uses the same
            /// organisation-as-user identity but takes string old and new values, has no
            /// ObjectDescription, and adds optional deal fields. DealId and DealName go through
            /// AddPropertyIfValueNotNull, while the rest of the chain uses AddProperty, so only the
            /// deal fields use the conditional add.
            /// </summary>
            public static void TrackOrganisationModuleUpdated(this IAnalyticsTracker x, EventUserType userType, string objectName, string oldValue, string newValue, string updateType, string reason, string internalEmail, int userOrganisationId, string dealId, string dealName)
            {
                // requires org id for properly identify the event against org, OR set global orgid to N/a, and buildForServer for server but not heap
                x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.OrganisationModule, EventAction.Update),
                        AnalyticsProperties.CreateWithGlobalProperties(1, userType, EventUserLoggedInStatus.LoggedIn)
                            .AddRudderStackUserOrganisationId(userOrganisationId)
                            .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(userOrganisationId))
                            .AddProperty(Properties.ObjectName, objectName)
                            .AddProperty(Properties.OldValue, oldValue)
                            .AddProperty(Properties.NewValue, newValue)
                            .AddProperty(Properties.Reason, reason)
                            .AddProperty(Properties.InternalEmail, internalEmail)
                            .AddProperty(Properties.UpdateType, updateType)
                            .AddPropertyIfValueNotNull(Properties.DealId, dealId)
                            .AddPropertyIfValueNotNull(Properties.DealName, dealName),
                    AnalyticsTrackerScope.All);
            }

            /// <summary>
            /// Sends two string-named events in order. The second is sent on the tracker returned
            /// by the first, and the method returns the result of the second. Neither event carries
            /// properties.
            /// </summary>
            public static IAnalyticsTracker TrackSingleUserFlowDownloadedLocalChainInstaller(this IAnalyticsTracker x)
            {
               return x
                    .TrackEvent("Single User Flow", "Download Local Chain Installer", null)
                    .TrackEvent("Downloaded Installer", "Local Chain", null);
            }
            
              /// <summary>
              /// Uses the string-named overload, so no UserAnalyticsEvent or scope is involved. The
              /// template id and the caller's action text are sent as properties alongside the
              /// global ones for a logged-in healthcare professional.
              /// </summary>
              public static IAnalyticsTracker TrackMessageTemplateModification(
            this IAnalyticsTracker x,
            int templateId,
            string action
        )
        {
            return x.TrackEvent(
                "Message Template Modified",
                null,
                AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                                    .AddProperty(Properties.TemplateId, templateId)
                                    .AddProperty(Properties.Action, action));
        }
        
        /// <summary>
        /// Records a Valvirel-level template create or edit, where no organisation exists. The
        /// update flag chooses both the event action and the UpdateType property. True gives
        /// EventAction.Update and UpdateType "Edit"; false gives EventAction.Create and a null
        /// UpdateType, which is handed to AddPropertyIfValueNotNull.
        /// </summary>
        public static IAnalyticsTracker TrackMessageTemplateModificationUltrasound(
            this IAnalyticsTracker x,
            int templateId,
            bool update,
            string name,
            string group,
            bool? defaultPatientResponse,
            bool? isLive,
            object contentClassificationGroups
        )
        {
            // The organisation fields come from the zero constant. TemplateGroup is never left
            // blank: a null, empty or whitespace group is sent as "None", so "  " becomes "None"
            // while "Cardiology" is sent as is. Name, the default-response flag, the live flag and
            // the classification groups go through AddPropertyIfValueNotNull, so callers can pass
            // null for any of them.
            var properties = AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.Valvirel, EventUserLoggedInStatus.LoggedIn)
                                                .AddRudderStackUserId(AnalyticsHelpers.ToStableOrganisationGuid(_rudderstackUserOrgNa))
                                                .AddRudderStackUserOrganisationId(_rudderstackUserOrgNa)
                                                .AddProperty(Properties.TemplateId, templateId)
                                                .AddProperty(Properties.TemplateLevel, "Valvirel")
                                                .AddProperty(Properties.TemplateGroup, string.IsNullOrWhiteSpace(group) ? "None" : group)
                                                .AddPropertyIfValueNotNull(Properties.TemplateName, name)
                                                .AddPropertyIfValueNotNull(Properties.UpdateType, update ? "Edit" : null)
                                                .AddPropertyIfValueNotNull(Properties.IsDefaultPatientResponse, defaultPatientResponse)
                                                .AddPropertyIfValueNotNull(Properties.IsLive, isLive)
                                                .AddPropertyIfValueNotNull(Properties.ContentClassificationList, contentClassificationGroups);
               
                        // Built after the properties. Only the action depends on update; the
                        // object name is always Template.
                        var analyticsEvent = UserAnalyticsEvent.CreateForServer(EventObjectName.Template, (update? EventAction.Update : EventAction.Create));
                        
                        // org id set to n/a because we do not have org id and set as 0
                        return x.TrackEvent(
                            analyticsEvent,
                            properties,
                            AnalyticsTrackerScope.All);
               
        }
            /// <summary>
            /// Sends two events for one verification. First comes a string-named "Verified Email"
            /// event with no properties, then a server Account Verify event for a not-logged-in
            /// healthcare professional with scope All. The nullable product is passed to
            /// AddProperty whether or not it has a value.
            /// </summary>
            public static void TrackVerifiedEmail(this IAnalyticsTracker x, AnalyticPropertyValue.ClientApp? product)
            {
                x.TrackEvent("Verified Email", null, null);
                
                x.TrackEvent(
                        UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.Verify),
                        AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.NotLoggedIn)
                            .AddProperty(Properties.CreateAccountFor, product)
                    
                    , AnalyticsTrackerScope.All);
            }

            public static void TrackVerifiedEmailFail(this IAnalyticsTracker x, AnalyticPropertyValue.ClientApp? product)
            {
                // Differs from the success path in two ways: it has no string-named companion
                // event, and its scope is AppInsightsOnly rather than All.
                x.TrackEvent(
                        UserAnalyticsEvent.CreateForServer(EventObjectName.Account, EventAction.VerifyFail),
                        AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.NotLoggedIn)
                            .AddProperty(Properties.CreateAccountFor, product),
                
                    AnalyticsTrackerScope.AppInsightsOnly);
            }

            
            /// <summary>
            /// TrackOrganisationLinkCreate and its Fail twin differ only in EventAction.Create
            /// versus CreateFail. Both take a non-nullable product and send with scope All, unlike
            /// the verify failure, which narrows the scope.
            /// </summary>
            public static void TrackOrganisationLinkCreate(this IAnalyticsTracker x, EventUserType userType, AnalyticPropertyValue.ClientApp product)
            {
                x.TrackEvent(
                        UserAnalyticsEvent.CreateForServer(EventObjectName.AccountOrganisationLink, EventAction.Create),
                        AnalyticsProperties.CreateWithGlobalProperties(1, userType, EventUserLoggedInStatus.NotLoggedIn)
                            .AddProperty(Properties.CreateAccountFor, product),
                    AnalyticsTrackerScope.All);
            }

            public static void TrackOrganisationLinkCreateFail(this IAnalyticsTracker x, EventUserType userType, AnalyticPropertyValue.ClientApp product)
            {
                x.TrackEvent(
                        UserAnalyticsEvent.CreateForServer(EventObjectName.AccountOrganisationLink, EventAction.CreateFail),
                        AnalyticsProperties.CreateWithGlobalProperties(1, userType, EventUserLoggedInStatus.NotLoggedIn)
                            .AddProperty(Properties.CreateAccountFor, product),
                    
                    AnalyticsTrackerScope.All);
            }
            
            /// <summary>
            /// Unlike the organisation-keyed events above, this one uses the joining application
            /// user's id as the RudderStack user id and the workspace id as the organisation id.
            /// IsProxyAction comes from proxyUserId. A null id gives false; an id such as "u-7"
            /// gives true and is also passed as ProxyUser through AddPropertyIfValueNotNull.
            /// </summary>
            public static void TrackUserJoinedOrganisation(this IAnalyticsTracker x, string applicationUserId, int workspaceId, string roleCode, string nationalCode, EventUserType eventUserType, string origin, string proxyUserId)
            {
                x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.AccountUserOrganisation, EventAction.Create),
                        AnalyticsProperties.CreateWithGlobalProperties(4, eventUserType, EventUserLoggedInStatus.LoggedIn)
                            .AddRudderStackUserId(applicationUserId)
                            .AddRudderStackUserOrganisationId(workspaceId)
                            .AddProperty(Properties.OrganisationRoleCode, roleCode)
                            .AddProperty(Properties.OrganisationNationalCode, nationalCode)
                            .AddProperty(Properties.Origin,  origin)
                            .AddProperty(Properties.IsProxyAction, proxyUserId != null)
                            .AddPropertyIfValueNotNull(Properties.ProxyUser, proxyUserId),

                    AnalyticsTrackerScope.All);
            }
            
            /// <summary>
            /// Uses the literal key "action" rather than a Properties constant, so renaming entries
            /// in Properties leaves this key unchanged. The user type is Valvirel and the status is
            /// not logged in.
            /// </summary>
            public static void TrackSlackOrganisationAction(this IAnalyticsTracker x, string action)
            {
                x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.AccountOrganisationSlack, EventAction.SlackAction),
                        AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.Valvirel, EventUserLoggedInStatus.NotLoggedIn)
                            .AddProperty("action", action),

                    AnalyticsTrackerScope.All);
            }
            
            /// <summary>
            /// String-named event with no properties and no scope; the returned tracker allows
            /// chaining.
            /// </summary>
            public static IAnalyticsTracker TrackUserRegistered(this IAnalyticsTracker x)
            {
                return x.TrackEvent("Registered", null, null);
            }
            
            /// <summary>
            /// This and the next two support actions carry no properties. Each maps to one
            /// ProductAnalyticsEvent from Events and goes through _TrackEvent, so the name sent is
            /// whatever ProductAnalyticsEvent.Name builds.
            /// </summary>
            public static void TrackSupportResentVerifyEmail(this IAnalyticsTracker x)
            {
                x._TrackEvent(Events.SupportResentVerifyEmail);
            }
            
            public static void TrackSupportResentResetPassword(this IAnalyticsTracker x)
            {
                x._TrackEvent(Events.SupportResentPasswordResetEmail);
            }

            public static void TrackSupportResentMagicLink(this IAnalyticsTracker x)
            {
                x._TrackEvent(Events.SupportResentMagicLinkEmail);
            }
            
            /// <summary>
            /// Batch, QuestionnaireTracker, QuestionnaireQuestionTracker and Notification follow
            /// the accessor pattern above, returning a new wrapper around the tracker on each call.
            /// </summary>
            public static BatchMessagesTracker Batch(this IAnalyticsTracker x)
            {
                return new BatchMessagesTracker(x);
            }

               public static QuestionnaireTracker QuestionnaireTracker(this IAnalyticsTracker tracker)
            {
                return new QuestionnaireTracker(tracker);
            }
            
            public static QuestionTracker QuestionnaireQuestionTracker(this IAnalyticsTracker tracker)
            {
                return new QuestionTracker(tracker);
            }
            
            public static NotificationsTracker Notification(this IAnalyticsTracker x)
            {
                return new NotificationsTracker(x);
            }
            

            /// <summary>
            /// Patient-side event for opening a Florey survey. It is built with the two-argument
            /// CreateWithGlobalProperties, which passes no logged-in status. The nullable
            /// organisation id is passed straight to AddRudderStackUserOrganisationId, and no
            /// RudderStack user id or anonymous patient id is attached.
            /// </summary>
            public static IAnalyticsTracker TrackOpenedFloreySurvey(
                this IAnalyticsTracker x,
                int? organisationId,
                int enrolmentId,
                Guid conditionKey,
                string conditionName,
                string floreyType)
            {
                return x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.FloreyEnrolment, EventAction.Opened),
                    AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.Patient)
                        .AddProperty(Properties.EnrolmentId, enrolmentId)
                        .AddProperty(Properties.ConditionId, conditionKey)
                        .AddProperty(Properties.ConditionName, conditionName)
                        .AddProperty(Properties.FloreyType, floreyType)
                        .AddRudderStackUserOrganisationId(organisationId)
               
                    , AnalyticsTrackerScope.All);
            }

            /// <summary>
            /// Records a patient's questionnaire response with counts, timing, error and message
            /// details. Identity comes last in the chain: the anonymous patient id, the nullable
            /// organisation id, and a user id that is the stable organisation guid when an
            /// organisation is known and null otherwise. So organisation 42 gives
            /// ToStableOrganisationGuid(42), while a null organisation gives a null user id rather
            /// than the guid for 0 that GetValueOrDefault would produce.
            /// </summary>
            public static IAnalyticsTracker TrackQuestionnaireResponseCreate(this IAnalyticsTracker x,
                int? organisationId,
                int completionPeriod,
                DateTimeOffset enrolmentTime,
                Guid conditionKey,
                string conditionName,
                Guid graphId,
                bool isPresetQuestionnaire,
                double timeTakenSec,
                Guid? patientId,
                bool hasError,
                string errorDescription,
                int attachmentCount,
                int imageAttachmentCount,
                int questionCount,
                int messageCount,
                int enrolmentId,
                int? messageId,
                AnalyticPropertyValue.MessageType? messageType,
                Guid? valvirelMessageId,
                int? batchId,
                bool isQuestionnairePreview)
            {
                // EnrolmentTimestampUtc uses the round-trip "O" format, which keeps the offset and
                // fractional seconds of the DateTimeOffset exactly as passed, with no conversion
                // here. IsBatch is true exactly when batchId has a value, while BatchId itself is
                // passed to AddProperty in both cases. MessageUuid alone goes through
                // AddPropertyIfValueNotNull.
                return x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.QuestionnaireResponse, EventAction.Create),
                    AnalyticsProperties.CreateWithGlobalProperties(5, EventUserType.Patient)
                        .AddProperty(Properties.CompletionPeriod, completionPeriod)
                        .AddProperty(Properties.EnrolmentTimestampUtc, enrolmentTime.ToString("O"))
                        .AddProperty(Properties.QuestionnaireId, conditionKey)
                        .AddProperty(Properties.QuestionnaireName, conditionName)
                        .AddProperty(Properties.QuestionnaireVersionId, graphId)
                        .AddProperty(Properties.IsPresetQuestionnaire, isPresetQuestionnaire)
                        .AddProperty(Properties.TimeTakenSec, timeTakenSec)
                        .AddProperty(Properties.HasError, hasError)
                        .AddProperty(Properties.ErrorReason, errorDescription)
                        .AddProperty(Properties.CountAttachment, attachmentCount)
                        .AddProperty(Properties.CountAttachmentImage, imageAttachmentCount)
                        .AddProperty(Properties.CountQuestion, questionCount)
                        .AddProperty(Properties.CountReminderMessage, messageCount)
                        .AddProperty(Properties.EnrolmentId, enrolmentId)
                        .AddProperty(Properties.MessageId, messageId)
                        .AddProperty(Properties.MessageType, messageType)
                        .AddPropertyIfValueNotNull(Properties.MessageUuid, valvirelMessageId)
                        .AddProperty(Properties.BatchId, batchId)
                        .AddProperty(Properties.IsBatch, batchId.HasValue)
                        .AddProperty("isQuestionnairePreview", isQuestionnairePreview)
                        .AddRudderStackAnonymousPatientId(patientId)
                        .AddRudderStackUserOrganisationId(organisationId)
                        .AddRudderStackUserId(organisationId.HasValue ? AnalyticsHelpers.ToStableOrganisationGuid(organisationId.GetValueOrDefault()) : null),
                    AnalyticsTrackerScope.All);
            }
            
            /// <summary>
            /// Lighter response event with no questionnaire, enrolment id or batch fields. It
            /// follows the same identity rule as TrackQuestionnaireResponseCreate: the organisation
            /// id, null or not, goes to AddRudderStackUserOrganisationId, and the user id is the
            /// stable organisation guid only when an organisation id is present.
            /// </summary>
            public static IAnalyticsTracker TrackFinishedPatientResponse(this IAnalyticsTracker x,
                int? organisationId,
                DateTimeOffset enrolmentTime,
                double timeTakenSec,
                int attachmentCount,
                int imageAttachmentCount,
                Guid? patientId,
                bool hasError,
                string errorDescription,
                int? messageId,
                AnalyticPropertyValue.MessageType? messageType,
                Guid? valvirelMessageId)
            {
                // Response is from a patient, so we need to group their responses by the AnonymousPatientId
                return x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.MessageResponse, EventAction.Create),
                    AnalyticsProperties.CreateWithGlobalProperties(4, EventUserType.Patient)
                        .AddProperty(Properties.EnrolmentTimestampUtc, enrolmentTime.ToString("O"))
                        .AddProperty(Properties.TimeTakenSec, timeTakenSec)
                        .AddProperty(Properties.HasError, hasError)
                        .AddProperty(Properties.ErrorReason, errorDescription)
                        .AddProperty(Properties.CountAttachment, attachmentCount)
                        .AddProperty(Properties.CountAttachmentImage, imageAttachmentCount)
                        .AddProperty(Properties.MessageId, messageId)
                        .AddProperty(Properties.MessageType, messageType)
                        .AddPropertyIfValueNotNull(Properties.MessageUuid, valvirelMessageId)
                        .AddRudderStackAnonymousPatientId(patientId) // source of AnonymousPatientId
                        .AddRudderStackUserOrganisationId(organisationId)
                        .AddRudderStackUserId(organisationId.HasValue ? AnalyticsHelpers.ToStableOrganisationGuid(organisationId.GetValueOrDefault()) : null),
                    AnalyticsTrackerScope.All);
            }
            
            /// <summary>
            /// Records a patient portal login attempt as a not-logged-in patient. The caller
            /// supplies the stable organisation id string directly instead of it being derived with
            /// ToStableOrganisationGuid. The message id is attached with AddContextlessProperty
            /// under the literal key "messageUuid". HasError is true only when errorReason has a
            /// non-whitespace character: null, "" or " " give false and "expired" gives true, and
            /// ErrorReason is added either way.
            /// </summary>
            public static IAnalyticsTracker TrackPatientPortalLogIn(this IAnalyticsTracker x,
                AnalyticPropertyValue.PatientLoginType loginType,
                int organisationId,
                Guid patientId,
                string stableOrganisationId,
                Guid valvirelMessageId,
                string errorReason,
                string trustedDeviceState)
            {
                
                return x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.ConversationAuth, EventAction.LogIn),
                    AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.Patient, EventUserLoggedInStatus.NotLoggedIn)
                        .AddContextlessProperty("messageUuid", valvirelMessageId)
                
                        .AddRudderStackUserId(stableOrganisationId)
                        .AddRudderStackUserOrganisationId(organisationId)
                
                        .AddRudderStackAnonymousPatientId(patientId) // source of AnonymousPatientId
                        .AddProperty(Properties.HasError, String.IsNullOrWhiteSpace(errorReason) == false)
                        .AddProperty(Properties.ErrorReason, errorReason)
                        .AddProperty(Properties.LoginType, loginType)
                        .AddProperty("trustedDeviceState", trustedDeviceState),
               
                    AnalyticsTrackerScope.All);
            }
                
            
                /// <summary>
                /// Records a healthcare professional enrolling a patient in a Florey. The
                /// RudderStack user id is therefore the application user's id rather than an
                /// organisation guid, and the organisation id may be null. The graph key goes under
                /// GraphId, and the preview flag under the literal key "isQuestionnairePreview",
                /// the same literal TrackQuestionnaireResponseCreate uses.
                /// </summary>
                public static IAnalyticsTracker TrackFloreyEnrolment(
                    this IAnalyticsTracker x,
                    int? organisationId,
                    Guid conditionId,
                    Guid graphKey,
                    string conditionName,
                    AnalyticPropertyValue.FloreyEnrolmentOrigin enrolmentType,
                    string floreyType,
                    AnalyticPropertyValue.PatientType patientType,
                    int enrolmentId,
                    string applicationUserId,
                    bool isQuestionnairePreview
                )
                {
                    return x.TrackEvent(UserAnalyticsEvent.CreateForServer(EventObjectName.FloreyEnrolment, EventAction.Enrolled),
                        AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                            .AddProperty(Properties.ConditionId, conditionId)
                            .AddProperty(Properties.GraphId, graphKey)
                            .AddProperty(Properties.ConditionName, conditionName)
                            .AddProperty(Properties.FloreyEnrolmentOrigin, enrolmentType)
                            .AddProperty(Properties.FloreyType, floreyType)
                            .AddProperty(Properties.PatientType, patientType)
                            .AddProperty(Properties.EnrolmentId, enrolmentId)
                            .AddProperty("isQuestionnairePreview", isQuestionnairePreview)
                            .AddRudderStackUserOrganisationId(organisationId)
                            .AddRudderStackUserId(applicationUserId),
                        AnalyticsTrackerScope.All);
                }
            
            
             /// <summary>
             /// Patient attachment action in a conversation, sent with user type Patient and status
             /// LoggedIn. Identity follows the nullable-organisation rule of the response events,
             /// and HasError follows the whitespace rule of TrackPatientPortalLogIn. The action
             /// goes under ActionSelected. Message and batch ids are passed to AddProperty even
             /// when null, while MessageUuid is conditional.
             /// </summary>
             public static IAnalyticsTracker TrackPatientPortalAttachmentInteraction(this IAnalyticsTracker x,
                
                 AnalyticPropertyValue.PatientConversationAttachmentAction attachmentAction,
                 AnalyticPropertyValue.AttachmentUserType attachmentUserType,
                 AnalyticPropertyValue.AttachmentType attachmentType,
                 int? organisationId,
                 Guid? patientId,
                 string documentId,
                    int? messageId,
                    int? batchId,
                 string errorReason,
                 AnalyticPropertyValue.MessageType? messageType,
                 Guid? valvirelMessageId

                 )
            {
                return x.TrackEvent(
                    UserAnalyticsEvent.CreateForServer(EventObjectName.ConversationAttachment, EventAction.Select),
                        AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.Patient, EventUserLoggedInStatus.LoggedIn)
                            .AddRudderStackUserId(organisationId.HasValue ? AnalyticsHelpers.ToStableOrganisationGuid(organisationId.GetValueOrDefault()) : null)
                            .AddRudderStackUserOrganisationId(organisationId)
                            
                            .AddRudderStackAnonymousPatientId(patientId) // source of AnonymousPatientId
                            .AddProperty(Properties.HasError, String.IsNullOrWhiteSpace(errorReason) == false)
                            .AddProperty(Properties.ErrorReason, errorReason)
                            .AddProperty(Properties.AttachmentUserType, attachmentUserType)
                            .AddProperty(Properties.AttachmentType, attachmentType)
                            .AddProperty(Properties.ActionSelected, attachmentAction)
                            .AddProperty(Properties.MessageId, messageId)
                            .AddProperty(Properties.MessageType, messageType)
                            .AddPropertyIfValueNotNull(Properties.MessageUuid, valvirelMessageId)
                            .AddProperty(Properties.BatchId, batchId)
                            .AddProperty(Properties.DocumentId, documentId),
               
                    AnalyticsTrackerScope.All
                );
            }
            
            /// <summary>
            /// SmsStatusReporting, RecordView and PatientInitiatedTracker are further accessors
            /// that create a new wrapper on each call.
            /// </summary>
            public static AnalyticsSmsStatusReportingTracker SmsStatusReporting(this IAnalyticsTracker x)
            {
                return new AnalyticsSmsStatusReportingTracker(x);
            }
            
            public static AnalyticsRecordViewTracker RecordView(this IAnalyticsTracker x)
            {
                return new AnalyticsRecordViewTracker(x);
            }
            
            public static AnalyticsPatientInitiatedTracker PatientInitiatedTracker(this IAnalyticsTracker x)
            {
                return new AnalyticsPatientInitiatedTracker(x);
            }
            
             /// <summary>
             /// Update to a patient conversation. The conversation properties come from
             /// AddConversationIdentity, and no RudderStack user id is set, so the event carries
             /// only the organisation and anonymous patient ids as identity. The organisation id is
             /// required here, not nullable.
             /// </summary>
             public static IAnalyticsTracker TrackPatientConversationUpdate(this IAnalyticsTracker x,
                ConversationIdentity conversationIdentity,
                int organisationId,
                AnalyticPropertyValue.PatientConversationUpdateType updateType,
                Guid? anonymousPatientId)
            {
                return x.TrackEvent(
                    UserAnalyticsEvent.CreateForServer(EventObjectName.PatientConversation, EventAction.Update),
                    AnalyticsProperties.CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                        .AddConversationIdentity(conversationIdentity)
                       
                        .AddRudderStackUserOrganisationId(organisationId)
                        .AddProperty(Properties.UpdateType, updateType)
                        .AddRudderStackAnonymousPatientId(anonymousPatientId), // source of AnonymousPatientId
                 
                    AnalyticsTrackerScope.All);
            }
            
              /// <summary>
              /// Same shape as TrackPatientConversationUpdate, but uses
              /// EventObjectName.ClinicianConversation and a different first
              /// CreateWithGlobalProperties argument. It takes the same
              /// PatientConversationUpdateType enum, so both events share update-type values.
              /// </summary>
              public static IAnalyticsTracker TrackClinicianConversationUpdate(this IAnalyticsTracker x,
                ConversationIdentity conversationIdentity,
                int organisationId,
                AnalyticPropertyValue.PatientConversationUpdateType updateType,
                Guid? anonymousPatientId)
            {
                return x.TrackEvent(
                    UserAnalyticsEvent.CreateForServer(EventObjectName.ClinicianConversation, EventAction.Update),
                    AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                        .AddConversationIdentity(conversationIdentity)
                       
                        .AddRudderStackUserOrganisationId(organisationId)
                        .AddProperty(Properties.UpdateType, updateType)
                        .AddRudderStackAnonymousPatientId(anonymousPatientId), // source of AnonymousPatientId
                 
                    AnalyticsTrackerScope.All);
            }

                 /// <summary>
                 /// Accessor for conversation content events, following the new-wrapper-per-call
                 /// pattern; callers must use the lower-case method name as written.
                 /// </summary>
                 public static AnalyticsConversationContentTracker conversationContentTracker(this IAnalyticsTracker x)
                 {
                     return new AnalyticsConversationContentTracker(x);
                 }
    }
}
