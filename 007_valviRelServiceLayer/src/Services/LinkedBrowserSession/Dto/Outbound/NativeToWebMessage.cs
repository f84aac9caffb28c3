/*
 * Defines the envelope returned to the web side for each inbound request, and the read-only
 * payload types it can carry. Every message repeats the request type, request id and workspace id,
 * and sets Success together with either an Error or some payloads. CreateError builds a failure
 * with a new Error and no payloads; CreateSuccess builds a success with a null Error and whichever
 * payloads the caller names, every other payload staying null. The handlers reach these messages
 * through a NativeToWebMessageFactory they build from the request type, request id and workspace
 * id.
 */
using System;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public class NativeToWebMessage
    {
        /// <summary>
        /// workspaceId is nullable here, unlike in CreateSuccess, so an error can be sent with no
        /// workspace; leaving errorMessage out gives an Error whose Message is null.
        /// </summary>
        public static NativeToWebMessage CreateError(WebToNativeMessageType type, Guid requestId, int? workspaceId, ErrorType errorType, string errorMessage = null)
            => new NativeToWebMessage(
                requestType: type,
                requestId: requestId,
                workspaceId: workspaceId,
                success: false,
                error: new Error(errorType, errorMessage));

        /// <summary>
        /// Each optional argument fills the payload property of the same name, except
        /// patientResponse, which fills SubscribeCurrentPatient, subscribeWorkspaceChange, which
        /// fills SubscribeWorkspaceChanges, and the two compose arguments, whose names end in
        /// Response while their properties don't. mutateChangeWorkspace and
        /// subscribeWorkspaceChange share one type, as do queryPatientDemographics and
        /// subscribePatientDemographics, so only the argument name decides which property gets the
        /// value. Several payloads may be set in one message, and a success with none set is also
        /// accepted.
        /// </summary>
        public static NativeToWebMessage CreateSuccess(
            WebToNativeMessageType type,
            Guid requestId,
            int workspaceId,
            ConversationIdResponse subscribeConversationId = null,
            WorkspaceChangeResponse mutateChangeWorkspace = null,
            PatientResponse patientResponse = null,
            MedicalRecordConnectionResponse subscribeMedicalRecordConnection = null,
            WorkspaceChangeResponse subscribeWorkspaceChange = null,
            SearchPatientResponse querySearchPatients = null,
            PatientCommunicationConsentResponse queryPatientCommunicationConsent = null,
            MaterialisedPatientResponse queryPatientDemographics = null,
            MaterialisedPatientResponse subscribePatientDemographics = null,
            PatientAttachmentsResponse queryPatientRecordAttachments = null,
            AttachmentUploadResponse mutateUploadPatientRecordAttachment = null,
            SignalRInvocationsResponse subscribeSignalRInvocations = null,
            SignalRLifecycleEventsResponse subscribeSignalRLifecycleEvents = null,
            WindowOpenStatusResponse subscribeWindowOpenStatus = null,
            PatientIdentityResponse subscribeCurrentPatientIdentity = null,
            SubscribeComposeMessageContentResponse subscribeComposeMessageContentResponse = null,
            SubscribeComposeNoteContentResponse subscribeComposeNoteContentResponse = null,
            CurrentPatientFailureReasonResponse subscribeCurrentPatientFailureReason = null,
            PageNavigationRequestResponse subscribePageNavigationRequest = null)
            => new NativeToWebMessage(
                requestType: type,
                requestId: requestId,
                workspaceId: workspaceId,
                success: true,
                error: null,
                subscribeConversationId: subscribeConversationId,
                subscribeCurrentPatient: patientResponse,
                subscribeMedicalRecordConnection: subscribeMedicalRecordConnection,
                subscribeWorkspaceChanges: subscribeWorkspaceChange,
                mutateChangeWorkspace: mutateChangeWorkspace,
                querySearchPatients: querySearchPatients,
                queryPatientCommunicationConsent: queryPatientCommunicationConsent,
                queryPatientDemographics: queryPatientDemographics,
                subscribePatientDemographics: subscribePatientDemographics,
                queryPatientRecordAttachments: queryPatientRecordAttachments,
                mutateUploadPatientRecordAttachment: mutateUploadPatientRecordAttachment,
                subscribeSignalRInvocations: subscribeSignalRInvocations,
                subscribeSignalRLifecycleEvents: subscribeSignalRLifecycleEvents,
                subscribeWindowOpenStatus: subscribeWindowOpenStatus,
                subscribeCurrentPatientIdentity: subscribeCurrentPatientIdentity,
                subscribeComposeMessageContent: subscribeComposeMessageContentResponse,
                subscribeComposeNoteContent: subscribeComposeNoteContentResponse,
                subscribeCurrentPatientFailureReason: subscribeCurrentPatientFailureReason,
                subscribePageNavigationRequest: subscribePageNavigationRequest);

        /// <summary>
        /// Stores every argument as given with no checks, so a message built here directly can have
        /// any mix of Success, Error and payloads; only CreateError and CreateSuccess pair them
        /// consistently.
        /// </summary>
        public NativeToWebMessage(
            WebToNativeMessageType requestType, 
            Guid requestId, 
            int? workspaceId, 
            bool success, 
            Error error,
            ConversationIdResponse subscribeConversationId = null,
            PatientResponse subscribeCurrentPatient = null,
            MedicalRecordConnectionResponse subscribeMedicalRecordConnection = null,
            WorkspaceChangeResponse subscribeWorkspaceChanges = null,
            WorkspaceChangeResponse mutateChangeWorkspace = null,
            SearchPatientResponse querySearchPatients = null,
            PatientCommunicationConsentResponse queryPatientCommunicationConsent = null,
            MaterialisedPatientResponse queryPatientDemographics = null,
            MaterialisedPatientResponse subscribePatientDemographics = null,
            PatientAttachmentsResponse queryPatientRecordAttachments = null,
            AttachmentUploadResponse mutateUploadPatientRecordAttachment = null,
            SignalRInvocationsResponse subscribeSignalRInvocations = null,
            SignalRLifecycleEventsResponse subscribeSignalRLifecycleEvents = null,
            WindowOpenStatusResponse subscribeWindowOpenStatus = null,
            PatientIdentityResponse subscribeCurrentPatientIdentity = null,
            SubscribeComposeMessageContentResponse subscribeComposeMessageContent = null,
            SubscribeComposeNoteContentResponse subscribeComposeNoteContent = null,
            CurrentPatientFailureReasonResponse subscribeCurrentPatientFailureReason = null,
            PageNavigationRequestResponse subscribePageNavigationRequest = null)
        {
            RequestType = requestType;
            RequestId = requestId;
            WorkspaceId = workspaceId;
            Success = success;
            // Passed straight through: null for every CreateSuccess message, and a new Error for
            // every CreateError message, though that Error's Message may itself be null.
            Error = error;
            
            SubscribeConversationId = subscribeConversationId;
            SubscribeCurrentPatient = subscribeCurrentPatient;
            SubscribeMedicalRecordConnection = subscribeMedicalRecordConnection;
            SubscribeWorkspaceChanges = subscribeWorkspaceChanges;
            MutateChangeWorkspace = mutateChangeWorkspace;
            QuerySearchPatients = querySearchPatients;
            QueryPatientCommunicationConsent = queryPatientCommunicationConsent;
            QueryPatientDemographics = queryPatientDemographics;
            SubscribePatientDemographics = subscribePatientDemographics;
            QueryPatientRecordAttachments = queryPatientRecordAttachments;
            MutateUploadPatientRecordAttachment = mutateUploadPatientRecordAttachment;
            SubscribeSignalRInvocations = subscribeSignalRInvocations;
            SubscribeSignalRLifecycleEvents = subscribeSignalRLifecycleEvents;
            SubscribeWindowOpenStatus = subscribeWindowOpenStatus;
            SubscribeCurrentPatientIdentity = subscribeCurrentPatientIdentity;
            SubscribeComposeMessageContent = subscribeComposeMessageContent;
            SubscribeComposeNoteContent = subscribeComposeNoteContent;
            SubscribeCurrentPatientFailureReason = subscribeCurrentPatientFailureReason;
            SubscribePageNavigationRequest = subscribePageNavigationRequest;
        }

        /// <summary>
        /// Every property is get-only and set only in the constructor, so a message can't change
        /// after it is built; a payload object may still be mutable, as
        /// SubscribeComposeMessageContentResponse is.
        /// </summary>
        public WebToNativeMessageType RequestType { get; }
        public Guid RequestId { get; }
        /// <summary>
        /// Nullable because CreateError accepts a null workspace id; messages from CreateSuccess
        /// always carry one.
        /// </summary>
        public int? WorkspaceId { get; }
        public bool Success { get; }
        public Error Error { get; }
        public PatientResponse SubscribeCurrentPatient { get; }
        public MedicalRecordConnectionResponse SubscribeMedicalRecordConnection { get; }
        public WorkspaceChangeResponse SubscribeWorkspaceChanges { get; }
        public WorkspaceChangeResponse MutateChangeWorkspace { get; }
        public PatientCommunicationConsentResponse QueryPatientCommunicationConsent { get; }
        public SearchPatientResponse QuerySearchPatients { get; }
        public MaterialisedPatientResponse QueryPatientDemographics { get; }
        public MaterialisedPatientResponse SubscribePatientDemographics { get; }
        public PatientAttachmentsResponse  QueryPatientRecordAttachments { get; }
        public AttachmentUploadResponse MutateUploadPatientRecordAttachment { get; }
        public ConversationIdResponse SubscribeConversationId { get; }
        public SignalRInvocationsResponse SubscribeSignalRInvocations { get; }
        public SignalRLifecycleEventsResponse SubscribeSignalRLifecycleEvents { get; }
        public WindowOpenStatusResponse SubscribeWindowOpenStatus { get; }
        public PatientIdentityResponse SubscribeCurrentPatientIdentity { get; }
        public SubscribeComposeMessageContentResponse SubscribeComposeMessageContent { get; }
        public SubscribeComposeNoteContentResponse SubscribeComposeNoteContent { get; }
        public CurrentPatientFailureReasonResponse SubscribeCurrentPatientFailureReason { get; }
        public PageNavigationRequestResponse SubscribePageNavigationRequest { get; }
        
    }

    /// <summary>
    /// Wraps the shared external identity DTO as given; a null identity is stored without any
    /// check.
    /// </summary>
    public class PatientIdentityResponse
    {
        public PatientIdentityResponse(Shared.DTO.PatientExternalIdentityDto externalIdentity)
        {
            ExternalIdentity = externalIdentity;
        }
        
        public Shared.DTO.PatientExternalIdentityDto ExternalIdentity { get; }
    }
    
    public class CurrentPatientFailureReasonResponse
    {
        /// <summary>
        /// The reason is nullable, so this payload can be sent with no failure reason at all.
        /// </summary>
        public CurrentPatientFailureReasonResponse(CurrentPatientFailureReason? currentPatientFailureReason)
        {
            CurrentPatientFailureReason = currentPatientFailureReason;
        }
        
        public CurrentPatientFailureReason? CurrentPatientFailureReason { get; }
    }
    
    /// <summary>
    /// Base type for patient payloads; SubscribeCurrentPatient uses it directly, which gives
    /// demographics without any server patient id.
    /// </summary>
    public class PatientResponse
    {
        public PatientResponse(PatientDemographics patientDemographics)
        {
            PatientDemographics = patientDemographics;
        }
        public PatientDemographics PatientDemographics { get; }
    }
    /// <summary>
    /// Adds the server-side patient id to the demographics; QueryPatientDemographics and
    /// SubscribePatientDemographics use this type, so those payloads can also be handled as a plain
    /// PatientResponse.
    /// </summary>
    public class MaterialisedPatientResponse : PatientResponse
    {
        public MaterialisedPatientResponse(string serverPatientId, PatientDemographics patientDemographics) : base(patientDemographics)
        {
            ServerPatientId = serverPatientId;
        }
        
        public string ServerPatientId { get; }
    }
    public class SearchPatientResponse
    {
        /// <summary>
        /// Results is an ImmutableArray struct: an empty search is expressed with
        /// ImmutableArray&lt;T&gt;.Empty, whereas a default(ImmutableArray&lt;T&gt;) has IsDefault
        /// true and throws when enumerated.
        /// </summary>
        public SearchPatientResponse(System.Collections.Immutable.ImmutableArray<PatientDemographics> results)
        {
            Results = results;
        }
        public System.Collections.Immutable.ImmutableArray<PatientDemographics> Results { get; }
    }
    
    public class MedicalRecordConnectionResponse
    {
        /// <summary>
        /// Describes the current medical record connection: connection and system types, the user's
        /// role in the record, its capabilities, whether its user changed, who is logged in and a
        /// machine id, all fixed at construction.
        /// </summary>
        public MedicalRecordConnectionResponse(ConnectionType connectionType, PrincipalSystemType principalSystemType, string userMedicalRecordRole, Capabilities capabilities, bool hasMedicalRecordUserChanged, LoggedInUsersDetails loggedInUsersDetails, string machineId)
        {
            ConnectionType = connectionType;
            PrincipalSystemType = principalSystemType;
            UserMedicalRecordRole = userMedicalRecordRole;
            Capabilities = capabilities;
            HasMedicalRecordUserChanged = hasMedicalRecordUserChanged;
            LoggedInUsersDetails = loggedInUsersDetails;
            MachineId = machineId;
        }
        public ConnectionType ConnectionType { get; }
        public PrincipalSystemType PrincipalSystemType { get; }
        public string UserMedicalRecordRole { get; }
        public Capabilities Capabilities { get; }
        public bool HasMedicalRecordUserChanged { get; }
        public LoggedInUsersDetails LoggedInUsersDetails { get; }
        public string MachineId { get; }
    }

    public class Capabilities
    {
        /// <summary>
        /// AttachDocumentsFromRecord is a feature state rather than a bool, while prefetching and
        /// saving attachments to the record are plain on/off flags.
        /// </summary>
        public Capabilities(AttachmentFeatureState attachDocumentsFromRecord, bool shouldPrefetchAttachments,
            bool saveAttachmentsToRecord, SupportedPatientSearchType supportedPatientSearchType)
        {
            AttachDocumentsFromRecord = attachDocumentsFromRecord;
            ShouldPrefetchAttachments = shouldPrefetchAttachments;
            SaveAttachmentsToRecord = saveAttachmentsToRecord;
            SupportedPatientSearchType = supportedPatientSearchType;
        }

        public AttachmentFeatureState AttachDocumentsFromRecord { get; }
        public bool ShouldPrefetchAttachments { get; }
        public bool SaveAttachmentsToRecord { get; }
        public SupportedPatientSearchType SupportedPatientSearchType { get; }
    }

    public class PatientAttachmentsResponse
    {
        /// <summary>
        /// Attachments follows the same ImmutableArray rule as SearchPatientResponse.Results: no
        /// attachments is Empty, not default.
        /// </summary>
        public PatientAttachmentsResponse(System.Collections.Immutable.ImmutableArray<AttachmentMetadata> attachments)
        {
            Attachments = attachments;
        }
        
        public System.Collections.Immutable.ImmutableArray<AttachmentMetadata> Attachments { get; }
    }
    
    public class AttachmentUploadResponse
    {
        /// <summary>
        /// The constructor takes serverId before serverUrlId although the properties are declared
        /// the other way round; both are strings, so swapping them in a positional call would still
        /// compile.
        /// </summary>
        public AttachmentUploadResponse(string documentId, string serverId, string serverUrlId, long sizeBytes)
        {
            DocumentId = documentId;
            ServerId = serverId;
            ServerUrlId = serverUrlId;
            SizeBytes = sizeBytes;
        }
        
        public string DocumentId { get; }
        public string ServerUrlId { get; }
        public string ServerId { get; }
        public long SizeBytes { get; }
    }
    
    public class ConversationIdResponse
    {
        /// <summary>
        /// Carries a single conversation id, stored as given with no check.
        /// </summary>
        public ConversationIdResponse(string conversationId)
        {
            ConversationId = conversationId;
        }
        public string ConversationId { get; }
    }
    
    public class WindowOpenStatusResponse
    {
        /// <summary>
        /// Carries only the open or closed state of the window.
        /// </summary>
        public WindowOpenStatusResponse(bool open)
        {
            Open = open;
        }
        public bool Open { get; }
    }
}
