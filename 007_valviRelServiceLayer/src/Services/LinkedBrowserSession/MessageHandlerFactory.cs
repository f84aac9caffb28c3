/*
 * Builds one request handler for each incoming web-to-native message in a given workspace. The
 * constructor only stores a fixed set of shared services. CreateHandler parses the message's Type
 * string into WebToNativeMessageType and picks the matching handler. It passes that handler the
 * request id, the workspace id, the scheduler provider and the services that kind of request
 * needs. For most Mutate and all Query kinds it also passes the message's own payload property.
 * Unknown or unhandled types fall back to RequestNotSupportedHandler instead of throwing, and the
 * same service instances go into every handler created.
 */
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using Valvirel.Library.Extensions;
using Serilog;
using System;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class MessageHandlerFactory : IMessageHandlerFactory
    {
        /// <summary>
        /// Held for the factory's lifetime and handed to handlers as they are built; every field is
        /// used by at least one case below, and the scheduler provider by all of them.
        /// </summary>
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IIdentityProvider _identityProvider;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly IPrincipalSystemSyncService _principalSystemSyncService;
        private readonly IOrganisationMembershipProvider _orgMembershipProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly IOpenSolvelinWindowProvider _openSolvelinWindowProvider;
        private readonly IPatientDemographicsService _patientDemographicsService;
        private readonly IPatientDemographicsSyncService _patientDemographicsSyncService;
        private readonly ISaveConversationItemsToRecordService _saveConversationItemsToRecordService;
        private readonly IAttachmentUploadService _attachmentUploadService;
        private readonly IConversationIdProvider _conversationIdProvider;
        private readonly ILogoutAndRestartProvider _logoutAndRestartProvider;
        private readonly IWorkspaceUnreadCountProvider _workspaceUnreadCountProvider;
        private readonly IAttachmentService _attachmentService;
        private readonly IOrganisationClient _organisationClient;
        private readonly IWebViewSignalRProxyMessageProvider _webViewSignalRProxyMessageProvider;
        private readonly IWebViewSignalRProxyConnectionLifecycleEventProvider _webViewSignalRProxyConnectionLifecycleEventProvider;
        private readonly IComposeWindowVisibilityService _composeWindowVisibilityService;
        private readonly IComposeWindowCloseAttemptService _composeWindowCloseAttemptService;
        private readonly IComposeWindowCloseCommandService _composeWindowCloseCommandService;
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly IComposeContentService _composeContentService;
        private readonly IPageNavigationProvider _pageNavigationProvider;
        private readonly IHcpComposeWindowCloseAttemptService _hcpComposeWindowCloseAttemptService;
        private readonly IHcpComposeWindowCloseCommandService _hcpComposeWindowCloseCommandService;

        /// <summary>
        /// Stores each argument as given with no null checks, so a null service is not caught here
        /// but passed on to whichever handlers receive it.
        /// </summary>
        public MessageHandlerFactory(
            IDesktopSchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            IClinicalSystemService clinicalSystemService,
            IPrincipalSystemSyncService principalSystemSyncService,
            IOrganisationMembershipProvider orgMembershipProvider,
            IPatientProvider patientProvider,
            IOpenSolvelinWindowProvider openSolvelinWindowProvider,
            IPatientDemographicsService patientDemographicsService,
            IPatientDemographicsSyncService patientDemographicsSyncService,
            ISaveConversationItemsToRecordService saveConversationItemsToRecordService,
            IAttachmentUploadService attachmentUploadService,
            IConversationIdProvider conversationIdProvider,
            ILogoutAndRestartProvider logoutAndRestartProvider,
            IWorkspaceUnreadCountProvider workspaceUnreadCountProvider,
            IAttachmentService attachmentService,
            IOrganisationClient organisationClient,
            IWebViewSignalRProxyMessageProvider webViewSignalRProxyMessageProvider,
            IWebViewSignalRProxyConnectionLifecycleEventProvider webViewSignalRProxyConnectionLifecycleEventProvider,
            IComposeWindowVisibilityService composeWindowVisibilityService,
            IComposeWindowCloseAttemptService composeWindowCloseAttemptService,
            IComposeWindowCloseCommandService composeWindowCloseCommandService,
            IApplicationContextProvider applicationContextProvider,
            IComposeContentService composeContentService,
            IPageNavigationProvider pageNavigationProvider,
            IHcpComposeWindowCloseAttemptService hcpComposeWindowCloseAttemptService,
            IHcpComposeWindowCloseCommandService hcpComposeWindowCloseCommandService)
        {
            _schedulerProvider = schedulerProvider;
            _identityProvider = identityProvider;
            _clinicalSystemService = clinicalSystemService;
            _principalSystemSyncService = principalSystemSyncService;
            _orgMembershipProvider = orgMembershipProvider;
            _patientProvider = patientProvider;
            _openSolvelinWindowProvider = openSolvelinWindowProvider;
            _patientDemographicsService = patientDemographicsService;
            _patientDemographicsSyncService = patientDemographicsSyncService;
            _saveConversationItemsToRecordService = saveConversationItemsToRecordService;
            _attachmentUploadService = attachmentUploadService;
            _conversationIdProvider = conversationIdProvider;
            _logoutAndRestartProvider = logoutAndRestartProvider;
            _workspaceUnreadCountProvider = workspaceUnreadCountProvider;
            _attachmentService = attachmentService;
            _organisationClient = organisationClient;
            _webViewSignalRProxyMessageProvider = webViewSignalRProxyMessageProvider;
            _webViewSignalRProxyConnectionLifecycleEventProvider = webViewSignalRProxyConnectionLifecycleEventProvider;
            _composeWindowVisibilityService = composeWindowVisibilityService;
            _composeWindowCloseAttemptService = composeWindowCloseAttemptService;
            _composeWindowCloseCommandService = composeWindowCloseCommandService;
            _applicationContextProvider = applicationContextProvider;
            _composeContentService = composeContentService;
            _pageNavigationProvider = pageNavigationProvider;
            _hcpComposeWindowCloseAttemptService = hcpComposeWindowCloseAttemptService;
            _hcpComposeWindowCloseCommandService = hcpComposeWindowCloseCommandService;
        }

        /// <summary>
        /// Returns a new handler on every call; nothing is cached, so two messages with the same
        /// request id get two separate handlers.
        /// </summary>
        public IRequestHandler CreateHandler(int workspaceId, ValvirelWebToNativeMessage message)
        {
            // The request id is read before the type is checked, so even the not-supported
            // handlers are built with it.
            var requestId = message.RequestId.Value;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings: a Type of
            // "subscribeCurrentPatient" fails and lands in this branch, while "5" parses to enum
            // value 5 even if no member has it and then reaches the default case; a null Type also
            // fails here.
            if (!Enum.TryParse<WebToNativeMessageType>(message.Type, out var messageType))
            {
                Log.Error("Error deserialising message, could not determine type {Type} {RequestId}", message.Type, message.RequestId); // I don't think we want to log the whole message here, cos it may contain sensitive patient data.
                // Passes the raw Type string, since there is no parsed value to give.
                return new RequestNotSupportedHandler(requestId, workspaceId, message.Type, _schedulerProvider);
            }

            // Subscribe cases pass no payload, while Mutate and Query cases take theirs from the
            // matching message property. Constructor parameter order differs between handlers. For
            // example, the scheduler provider comes last for the conversation id, page navigation,
            // SignalR subscription and SignalRClientOn handlers, so check each signature when
            // adding a case.
            switch (messageType)
            {
                case WebToNativeMessageType.SubscribeWorkspaceChanges:
                    // The only handler here built without the workspace id.
                    return new SubscribeWorkspaceChangesHandler(requestId, _schedulerProvider, _identityProvider, _principalSystemSyncService);
                case WebToNativeMessageType.SubscribeMedicalRecordConnection:
                    // Takes the most services of any case: clinical system, principal sync,
                    // attachment service and application context together.
                    return new SubscribeMedicalRecordConnectionHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService, _principalSystemSyncService, _attachmentService, _applicationContextProvider);
                case WebToNativeMessageType.SubscribeCurrentPatient:
                    return new SubscribeCurrentPatientHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService);
                case WebToNativeMessageType.SubscribeCurrentPatientIdentity:
                    return new SubscribeCurrentPatientIdentityHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService);
                case WebToNativeMessageType.SubscribeCurrentPatientFailureReason:
                    return new SubscribeCurrentPatientFailureReasonHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService);
                case WebToNativeMessageType.SubscribePatientDemographics:
                    return new SubscribePatientDemographicsHandler(requestId, workspaceId, _schedulerProvider, _patientDemographicsSyncService);
                case WebToNativeMessageType.SubscribeConversationId:
                    return new SubscribeConversationIdHandler(requestId, workspaceId, _conversationIdProvider, _schedulerProvider);
                case WebToNativeMessageType.SubscribePageNavigationRequest:
                    return new SubscribePageNavigationRequestHandler(requestId, workspaceId, _pageNavigationProvider, _schedulerProvider);
                case WebToNativeMessageType.SubscribeWindowOpenStatus:
                    // Unlike the other cases, this one receives the stream returned by Changes()
                    // rather than the service, so Changes() runs inside CreateHandler and a null
                    // visibility service would throw here.
                    return new SubscribeWindowOpenStatusHandler(requestId, workspaceId, _schedulerProvider, _composeWindowVisibilityService.Changes());
                case WebToNativeMessageType.SubscribeWindowCloseAttempt:
                    // Uses the non-HCP close-attempt service; SubscribeHcpWindowCloseAttempt below
                    // is given its own separately injected service.
                    return new SubscribeWindowCloseAttemptHandler(requestId, workspaceId, _schedulerProvider, _composeWindowCloseAttemptService);
                case WebToNativeMessageType.SubscribeSignalRInvocations:
                    return new SubscribeSignalRInvocationsHandler(requestId, workspaceId, _webViewSignalRProxyMessageProvider, _schedulerProvider);
                case WebToNativeMessageType.SubscribeSignalRLifecycleEvents:
                    return new SubscribeSignalRLifecycleEventsHandler(requestId, workspaceId, _webViewSignalRProxyConnectionLifecycleEventProvider, _schedulerProvider);
                case WebToNativeMessageType.SubscribeHcpWindowCloseAttempt:
                    return new SubscribeHcpWindowCloseAttemptHandler(requestId, workspaceId, _schedulerProvider, _hcpComposeWindowCloseAttemptService);
                case WebToNativeMessageType.MutateChangeMedicalRecordPatient:
                    // This and the other cases that pass message.X without ?. hand over the
                    // payload object as read, which is null when the JSON lacked it.
                    return new MutateChangeMedicalRecordPatientHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService, message.MutateChangeMedicalRecordPatient);
                case WebToNativeMessageType.MutateChangeWorkspace:
                    // Gets both the current workspace id and the requested one; with no payload
                    // the requested id is null instead of an exception being thrown here.
                    return new MutateChangeWorkspaceHandler(requestId, workspaceId, message.MutateChangeWorkspace?.WorkspaceId, _schedulerProvider, _principalSystemSyncService, _orgMembershipProvider);
                case WebToNativeMessageType.MutateOpenSolvelinWindow:
                    return new MutateOpenSolvelinWindowHandler(requestId, workspaceId, _schedulerProvider, _openSolvelinWindowProvider, message.MutateOpenSolvelinWindow);
                case WebToNativeMessageType.MutateSyncPatientDemographics:
                    // Only the patient identity inside the payload is passed, not the payload
                    // object; a missing payload gives null.
                    return new MutateSyncPatientDemographicsHandler(requestId, workspaceId, _schedulerProvider, _patientDemographicsSyncService, message.MutateSyncPatientDemographics?.PatientExternalIdentityDto);
                case WebToNativeMessageType.MutateSaveConversationItemsToRecord:
                    return new MutateSaveConversationItemsToRecordHandler(requestId, workspaceId, _schedulerProvider, _saveConversationItemsToRecordService, message.MutateSaveConversationItemsToRecord);
                case WebToNativeMessageType.MutateUploadPatientRecordAttachment:
                    return new MutateUploadPatientRecordAttachmentHandler(requestId, workspaceId, _schedulerProvider, _patientProvider, _attachmentUploadService, message.MutateUploadPatientRecordAttachment);
                case WebToNativeMessageType.MutateAcknowledgeMedicalRecordUserChange:
                    return new MutateAcknowledgeMedicalRecordUserChangeHandler(requestId, workspaceId, _schedulerProvider, _principalSystemSyncService, _logoutAndRestartProvider, message.MutateAcknowledgeMedicalRecordUserChange);
                case WebToNativeMessageType.MutateSignalRClientOn:
                    // Needs the proxy message provider as well as the organisation client, whereas
                    // MutateSignalRClientInvoke below takes only the client.
                    return new MutateSignalRClientOnHandler(requestId, workspaceId, message.MutateSignalRClientOn, _webViewSignalRProxyMessageProvider, _organisationClient, _schedulerProvider);
                case WebToNativeMessageType.MutateForwardUnreadItems:
                    return new MutateForwardUnreadItemsHandler(requestId, workspaceId, _schedulerProvider, _workspaceUnreadCountProvider, message.MutateForwardUnreadItems);
                case WebToNativeMessageType.MutateCloseHcpWindow:
                    // Goes through the HCP close-command service; MutateCloseWindow further down
                    // uses the separate non-HCP one.
                    return new MutateCloseHcpWindowHandler(requestId, workspaceId, _schedulerProvider, _hcpComposeWindowCloseCommandService);
                case WebToNativeMessageType.QuerySearchPatients:
                    return new QuerySearchPatientsHandler(requestId, workspaceId, _schedulerProvider, _clinicalSystemService, message.QuerySearchPatients);
                case WebToNativeMessageType.QueryPatientCommunicationConsent:
                    return new QueryPatientCommunicationConsentHandler(requestId, workspaceId, _schedulerProvider, _patientProvider, message.QueryPatientCommunicationConsent?.PatientExternalIdentityDto);
                case WebToNativeMessageType.QueryPatientDemographics:
                    // Two values come from the same payload; if it is absent both arguments are
                    // null, PushToServer included.
                    return new QueryPatientDemographicsHandler(requestId, workspaceId, _schedulerProvider, _patientDemographicsService, message.QueryPatientDemographics?.PatientExternalIdentityDto, message.QueryPatientDemographics?.PushToServer);
                case WebToNativeMessageType.QueryPatientRecordAttachments:
                    return new QueryPatientRecordAttachmentsHandler(requestId, workspaceId, _schedulerProvider, _patientProvider, message.QueryPatientRecordAttachments?.PatientExternalIdentityDto);
                case WebToNativeMessageType.MutatePersistAttachmentUsage:
                    // A mutation that reads nothing from the message and works only with the
                    // shared attachment service.
                    return new MutatePersistAttachmentUsageHandler(requestId, workspaceId, _schedulerProvider, _attachmentService);
                case WebToNativeMessageType.MutateSignalRClientInvoke:
                    return new MutateSignalRClientInvokeHandler(requestId, workspaceId, _schedulerProvider, message.MutateSignalRClientInvoke, _organisationClient);
                case WebToNativeMessageType.MutateCloseWindow:
                    return new MutateCloseWindowHandler(requestId, workspaceId, _schedulerProvider, _composeWindowCloseCommandService);
                case WebToNativeMessageType.MutateClearPatientCache:
                    return new MutateClearPatientCacheHandler(requestId, workspaceId, _schedulerProvider, _patientProvider, message.MutateClearPatientCache?.PatientExternalIdentityDto);
                case WebToNativeMessageType.SubscribeComposeMessageContent:
                    // Both compose-content subscriptions share one content service instance; only
                    // the handler type differs.
                    return new SubscribeComposeMessageContentHandler(requestId, workspaceId, _schedulerProvider, _composeContentService);
                case WebToNativeMessageType.SubscribeComposeNoteContent:
                    return new SubscribeComposeNoteContentHandler(requestId, workspaceId, _schedulerProvider, _composeContentService);
                case WebToNativeMessageType.MutateLogoutRequest:
                    return new MutateLogoutRequestHandler(requestId, workspaceId, _schedulerProvider, _logoutAndRestartProvider, message.MutateLogoutRequest);
                // Reached when Type parsed to an enum value with no case above, such as a numeric
                // string or a member without a handler.
                default:
                    // Logs the parsed value, while the handler below still receives the original
                    // Type string.
                    Log.Error("Message type not supported {type}", messageType);
                    return new RequestNotSupportedHandler(requestId, workspaceId, message.Type, _schedulerProvider);
            }
        }
    }
}
