/*
 * Declares the contract for a client that sends HTTP requests on behalf of the desktop service
 * layer, with one method per remote operation. Nearly every method returns
 * Task<WrappedResult<HttpResponseMessage>>, so callers get the raw HTTP response inside the
 * wrapper and read its status and body themselves. Four methods return a WrappedHttpResult<T> with
 * a typed payload instead. Three synchronous methods build Uris matching the three attachment
 * fetches, and two members return IObservable streams. The two using aliases make MachineDetails
 * and Attachment resolve to the valviRel.Shared types, whatever same-named types the other
 * imported namespaces hold.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Appointment.PublicDto;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Portal.PublicDto;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.Patient;
using valviRel.Shared.DTO.PatientTriage;
using Valvirel.Account.PublicDto;
using Valvirel.ClinicianMessaging.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using MachineDetails = valviRel.Shared.DTO.MachineDetails;
using Attachment = valviRel.Shared.Attachments.Attachment;

namespace valviRel.ServiceLayer.Interfaces
{
    /// <summary>
    /// Extends IApiClientShared, so an implementing class must provide those inherited members as
    /// well as the ones declared here, and any caller holding an IApiClient can use both sets.
    /// </summary>
    public interface IApiClient : IApiClientShared
    {
        /// <summary>
        /// The patient-facing send methods each take a single request object and return the
        /// unparsed response, so a caller that needs to know whether the send worked has to inspect
        /// the wrapped HttpResponseMessage itself.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> SendPatientVideoConsultationMessage(PatientVideoConsultRequest videoConsultRequest);
        /// <summary>
        /// The whole file arrives as a byte array with its name and content type, so it is held
        /// fully in memory before the call. The upload is scoped by organisationId, while
        /// UploadConversationMessageAttachment has the same shape but is scoped by workspaceId.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> PatientAdviceUploadDocument(byte[] fileContents, string fileName, string contentType, int organisationId);
        Task<WrappedResult<HttpResponseMessage>> SendPatientMessage(PatientMessageRequest patientMessageRequest);
        Task<WrappedResult<HttpResponseMessage>> SendPatientSelfBookRequest(PatientSelfBookRequest patientSelfBookRequest);
        /// <summary>
        /// These getters are keyed only by organisationId, so a caller switching organisation has
        /// to call them again with the new id to get that organisation's data.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetPathwayTemplates(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetOnboardingNotifications(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetFeatureUsageRemaining(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetToolTips(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> SendFeedback(FeedbackData reportData);
        Task<WrappedResult<HttpResponseMessage>> SendUser(UserData userData);
        Task<WrappedResult<HttpResponseMessage>> SendOrganisation(UpdateOrganisationRequest request);
        /// <summary>
        /// Takes the same UpdateOrganisationRequest as SendOrganisation, so a caller can move
        /// between the two methods without building a different request object.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> SendOrganisationV2(UpdateOrganisationRequest request);
        Task<WrappedResult<HttpResponseMessage>> GetOrganisationByNationalCode(string nationalCode);
        Task<WrappedResult<HttpResponseMessage>> GetWorkspaceById(int workspaceId);
        Task<WrappedResult<HttpResponseMessage>> GetWorkspaceAdmins(int workspaceId);
        /// <summary>
        /// Differs from GetOrganisationByNationalCode only by the nullable workspaceId, so a caller
        /// with no workspace in hand can pass null.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetOrganisationByNationalCodeV2(string nationalCode, int? workspaceId);
        /// <summary>
        /// The bool is passed through with the membership request, and it is the only parameter, so
        /// the user is not named in the call.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetUserOrganisationMembership(bool includePracticeGroupLinks);
        Task<WrappedResult<HttpResponseMessage>> GetAltatecOrganisationUserDetails(string machineIdentifier);
        Task<WrappedResult<HttpResponseMessage>> GetSettings(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetOrganisationMessageTemplates(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetFloreyTemplates(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetUserMessageTemplates(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetValviRelMessageTemplates(int organisationId);
        /// <summary>
        /// Enrolment and the eligibility check on the next line take separate request types, so a
        /// caller builds each request on its own, and the check result is not handed to the
        /// enrolment call.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> EnrolPatientInFlorey(FloreyEnrolmentRequest floreyEnrolmentRequest);
        Task<WrappedResult<HttpResponseMessage>> PatientFloreyEnrolmentValid(FloreyEnrolmentCanBeEnrolledRequest floreyEnrolmentRequest);
        Task<WrappedResult<HttpResponseMessage>> GetPreviewFloreyUrl(int organisationId, Guid conditionId);
        Task<WrappedResult<HttpResponseMessage>> GetAltatecGPSoCSoapResponse(AltatecGPSoCProxyRequest request);
        /// <summary>
        /// Only the digest string crosses this call, so the content it was computed from is never
        /// passed here and the caller must compute the digest first.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> SignAltatecGPSoCGetCurrentPatientDigest(string messageDigest);
        /// <summary>
        /// Each of these credentials-blob getters is keyed by a clientRef string alone, with no
        /// organisation or workspace id, unlike most members of this interface.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetAltatecPartnerCredentialsBlob(string clientRef);
        Task<WrappedResult<HttpResponseMessage>> GetAltatecGPSoCCredentialsBlob(string clientRef);
        Task<WrappedResult<HttpResponseMessage>> GetSystmOneCredentialsBlob(string clientRef);
        Task<WrappedResult<HttpResponseMessage>> GetVisionCredentialsBlob(string clientRef);
        Task<WrappedResult<HttpResponseMessage>> GetContentVersion(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetContentData(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> PushUpdateOfContentData(ContentPostObject contentPushData);
        Task<WrappedResult<HttpResponseMessage>> PushTemplateUpload(ContentTemplatePostObject contentPushData);
        Task<WrappedResult<HttpResponseMessage>> GetSmsSuccessPrediction(SmsSuccessPredictionRequest request);
        /// <summary>
        /// Neither heartbeat method takes parameters. PingAuthedHeartbeat therefore can only
        /// identify the caller through state held by the implementing client.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetHeartbeatInterval();
        Task<WrappedResult<HttpResponseMessage>> PingAuthedHeartbeat();
        /// <summary>
        /// The concept id is a string, so the caller passes it unparsed and no numeric range is
        /// checked at this point.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetSnomedCodeByConceptId(string conceptId);
        Task<WrappedResult<HttpResponseMessage>> GetCtv3Mappings();
        Task<WrappedResult<HttpResponseMessage>> GetPatientAttachment(int organisationId, string valviRelPatientId, string attachmentId);
        /// <summary>
        /// Synchronous companion taking the same three arguments as GetPatientAttachment. It
        /// returns a Uri rather than a response, so there is no Task and no wrapper to unwrap.
        /// </summary>
        Uri GetPatientAttachmentUri(int organisationId, string valviRelPatientId, string attachmentId);
        Task<WrappedResult<HttpResponseMessage>> GetTriageAttachment(int organisationId, string attachmentId);
        /// <summary>
        /// Same pairing as above for triage attachments, which are keyed by organisation and
        /// attachment id only, with no patient id.
        /// </summary>
        Uri GetTriageAttachmentUri(int organisationId, string attachmentId);
        Task<WrappedResult<HttpResponseMessage>> GetAppointmentRequestAttachment(int organisationId, string patientId, string attachmentId);
        Uri GetAppointmentRequestAttachmentUri(int organisationId, string patientId, string attachmentId);
        /// <summary>
        /// Login takes plain username and password. LoginRequiring2Fa takes the same pair and is
        /// declared with Fetch2Fa and Verify2Fa, where Verify2Fa receives only the code string.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> Login(string username, string password);
        Task<WrappedResult<HttpResponseMessage>> LoginRequiring2Fa(string username, string password);
        Task<WrappedResult<HttpResponseMessage>> Fetch2Fa();
        Task<WrappedResult<HttpResponseMessage>> Verify2Fa(string code);
        Task<WrappedResult<HttpResponseMessage>> GetEndToEndTests2FaCodeWithResponse();
        /// <summary>
        /// Unlike IsLoggedIn, which yields a single result, this returns a stream of results spaced
        /// by period. As with any IObservable, disposing the subscription stops the caller from
        /// receiving more values.
        /// </summary>
        IObservable<WrappedResult<HttpResponseMessage>> PollIsLoggedIn(TimeSpan period);
        Task<WrappedResult<HttpResponseMessage>> IsLoggedIn();
        /// <summary>
        /// The passwordless methods identify the user either by email or by applicationUserId. The
        /// by-id variant also carries a loginCorrelationId string alongside the token.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> RequestRegisterOrPasswordlessLogin(string email, ProductType productType);
        Task<WrappedResult<HttpResponseMessage>> LoginWithPasswordless(string email, string token);
        Task<WrappedResult<HttpResponseMessage>> LoginWithPasswordlessById(string applicationUserId, string token, string loginCorrelationId);
        Task<WrappedResult<HttpResponseMessage>> Logout();
        Task<WrappedResult<HttpResponseMessage>> RequestWebLogin();
        Task<WrappedResult<HttpResponseMessage>> OrganisationUserStatus(int organistionId);
        Task<WrappedResult<HttpResponseMessage>> OrganisationUserApproval(int organistionId);
        /// <summary>
        /// GetMachineDetails looks a machine up by organisation and machine identifier.
        /// UpdateMachineDetails takes the aliased shared MachineDetails object, so any ids it needs
        /// travel inside that object.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetMachineDetails(int organisationId, string machineIdentifier);
        Task<WrappedResult<HttpResponseMessage>> UpdateMachineDetails(MachineDetails details);
        Task<WrappedResult<HttpResponseMessage>> GetPatientThreadInitialSummaryDetails(int organistionId);
        Task<WrappedResult<HttpResponseMessage>> GetPatientThreadInitialUnreadItems(int organistionId);
        /// <summary>
        /// These unread and summary getters take only the organisation id and no paging or filter
        /// arguments.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetTicketUnreads(int organistionId);
        Task<WrappedResult<HttpResponseMessage>> GetPatientThreadTicket(GetTicketRequest request);
        Task<WrappedResult<HttpResponseMessage>> GetPatientThreadTicketsForPatient(GetTicketsForPatientRequest request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadUpdatePatient(UpdatePatientsRequest request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadUpdatePatientDetails(UpdatePatientDetailsRequest request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicket(PatientTicketCreate ticketCreate);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicketNote(PatientTicketNoteCreate noteCreate);
        /// <summary>
        /// Each ticket-changing method takes one dedicated request type, so the kind of change is
        /// fixed by the method chosen, and the request object carries the ticket it applies to.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkNoteRead(PatientNoteTags tagSeen);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadChangeAssignee(PatientThreadAssignTicket request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketDone(PatientTicketMarkDone request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadReOpenTicket(PatientTicketReOpenTicket request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketUrgent(PatientTicketMarkUrgent request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketNonUrgent(PatientTicketMarkNonUrgent request);
        /// <summary>
        /// MarkTicketLabelWrittenToRecord and MarkNoteWrittenToRecordCommand both take
        /// WriteToRecordUpdate, so the method called, not the request type, tells whether a label
        /// or a note is marked.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketLabelWrittenToRecord(WriteToRecordUpdate request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMatchPatientTicket(PatientThreadMatchTicketWithExternalIdentity request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadUnmatchPatientTicket(PatientThreadUnmatchTicket request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkNoteWrittenToRecordCommand(WriteToRecordUpdate request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkCommunicationWrittenToRecordCommand(WriteCommunicationToRecordUpdate request);
        Task<WrappedResult<HttpResponseMessage>> SoftDeleteAttachment(PatientUploadSoftDelete request);
        Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicketLabel(AddLabelRequest request);
        /// <summary>
        /// GetContacts requires a CancellationToken. SearchContacts defaults it, so search callers
        /// may omit it, and it has a nullable limit that lets the caller leave the result count
        /// unset.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetContacts(int organisationId, string searchTerm, CancellationToken cancellationToken);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailSearchContacts(int organisationId, ContactSortParam sortBy, int? limit, string searchTerm, CancellationToken cancellationToken = default);
        /// <summary>
        /// Global and organisation-level contact updates take the same ids but different request
        /// types, so the two kinds of update are kept apart at the call site.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailUpdateGlobalContact(int organisationId, string contactId, UpdateGlobalContactRequest request);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailUpdateOrganisationContactData(int organisationId, string contactId, UpdateOrganisationContactDataRequest request);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetServices(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetInstitutions(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailHideContact(int organisationId, string contactId);
        Task<WrappedResult<HttpResponseMessage>> GetContactByEmailAddress(int organisationId, string emailAddress);
        Task<WrappedResult<HttpResponseMessage>> GetNdrContactByEmailAddress(int organisationId, string emailAddress);
        Task<WrappedResult<HttpResponseMessage>> AddContact(int organisationId, AddContactRequest request);
        Task<WrappedResult<HttpResponseMessage>> UpdateContact(int organisationId, string contactId, UpdateContactRequest request);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetDirectories(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetSubscribedDirectories(int organisationId);
        /// <summary>
        /// The conversation lookup requires a token, so a caller can abandon a fetch that is still
        /// running for a case reference it no longer needs.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetConversation(int organisationId, string caseReference, CancellationToken cancellationToken);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailSendInitial(ExternalEmailSendInitialRequest externalEmailSendInitialRequest);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailSendReply(ExternalEmailSendReplyRequest externalEmailSendReplyRequest);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailMarkAsWrittenToRecord(ExternalEmailMarkAsWrittenToRecordRequest externalEmailMarkAsWrittenToRecordRequest);
        /// <summary>
        /// Returns WrappedHttpResult&lt;MarkResponse&gt;, a typed result, unlike the neighbouring
        /// external email methods that hand back the raw response.
        /// </summary>
        Task<WrappedHttpResult<MarkResponse>> MarkClinicianConversationAsRead(int organisationId, string workspaceConversationId, MarkAsReadRequest request);
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetAttachment(int organisationId, string attachmentId);
        /// <summary>
        /// Takes the aliased shared Attachment with a required CancellationToken, so an upload in
        /// progress can be cancelled by the caller.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> ExternalEmailUploadAttachment(int organisationId, Attachment attachment, CancellationToken cancellationToken);
        /// <summary>
        /// Match, unmatch and assign are addressed by organisationId and conversationId. Unmatching
        /// needs no request body, so both ids are its only input.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> MatchPatientToConversation(int organisationId, string conversationId, PatientMatchingRequest request);
        Task<WrappedResult<HttpResponseMessage>> UnmatchPatientFromConversation(int organisationId, string conversationId);
        Task<WrappedResult<HttpResponseMessage>> AssignConversationToUser(int organisationId, string conversationId, AssignConversationRequest request);
        Task<WrappedResult<HttpResponseMessage>> GetSolvelinTemplates(int organisationId);
        /// <summary>
        /// The template lookup is narrowed by the UseCase value, whereas GetSolvelinTemplates
        /// returns the organisation's templates with no filter.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetSolvelinTemplateByUseCase(int organisationId, UseCase useCase);
        Task<WrappedResult<HttpResponseMessage>> ConvertPatientRecordToPdf(PatientRecordPdfRequest request);
        Task<WrappedResult<HttpResponseMessage>> SendPatientDemographicSyncResult(PatientDemographicSyncWorkResult patientDetailsRequest);
        Task<WrappedResult<HttpResponseMessage>> SearchForPatientDemographics(PdsSearchRequest request);
        /// <summary>
        /// Each Get*Work method here takes organisationId and batchSize, and each has a
        /// Send*WorkResult counterpart taking only a result object. Any link back to the fetched
        /// work must therefore travel inside that object.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetFetchDemographicsWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendFetchDemographicsWorkResult(FetchDemographicsWorkResult fetchDemographicsWorkResult);
        Task<WrappedResult<HttpResponseMessage>> UpsertPatient(PatientUpsertRequest data);
        /// <summary>
        /// Here workspaceId and valvirelPatientId are ints, while patient ids elsewhere in this
        /// interface are strings. fetchAnonymousPatientId defaults to false, so callers must opt in
        /// to it.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetPatientIdentity(int workspaceId, int valvirelPatientId, bool fetchAnonymousPatientId = false);
        /// <summary>
        /// GetRecordViewWork has no batchSize, unlike the other work getters, so the caller cannot
        /// set how much work comes back.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetRecordViewWork(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> SendRecordViewWorkResult(PatientRecordViewWorkResult patientDetailsRequest);
        /// <summary>
        /// Takes the same PatientRecordViewWorkResult as SendRecordViewWorkResult, so the method
        /// chosen, not the object, separates a normal result from an invalid one.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> SendRecordViewInvalidWorkResult(PatientRecordViewWorkResult patientDetailsRequest);
        /// <summary>
        /// Takes only the organisation id, so nothing else about the organisation has to be passed
        /// in.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> EnableRecordView(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetWriteToRecordWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendWriteToRecordWorkResult(WriteToRecordWorkResult writeToRecordWorkResult);
        Task<WrappedResult<HttpResponseMessage>> GetAppointmentBookWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendAppointmentBookWorkResult(AppointmentBookWorkResult appointmentBookWorkResult);
        Task<WrappedResult<HttpResponseMessage>> GetAppointmentCancelWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendAppointmentCancelWorkResult(AppointmentCancelWorkResult appointmentCancelWorkResult);
        Task<WrappedResult<HttpResponseMessage>> GetSelfBookScrapeWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendSelfBookScrapeBookWorkResult(SelfBookScrapeBookWorkResult selfBookScrapeBookWorkResult);
        Task<WrappedResult<HttpResponseMessage>> GetSelfBookPatientBookingWork(int organisationId, int batchSize);
        Task<WrappedResult<HttpResponseMessage>> SendSelfBookPatientBookingWorkResult(SelfBookPatientBookingWorkResult selfBookPatientBookingWorkResult);
        Task<WrappedResult<HttpResponseMessage>> GetSelfBookAvailability(int organisationId);
        /// <summary>
        /// Takes the target as a targetOdsCode string next to the caller's own organisationId, so
        /// two organisations are involved in one lookup.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetSlotTypesForTargetOrganisation(int organisationId, string targetOdsCode);
        Task<WrappedResult<HttpResponseMessage>> GetAppointmentsConfiguration(int organisationId);
        /// <summary>
        /// Needs all four ids, workspace, conversation, message and attachment, to address a single
        /// attachment; none of them is optional.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetConversationMessageAttachment(int workspaceId, string conversationId, string messageId, string attachmentId);
        Task<WrappedResult<HttpResponseMessage>> UploadConversationMessageAttachment(byte[] fileContents, string fileName, string contentType, int workspaceId);
        Task<WrappedResult<HttpResponseMessage>> SendClientAuditLog(BatchClientAuditData data);
        /// <summary>
        /// Takes no parameters and returns a stream, so what it emits is decided entirely by the
        /// implementing client.
        /// </summary>
        IObservable<WrappedResult<HttpResponseMessage>> GetObservableServerResults();
        Task<WrappedResult<HttpResponseMessage>> GetAccreditedEmailDomains();
        Task<WrappedResult<HttpResponseMessage>> GetPatientTriageToken(TokenRequest tokenRequest);
        Task<WrappedResult<HttpResponseMessage>> ClinicianMessagingSummary(int organisationId);
        Task<WrappedResult<HttpResponseMessage>> GetContactMetadata(int organisationId, string contactId);
        Task<WrappedResult<HttpResponseMessage>> GetContactDirectoryMetadata(int organisationId, string contactId);
        Task<WrappedResult<HttpResponseMessage>> GetWorkspaceAgreementByType(int workspaceId, string agreementType);
        /// <summary>
        /// Every filter except workspaceId and cancellationToken is nullable or a reference type,
        /// so callers can leave filters unset. The typed GetConversationsResponse comes back
        /// through WrappedHttpResult.
        /// </summary>
        Task<WrappedHttpResult<GetConversationsResponse>> GetConversations(int workspaceId, int? limit, DateTimeOffset? updatedBeforeDate, string assigneeUserId, string assigneeGroupId, bool? hasIncoming, bool? hasOutgoing, bool? isArchived, bool? excludeRead, PatientKey patient, CancellationToken cancellationToken);
        /// <summary>
        /// Archive and Unarchive take the same three arguments, including a rowVersion string
        /// passed with the ids, and each returns its own typed response.
        /// </summary>
        Task<WrappedHttpResult<ArchiveResponse>> ArchiveClinicianConversation(int workspaceId, string workspaceConversationId, string rowVersion);
        Task<WrappedHttpResult<UnarchiveResponse>> UnarchiveClinicianConversation(int workspaceId, string workspaceConversationId, string rowVersion);
    }
}
