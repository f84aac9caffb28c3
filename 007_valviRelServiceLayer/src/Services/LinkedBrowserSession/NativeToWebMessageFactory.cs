/*
 * Builds the replies sent back to the web side for one inbound request. The constructor fixes the
 * message type, request id and workspace id. Every error or success message from one instance
 * therefore carries the same three values, which lets the web side match the reply to its request.
 * Each named error helper picks an ErrorType and goes through CreateErrorMessage, which hands
 * everything to NativeToWebMessage.CreateError. CreateSuccessMessage forwards whichever response
 * payloads were supplied to NativeToWebMessage.CreateSuccess.
 */
using System;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto.Conversations;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// An instance is bound to a single request, because its identifying fields are readonly.
    /// Reusing it for another request would stamp the old type, request id and workspace id on the
    /// new replies.
    /// </summary>
    public class NativeToWebMessageFactory
    {
        /// <summary>
        /// The inbound message type is passed into every reply, so each error and success names the
        /// kind of request it answers.
        /// </summary>
        private readonly WebToNativeMessageType _type;
        private readonly Guid _requestId;
        private readonly int _workspaceId;

        public NativeToWebMessageFactory(
            WebToNativeMessageType type,
            Guid requestId,
            int workspaceId)
        {
            _type = type;
            _requestId = requestId;
            _workspaceId = workspaceId;
        }

        public NativeToWebMessage CreateInvalidInputError(string errorMessage)
            => CreateErrorMessage(ErrorType.InvalidInput, errorMessage);

        /// <summary>
        /// The message defaults to null, so a caller can report a failure with only the
        /// RequestFailed type and no text.
        /// </summary>
        public NativeToWebMessage CreateRequestFailedError(string errorMessage = null)
            => CreateErrorMessage(ErrorType.RequestFailed, errorMessage);

        /// <summary>
        /// No message text is passed; the MedicalRecordDisconnected type alone tells the web side
        /// what went wrong.
        /// </summary>
        public NativeToWebMessage CreateMedicalRecordDisconnectedError()
            => CreateErrorMessage(ErrorType.MedicalRecordDisconnected, null);

        public NativeToWebMessage CreateMedicalRecordNotSupportedError(string errorMessage = null)
            => CreateErrorMessage(ErrorType.MedicalRecordRequestNotSupported, errorMessage);

        public NativeToWebMessage CreateMedicalRecordError(string errorMessage)
            => CreateErrorMessage(ErrorType.MedicalRecordError, errorMessage);

        /// <summary>
        /// Every error helper ends here. Call this directly for an ErrorType that has no dedicated
        /// helper.
        /// </summary>
        public NativeToWebMessage CreateErrorMessage(ErrorType errorType, string errorMessage)
            => NativeToWebMessage.CreateError(_type, _requestId, _workspaceId, errorType, errorMessage);

        /// <summary>
        /// Every payload is optional and null by default; any payload not named by the caller is
        /// forwarded as null. Arguments are passed by name, so their order below does not matter.
        /// Two are renamed on the way: subscribeComposeMessageContent and
        /// subscribeComposeNoteContent become the ...Response parameters of CreateSuccess.
        /// </summary>
        public NativeToWebMessage CreateSuccessMessage(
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
            ConversationIdResponse subscribeConversationId = null,
            SignalRInvocationsResponse subscribeSignalRInvocations = null,
            SignalRLifecycleEventsResponse subscribeSignalRLifecycleEvents = null,
            WindowOpenStatusResponse subscribeWindowOpenStatus = null,
            PatientIdentityResponse subscribeCurrentPatientIdentity = null,
            SubscribeComposeMessageContentResponse subscribeComposeMessageContent = null,
            SubscribeComposeNoteContentResponse subscribeComposeNoteContent = null,
            CurrentPatientFailureReasonResponse subscribeCurrentPatientFailureReason = null,
            PageNavigationRequestResponse subscribePageNavigationRequest = null)
            => NativeToWebMessage.CreateSuccess(
                _type,
                _requestId,
                _workspaceId,
                subscribeConversationId: subscribeConversationId,
                mutateChangeWorkspace: mutateChangeWorkspace,
                patientResponse: patientResponse,
                subscribeMedicalRecordConnection: subscribeMedicalRecordConnection,
                subscribeWorkspaceChange: subscribeWorkspaceChange,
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
                subscribeComposeMessageContentResponse: subscribeComposeMessageContent,
                subscribeComposeNoteContentResponse: subscribeComposeNoteContent,
                subscribeCurrentPatientFailureReason: subscribeCurrentPatientFailureReason,
                subscribePageNavigationRequest: subscribePageNavigationRequest);
    }
}
