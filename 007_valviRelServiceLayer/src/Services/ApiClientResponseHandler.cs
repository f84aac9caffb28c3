/*
 * Turns raw IApiClient calls, each returning a Task of WrappedResult<HttpResponseMessage>, into
 * typed Task<WrappedHttpResult<T>> results by passing the task to the private _Map or _MapBool
 * helpers. Those helpers forward the task and the calling method's name to
 * ApiClientResponseHandlerShared. Every public method is an extension method on IApiClient,
 * grouped by feature area, and none of them shares state; each one only fixes the DTO type that
 * its endpoint's response is mapped to. Most methods return the mapping task without awaiting it.
 * IsLoggedInWithResponse is the exception: it awaits its raw counterpart and reduces the result to
 * a bool.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Valvirel.Account.PublicDto;
using Valvirel.ClinicianMessaging.PublicDto;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Interfaces;
using System.Runtime.CompilerServices;
using valviRel.Appointment.PublicDto;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ClinicianMessaging;
using valviRel.Shared.DTO.ConversationMessage;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.Patient;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// The class is static so its methods can be extension methods on IApiClient, letting callers
    /// write apiClient.SomethingWithResponse(...). The type argument passed to _Map in each method
    /// decides which DTO the response is read as, so changing a response type means editing that
    /// method.
    /// </summary>
    public static class ApiClientResponseHandler
    {
        #region Authentication


        /// <summary>
        /// Unlike its neighbours, this method is async because it must await the mapped result
        /// before it can reduce it to a plain bool. Callers that need more than the bool should use
        /// IsLoggedInWithResponseRaw instead.
        /// </summary>
        public static async Task<bool> IsLoggedInWithResponse(this IApiClient apiClient)
        {
            // Each null-conditional step guards one layer. A null wrapper or a null Result both
            // fall through to false through the ?? operator, so the method reports "not logged in"
            // instead of throwing a NullReferenceException. For example, if the mapped wrapper has
            // Result == null, the expression becomes null ?? false, which is false.
            return (await apiClient.IsLoggedInWithResponseRaw())?.Result?.IsLoggedIn ?? false;
        }

        /// <summary>
        /// This raw form stays public so callers can inspect the whole WrappedHttpResult.
        /// IsLoggedInWithResponse is built on top of it.
        /// </summary>
        public static Task<WrappedHttpResult<IsLoggedInResponse>> IsLoggedInWithResponseRaw(this IApiClient apiClient)
        {
            // apiClient.IsLoggedIn() runs as soon as this method is called; awaiting the returned
            // task is what yields the mapped result. The caller name that _Map receives here is
            // "IsLoggedInWithResponseRaw", not the name of the bool wrapper, because
            // CallerMemberName records only the direct caller.
            return _Map<IsLoggedInResponse>(apiClient.IsLoggedIn());
        }

        #endregion


        #region Patient

        /// <summary>
        /// The video consultation, plain patient message and self-book request all map to
        /// SendAdviceResult, so callers can use the same result handling for all three send paths.
        /// </summary>
        public static Task<WrappedHttpResult<SendAdviceResult>> SendPatientVideoConsultationWithResponse(this IApiClient apiClient,
            PatientVideoConsultRequest request)
        {
            return _Map<SendAdviceResult>(apiClient.SendPatientVideoConsultationMessage(request));
        }

        /// <summary>
        /// This method takes exactly the same upload parameters as
        /// UploadConversationMessageAttachmentWithResponse. The two differ only in which client
        /// call they make and which DTO type they pass to _Map, so swapping one for the other
        /// changes the result type.
        /// </summary>
        public static Task<WrappedHttpResult<DocumentUploadResponse>> PatientAdviceUploadDocumentWithResponse(
            this IApiClient apiClient, byte[] fileContents, string fileName, string contentType, int organisationId)
        {
            return _Map<DocumentUploadResponse>(apiClient.PatientAdviceUploadDocument(fileContents, fileName, contentType, organisationId));
        }

        /// <summary>
        /// The byte array, file name, content type and organisation id are forwarded unchanged. The
        /// result is typed as UploadConversationMessageAttachmentResponse rather than
        /// DocumentUploadResponse.
        /// </summary>
        public static Task<WrappedHttpResult<UploadConversationMessageAttachmentResponse>> UploadConversationMessageAttachmentWithResponse(
            this IApiClient apiClient, byte[] fileContents, string fileName, string contentType, int organisationId)
        {
            return _Map<UploadConversationMessageAttachmentResponse>(apiClient.UploadConversationMessageAttachment(fileContents, fileName, contentType, organisationId));
        }

        public static Task<WrappedHttpResult<SendAdviceResult>> SendPatientMessageWithResponse(this IApiClient apiClient,
            PatientMessageRequest request)
        {
            return _Map<SendAdviceResult>(apiClient.SendPatientMessage(request));
        }

        public static Task<WrappedHttpResult<SendAdviceResult>> SendPatientSelfBookWithResponse(this IApiClient apiClient,
            PatientSelfBookRequest request)
        {
            return _Map<SendAdviceResult>(apiClient.SendPatientSelfBookRequest(request));
        }

        /// <summary>
        /// This name lacks the "With" found in most neighbouring methods, but it follows the same
        /// pattern: forward the request, then map the response to
        /// FloreyEnrolmentCanBeEnrolledResponse.
        /// </summary>
        public static Task<WrappedHttpResult<FloreyEnrolmentCanBeEnrolledResponse>> PatientFloreyEnrolmentValidResponse(this IApiClient apiClient, FloreyEnrolmentCanBeEnrolledRequest request)
        {
            return _Map<FloreyEnrolmentCanBeEnrolledResponse>(apiClient.PatientFloreyEnrolmentValid(request));
        }

        /// <summary>
        /// Enrolment reuses SendAdviceResult, the same result type as the patient send methods
        /// above, rather than a dedicated enrolment DTO.
        /// </summary>
        public static Task<WrappedHttpResult<SendAdviceResult>> EnrolPatientInFloreyWithResponse(this IApiClient apiClient, FloreyEnrolmentRequest request)
        {
            return _Map<SendAdviceResult>(apiClient.EnrolPatientInFlorey(request));
        }

        /// <summary>
        /// The int organisation id and the Guid condition id are passed to the client unchanged.
        /// </summary>
        public static Task<WrappedHttpResult<PreviewFloreyEnrolmentResponse>> GetPreviewFloreyUrlWithResponse(this IApiClient apiClient, int organisationId, System.Guid conditionId)
        {
            return _Map<PreviewFloreyEnrolmentResponse>(apiClient.GetPreviewFloreyUrl(organisationId, conditionId));
        }

        /// <summary>
        /// ImmutableArray&lt;T&gt; is a struct, so the trailing ? makes the type
        /// Nullable&lt;ImmutableArray&lt;T&gt;&gt;. This lets a mapped result carry no array at
        /// all, which is different from an empty array. Callers must check HasValue before reading
        /// it. The same shape recurs for every list-returning method in this class except
        /// GetWorkspaceAdminsWithResponse.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>>
            GetOrganisationMessageTemplatesWithResponse(this IApiClient client, int organisationId)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>(client.GetOrganisationMessageTemplates(organisationId));
        }

        public static Task<WrappedHttpResult<FloreyTemplatesResponse>> GetFloreyTemplatesWithResponse(this IApiClient client,
            int organisationId)
        {
            return _Map<FloreyTemplatesResponse>(client.GetFloreyTemplates(organisationId));
        }

        /// <summary>
        /// The user-level, organisation-level and valviRel-level template lookups share this
        /// nullable array type. They differ only in which client method they call with the
        /// organisation id.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>> GetUserMessageTemplatesWithResponse(
            this IApiClient client,
            int organisationId)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>(client.GetUserMessageTemplates(organisationId));
        }

        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>> GetValviRelMessageTemplatesWithResponse(
            this IApiClient client,
            int organisationId)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<MessageTemplateResponse>?>(client.GetValviRelMessageTemplates(organisationId));
        }

        #endregion

        #region Account       

        public static Task<WrappedHttpResult<RequestWebLoginResponse>> RequestWebLoginWithResponse(this IApiClient apiClient)
        {
            return _Map<RequestWebLoginResponse>(apiClient.RequestWebLogin());
        }

        #endregion

        #region Organisation       

        /// <summary>
        /// This method returns the plain ValviRelOrganisation DTO, while the V2 form below it
        /// returns the wrapper type.
        /// </summary>
        public static Task<WrappedHttpResult<ValviRelOrganisation>> SendOrganisationWithResponse(this IApiClient apiClient, UpdateOrganisationRequest data)
        {
            return _Map<ValviRelOrganisation>(apiClient.SendOrganisation(data));
        }

        /// <summary>
        /// The V2 form returns ValviRelOrganisationWrapper, while SendOrganisationWithResponse
        /// returns ValviRelOrganisation for the same request type.
        /// </summary>
        public static Task<WrappedHttpResult<ValviRelOrganisationWrapper>> SendOrganisationV2WithResponse(this IApiClient apiClient, UpdateOrganisationRequest data)
        {
            return _Map<ValviRelOrganisationWrapper>(apiClient.SendOrganisationV2(data));
        }

        /// <summary>
        /// The string national code is passed through without any checking. Contrast this with
        /// GetOrganisationByNationalCodeV2WithResponse, which also accepts a workspace id and maps
        /// to the wrapper type.
        /// </summary>
        public static Task<WrappedHttpResult<ValviRelOrganisation>> GetOrganisationByNationalCodeWithResponse(this IApiClient apiClient, string nationalCode)
        {
            return _Map<ValviRelOrganisation>(apiClient.GetOrganisationByNationalCode(nationalCode));
        }

        /// <summary>
        /// A workspace is looked up by id and typed as ValviRelOrganisationWrapper, the same DTO
        /// used by the V2 organisation methods.
        /// </summary>
        public static Task<WrappedHttpResult<ValviRelOrganisationWrapper>> GetWorkspaceByIdWithResponse(this IApiClient apiClient, int workspaceId)
        {
            return _Map<ValviRelOrganisationWrapper>(apiClient.GetWorkspaceById(workspaceId));
        }

        /// <summary>
        /// Unlike the template lists, this method maps to a plain array. An array is a reference
        /// type and is already nullable, so it needs no ? and no HasValue check.
        /// </summary>
        public static Task<WrappedHttpResult<WorkspaceAdminInfo[]>> GetWorkspaceAdminsWithResponse(this IApiClient apiClient, int workspaceId)
        {
            return _Map<WorkspaceAdminInfo[]>(apiClient.GetWorkspaceAdmins(workspaceId));
        }

        /// <summary>
        /// workspaceId is nullable and forwarded as is, so passing null leaves the choice of
        /// workspace to the client call.
        /// </summary>
        public static Task<WrappedHttpResult<ValviRelOrganisationWrapper>> GetOrganisationByNationalCodeV2WithResponse(this IApiClient apiClient, string nationalCode,
            int? workspaceId)
        {
            return _Map<ValviRelOrganisationWrapper>(apiClient.GetOrganisationByNationalCodeV2(nationalCode, workspaceId));
        }

        /// <summary>
        /// includePracticeGroupLinks is forwarded unchanged to the membership request.
        /// </summary>
        public static Task<WrappedHttpResult<UserOrganisationMembership>> GetUserOrganisationMembershipWithResponse(this IApiClient apiClient,
            bool includePracticeGroupLinks)
        {
            return _Map<UserOrganisationMembership>(apiClient.GetUserOrganisationMembership(includePracticeGroupLinks));
        }

        /// <summary>
        /// The response type is fully qualified because this class has no using directive for
        /// valviRel.GpClinicalSystem.PublicDto. The same machine identifier string is also the key
        /// used by GetMachineDetailsWithResponse.
        /// </summary>
        public static Task<WrappedHttpResult<valviRel.GpClinicalSystem.PublicDto.AltatecOrganisationUserDetailsResponse>> GetAltatecOrganisationUserDetailsWithResponse(this IApiClient apiClient, string machineIdentifier)
        {
            return _Map<valviRel.GpClinicalSystem.PublicDto.AltatecOrganisationUserDetailsResponse>(apiClient.GetAltatecOrganisationUserDetails(machineIdentifier));
        }

        public static Task<WrappedHttpResult<SnomedCodeFull>> GetSnomedCodeByConceptIdWithResponse(this IApiClient apiClient, string conceptId)
        {
            return _Map<SnomedCodeFull>(apiClient.GetSnomedCodeByConceptId(conceptId));
        }

        /// <summary>
        /// This name drops the usual "With" but it still returns the mapped result. The call takes
        /// no input beyond the client.
        /// </summary>
        public static Task<WrappedHttpResult<AccreditedEmailDomainsResponse>> GetAccreditedEmailDomainsResponse(this IApiClient apiClient)
        {
            return _Map<AccreditedEmailDomainsResponse>(apiClient.GetAccreditedEmailDomains());
        }

        #endregion

        #region Organisation Approval       

        /// <summary>
        /// The user's status and the user's approval are both keyed only by organisation id, but
        /// they map to different DTOs: OrganisationUserStatus and OrganisationApproval.
        /// </summary>
        public static Task<WrappedHttpResult<OrganisationUserStatus>> OrganisationUserStatusWithResponse(this IApiClient apiClient, int organisationId)
        {
            return _Map<OrganisationUserStatus>(apiClient.OrganisationUserStatus(organisationId));
        }

        public static Task<WrappedHttpResult<OrganisationApproval>> OrganisationUserApprovalWithResponse(this IApiClient apiClient,
            int organisationId)
        {
            return _Map<OrganisationApproval>(apiClient.OrganisationUserApproval(organisationId));
        }

        #endregion

        #region Machine

        /// <summary>
        /// The machine details lookup needs both the organisation id and the machine identifier
        /// string, forwarded in that order.
        /// </summary>
        public static Task<WrappedHttpResult<MachineDetails>> GetMachineDetailsWithResponse(this IApiClient apiClient, int organisationId, string machineIdentifier)
        {
            return _Map<MachineDetails>(apiClient.GetMachineDetails(organisationId, machineIdentifier));
        }

        #endregion

        #region Patient Thread

        public static Task<WrappedHttpResult<PatientThreadSummaryDetails>> GetPatientThreadInitialSummaryDetailsWithResponse(this IApiClient client, int organisationId)
        {
            return _Map<PatientThreadSummaryDetails>(client.GetPatientThreadInitialSummaryDetails(organisationId));
        }

        public static Task<WrappedHttpResult<PatientThreadInitialUnreadItems>> GetPatientThreadInitialUnreadItemsWithResponse(this IApiClient client, int organisationId)
        {
            return _Map<PatientThreadInitialUnreadItems>(client.GetPatientThreadInitialUnreadItems(organisationId));
        }

        /// <summary>
        /// Ticket unread counts are mapped to UnreadTickets. This is separate from
        /// GetPatientThreadInitialUnreadItemsWithResponse, even though both take only the
        /// organisation id.
        /// </summary>
        public static Task<WrappedHttpResult<UnreadTickets>> GetTicketUnreadsWithResponse(this IApiClient client, int organisationId)
        {
            return _Map<UnreadTickets>(client.GetTicketUnreads(organisationId));
        }

        public static Task<WrappedHttpResult<PatientThreadTicket>> GetPatientThreadTicketWithResponse(this IApiClient client, GetTicketRequest request)
        {
            return _Map<PatientThreadTicket>(client.GetPatientThreadTicket(request));
        }

        public static Task<WrappedHttpResult<PatientThreadPatientTickets>> GetPatientThreadTicketsForPatientWithResponse(this IApiClient client, GetTicketsForPatientRequest request)
        {
            return _Map<PatientThreadPatientTickets>(client.GetPatientThreadTicketsForPatient(request));
        }

        /// <summary>
        /// This is the only endpoint that returns WrappedHttpResult&lt;bool&gt;. The bool is
        /// produced by the shared MapBool helper rather than by the generic Map&lt;T&gt;.
        /// </summary>
        public static Task<WrappedHttpResult<bool>> PatientThreadUpdatePatientWithResponse(this IApiClient client, UpdatePatientsRequest request)
        {
            // This line routes through _MapBool, so ApiClientResponseHandlerShared.MapBool decides
            // how the bool is obtained. Changing it to _Map<bool> would switch which shared helper
            // produces the result.
            return _MapBool(client.PatientThreadUpdatePatient(request));
        }

        /// <summary>
        /// Updating patient details returns an UpdatePatientIdentityResponse, whereas
        /// PatientThreadUpdatePatientWithResponse above returns only a bool.
        /// </summary>
        public static Task<WrappedHttpResult<UpdatePatientIdentityResponse>> PatientThreadUpdatePatientDetailsWithResponse(this IApiClient client, UpdatePatientDetailsRequest request)
        {
            return _Map<UpdatePatientIdentityResponse>(client.PatientThreadUpdatePatientDetails(request));
        }

        /// <summary>
        /// Creating a ticket from a PatientTicketCreate maps the response to TicketSummary, not to
        /// the full PatientThreadTicket.
        /// </summary>
        public static Task<WrappedHttpResult<TicketSummary>> PatientThreadAddTicketWithResponse(this IApiClient client, PatientTicketCreate ticketCreate)
        {
            return _Map<TicketSummary>(client.PatientThreadAddTicket(ticketCreate));
        }

        #endregion

        #region Pathway

        /// <summary>
        /// This is the same nullable immutable array shape as the template lookups; check HasValue
        /// before enumerating the pathway templates.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<PathwayTemplate>?>>
            GetPathwayTemplatesWithResponse(this IApiClient client, int organisationId)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<PathwayTemplate>?>(client.GetPathwayTemplates(organisationId));
        }

        #endregion

        #region Onboarding

        public static Task<WrappedHttpResult<OnboardingNotifications>> GetOnboardingNotificationsWithResponse(
            this IApiClient client,
            int organisationId)
        {
            return _Map<OnboardingNotifications>(client.GetOnboardingNotifications(organisationId));
        }

        #endregion

        #region Feature Limits

        public static Task<WrappedHttpResult<FeatureUsageRemaining>> GetFeatureUsageRemainingWithResponse(
            this IApiClient client,
            int organisationId)
        {
            return _Map<FeatureUsageRemaining>(client.GetFeatureUsageRemaining(organisationId));
        }

        #endregion

        #region Workspace Agreements

        /// <summary>
        /// The agreementType string is forwarded as is alongside the organisation id. This class
        /// does no validation of it.
        /// </summary>
        public static Task<WrappedHttpResult<GetWorkspaceAgreementByTypeResponse>> GetWorkspaceAgreementByTypeWithResponse(
            this IApiClient client,
            int organisationId,
            string agreementType)
        {
            return _Map<GetWorkspaceAgreementByTypeResponse>(client.GetWorkspaceAgreementByType(organisationId, agreementType));
        }

        #endregion

        #region Tooltips

        /// <summary>
        /// The client method is spelled GetToolTips, while the wrapper and the DTO use "Tooltip"
        /// and "ToolTip". The result again uses the nullable immutable array shape.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<ToolTip>?>> GetTooltipsWithResponse(
            this IApiClient client,
            int organisationId)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<ToolTip>?>(client.GetToolTips(organisationId));
        }

        #endregion

        #region ExternalEmail

        /// <summary>
        /// A default CancellationToken can never be cancelled, so callers that omit the token get a
        /// call that cannot be cancelled. The token is forwarded to the client unchanged.
        /// </summary>
        public static Task<WrappedHttpResult<ExternalEmailContactsResponse>> ExternalEmailGetContactsWithResponse(this IApiClient apiClient,
            int organisationId,
            string searchTerm,
            System.Threading.CancellationToken cancellationToken = default)
        {
            return _Map<ExternalEmailContactsResponse>(apiClient.ExternalEmailGetContacts(organisationId, searchTerm, cancellationToken));
        }

        /// <summary>
        /// The parameter order here is sortBy, searchTerm, limit, with both searchTerm and limit
        /// optional. This lets callers omit the limit and still pass a search term by position.
        /// </summary>
        public static Task<WrappedHttpResult<GetContactsResponse>> ExternalEmailSearchContactsWithResponse(this IApiClient apiClient,
            int organisationId,
            ContactSortParam sortBy,
            string searchTerm = null,
            int? limit = null,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // The client call takes limit before searchTerm, so the arguments are reordered when
            // passed on. Keep the two orders in step if either signature changes, because both are
            // optional values that could be swapped silently only where their types match.
            return _Map<GetContactsResponse>(apiClient.ExternalEmailSearchContacts(organisationId, sortBy, limit, searchTerm, cancellationToken));
        }

        /// <summary>
        /// Looking up a contact by email and looking up an NDR contact by email take the same
        /// arguments. They differ in the client method called and in the DTO type:
        /// GetContactResponse versus GetNdrContactResponse.
        /// </summary>
        public static Task<WrappedHttpResult<GetContactResponse>> GetContactByEmailAddressWithResponse(this IApiClient apiClient, int organisationId, string emailAddress)
        {
            return _Map<GetContactResponse>(apiClient.GetContactByEmailAddress(organisationId, emailAddress));
        }

        public static Task<WrappedHttpResult<GetNdrContactResponse>> GetNdrContactByEmailAddressWithResponse(this IApiClient apiClient, int organisationId, string emailAddress)
        {
            return _Map<GetNdrContactResponse>(apiClient.GetNdrContactByEmailAddress(organisationId, emailAddress));
        }

        /// <summary>
        /// Adding a contact and updating a contact both map to ExternalEmailContact. Update also
        /// takes the contact id as a string.
        /// </summary>
        public static Task<WrappedHttpResult<ExternalEmailContact>> AddContactWithResponse(this IApiClient apiClient, int organisationId, AddContactRequest request)
        {
            return _Map<ExternalEmailContact>(apiClient.AddContact(organisationId, request));
        }

        public static Task<WrappedHttpResult<ExternalEmailContact>> UpdateContactWithResponse(this IApiClient apiClient, int organisationId, string contactId, UpdateContactRequest request)
        {
            return _Map<ExternalEmailContact>(apiClient.UpdateContact(organisationId, contactId, request));
        }

        public static Task<WrappedHttpResult<ExternalEmailContactServicesResponse>> ExternalEmailGetServicesWithResponse(this IApiClient apiClient,
            int organisationId)
        {
            return _Map<ExternalEmailContactServicesResponse>(apiClient.ExternalEmailGetServices(organisationId));
        }

        public static Task<WrappedHttpResult<ExternalEmailContactInstitutionsResponse>> ExternalEmailGetInstitutionsWithResponse(this IApiClient apiClient,
            int organisationId)
        {
            return _Map<ExternalEmailContactInstitutionsResponse>(apiClient.ExternalEmailGetInstitutions(organisationId));
        }

        /// <summary>
        /// The global contact update and the organisation contact data update share the
        /// (organisationId, contactId, request) shape but map to their own response DTOs.
        /// </summary>
        public static Task<WrappedHttpResult<UpdateGlobalContactResponse>> ExternalEmailUpdateGlobalContactWithResponse(this IApiClient apiClient,
            int organisationId,
            string contactId,
            UpdateGlobalContactRequest request)
        {
            return _Map<UpdateGlobalContactResponse>(apiClient.ExternalEmailUpdateGlobalContact(organisationId, contactId, request));
        }

        public static Task<WrappedHttpResult<UpdateOrganisationContactDataResponse>> ExternalEmailUpdateOrganisationContactDataWithResponse(this IApiClient apiClient,
            int organisationId,
            string contactId,
            UpdateOrganisationContactDataRequest request)
        {
            return _Map<UpdateOrganisationContactDataResponse>(apiClient.ExternalEmailUpdateOrganisationContactData(organisationId, contactId, request));
        }

        public static Task<WrappedHttpResult<GetDirectoriesResponse>> ExternalEmailGetDirectoriesWithResponse(this IApiClient apiClient,
            int organisationId)
        {
            return _Map<GetDirectoriesResponse>(apiClient.ExternalEmailGetDirectories(organisationId));
        }

        public static Task<WrappedHttpResult<GetSubscribedDirectoriesResponse>> ExternalEmailGetSubscribedDirectoriesWithResponse(this IApiClient apiClient, int organisationId)
        {
            return _Map<GetSubscribedDirectoriesResponse>(apiClient.ExternalEmailGetSubscribedDirectories(organisationId));
        }

        /// <summary>
        /// The conversation is fetched by a string case reference. An optional cancellation token
        /// is forwarded just as in ExternalEmailGetContactsWithResponse.
        /// </summary>
        public static Task<WrappedHttpResult<ExternalEmailConversation>> ExternalEmailGetConversationWithResponse(this IApiClient apiClient,
           int organisationId,
           string caseReference,
           System.Threading.CancellationToken cancellationToken = default)
        {
            return _Map<ExternalEmailConversation>(apiClient.ExternalEmailGetConversation(organisationId, caseReference, cancellationToken));
        }

        #endregion

        #region ClinicianMessaging

        /// <summary>
        /// The summary is typed as the Summary DTO from the clinician messaging namespace and is
        /// keyed only by organisation id.
        /// </summary>
        public static Task<WrappedHttpResult<Summary>> ClinicianMessagingSummaryWithResponse(this IApiClient apiClient, int organisationId)
        {
            return _Map<Summary>(apiClient.ClinicianMessagingSummary(organisationId));
        }

        public static Task<WrappedHttpResult<GetContactMetadataResponse>> GetContactMetadataWithResponse(this IApiClient apiClient,
            int organisationId,
            string contactId)
        {
            return _Map<GetContactMetadataResponse>(apiClient.GetContactMetadata(organisationId, contactId));
        }

        public static Task<WrappedHttpResult<GetContactDirectoryMetadataResponse>> GetContactDirectoryMetadataWithResponse(this IApiClient apiClient,
            int organisationId,
            string contactId)
        {
            return _Map<GetContactDirectoryMetadataResponse>(apiClient.GetContactDirectoryMetadata(organisationId, contactId));
        }

        /// <summary>
        /// The initial send and the reply send both map to ExternalEmailSentResponse, so callers
        /// can treat their results the same way.
        /// </summary>
        public static Task<WrappedHttpResult<ExternalEmailSentResponse>> ExternalEmailSendInitialWithResponse(this IApiClient apiClient,
            ExternalEmailSendInitialRequest externalEmailSendInitialRequest)
        {
            return _Map<ExternalEmailSentResponse>(apiClient.ExternalEmailSendInitial(externalEmailSendInitialRequest));
        }

        public static Task<WrappedHttpResult<ExternalEmailSentResponse>> ExternalEmailSendReplyWithResponse(this IApiClient apiClient,
            ExternalEmailSendReplyRequest externalEmailSendReplyRequest)
        {
            return _Map<ExternalEmailSentResponse>(apiClient.ExternalEmailSendReply(externalEmailSendReplyRequest));
        }

        /// <summary>
        /// Matching, unmatching and assigning a conversation all return
        /// ConversationUpdateCollection. The organisation parameter is named orgId here but
        /// organisationId in the other two methods; all three pass the value straight through.
        /// </summary>
        public static Task<WrappedHttpResult<ConversationUpdateCollection>> MatchPatientToConversationWithResponse(this IApiClient apiClient,
            int orgId,
            string conversationId,
            PatientMatchingRequest request)
        {
            return _Map<ConversationUpdateCollection>(apiClient.MatchPatientToConversation(orgId, conversationId, request));
        }

        public static Task<WrappedHttpResult<ConversationUpdateCollection>> UnmatchPatientFromConversationWithResponse(this IApiClient apiClient,
            int organisationId,
            string conversationId)
        {
            return _Map<ConversationUpdateCollection>(apiClient.UnmatchPatientFromConversation(organisationId, conversationId));
        }

        public static Task<WrappedHttpResult<ConversationUpdateCollection>> AssignConversationToUserWithResponse(this IApiClient apiClient,
            int organisationId,
            string conversationId,
            AssignConversationRequest request)
        {
            return _Map<ConversationUpdateCollection>(apiClient.AssignConversationToUser(organisationId, conversationId, request));
        }

        /// <summary>
        /// Here the cancellation token has no default value, unlike the other external email
        /// methods, so every caller must supply one explicitly.
        /// </summary>
        public static Task<WrappedHttpResult<ExternalEmailUploadAttachmentResponse>> ExternalEmailUploadAttachmentWithResponse(this IApiClient apiClient,
            int organisationId,
            valviRel.Shared.Attachments.Attachment attachment,
            System.Threading.CancellationToken cancellationToken)
        {
            return _Map<ExternalEmailUploadAttachmentResponse>(apiClient.ExternalEmailUploadAttachment(organisationId, attachment, cancellationToken));
        }

        /// <summary>
        /// The template list maps to GetTemplatesResponse, while the single-template lookup below
        /// maps to Template and also forwards a UseCase value.
        /// </summary>
        public static Task<WrappedHttpResult<GetTemplatesResponse>> GetSolvelinTemplatesWithResponse(this IApiClient apiClient,
            int orgId)
        {
            return _Map<GetTemplatesResponse>(apiClient.GetSolvelinTemplates(orgId));
        }

        public static Task<WrappedHttpResult<Template>> GetSolvelinTemplateByUseCaseWithResponse(this IApiClient apiClient,
            int orgId, UseCase useCase)
        {
            return _Map<Template>(apiClient.GetSolvelinTemplateByUseCase(orgId, useCase));
        }
        #endregion

        #region GP Connect
        /// <summary>
        /// Record view work maps to a single PatientRecordViewWork object. The other work fetchers
        /// in this region take a batch size and return nullable immutable arrays.
        /// </summary>
        public static Task<WrappedHttpResult<PatientRecordViewWork>> GetRecordViewWorkWithResponse(this IApiClient apiClient,
          int organisationId)
        {
            return _Map<PatientRecordViewWork>(apiClient.GetRecordViewWork(organisationId));
        }

        /// <summary>
        /// batchSize is forwarded untouched, so limiting how many items come back is left to the
        /// client and server. The element type is fully qualified because its namespace has no
        /// using directive here.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<valviRel.GpClinicalSystem.PublicDto.WriteToRecordWork>?>> GetWriteToRecordWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<valviRel.GpClinicalSystem.PublicDto.WriteToRecordWork>?>(apiClient.GetWriteToRecordWork(organisationId, batchSize));
        }

        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<valviRel.GpClinicalSystem.PublicDto.FetchDemographicsWork>?>> GetFetchDemographicsWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<valviRel.GpClinicalSystem.PublicDto.FetchDemographicsWork>?>(apiClient.GetFetchDemographicsWork(organisationId, batchSize));
        }

        /// <summary>
        /// Appointment book, appointment cancel, self-book scrape and self-book patient booking
        /// work share the same (organisationId, batchSize) signature. They differ only in element
        /// type and client call.
        /// </summary>
        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<AppointmentBookWork>?>> GetAppointmentBookWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<AppointmentBookWork>?>(apiClient.GetAppointmentBookWork(organisationId, batchSize));
        }

        /// <summary>
        /// This name breaks the WithResponse pattern but behaves the same. It forwards the upsert
        /// request to UpsertPatient and maps the response to PatientIdentity.
        /// </summary>
        public static Task<WrappedHttpResult<PatientIdentity>>
            GetUpsertPatientResponse(this IApiClient apiClient, PatientUpsertRequest upsertRequest)
        {
            return _Map<PatientIdentity>(apiClient.UpsertPatient(upsertRequest));
        }

        /// <summary>
        /// fetchAnonymousPatientId defaults to false and is forwarded along with the workspace id
        /// and the internal patient id. The result type is the same PatientIdentity that the upsert
        /// returns.
        /// </summary>
        public static Task<WrappedHttpResult<PatientIdentity>>
            GetPatientIdentityWithResponse(this IApiClient apiClient, int workspaceId, int patientInternalId, bool fetchAnonymousPatientId = false)
        {
            return _Map<PatientIdentity>(apiClient.GetPatientIdentity(workspaceId, patientInternalId, fetchAnonymousPatientId));
        }

        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<AppointmentCancelWork>?>> GetAppointmentCancelWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<AppointmentCancelWork>?>(apiClient.GetAppointmentCancelWork(organisationId, batchSize));
        }

        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<SelfBookScrapeWork>?>> GetSelfBookScrapeWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<SelfBookScrapeWork>?>(apiClient.GetSelfBookScrapeWork(organisationId, batchSize));
        }

        public static Task<WrappedHttpResult<System.Collections.Immutable.ImmutableArray<SelfBookPatientBookingWork>?>> GetSelfBookPatientBookingWorkWithResponse(
            this IApiClient apiClient,
            int organisationId,
            int batchSize)
        {
            return _Map<System.Collections.Immutable.ImmutableArray<SelfBookPatientBookingWork>?>(apiClient.GetSelfBookPatientBookingWork(organisationId, batchSize));
        }

        #endregion

        #region GP Connect Self Book

        public static Task<WrappedHttpResult<SelfBookAvailability>>
           GetSelfBookAvailabilityWithResponse(this IApiClient apiClient,
          int organisationId)
        {
            return _Map<SelfBookAvailability>(apiClient.GetSelfBookAvailability(organisationId));
        }

        /// <summary>
        /// targetOdsCode identifies the organisation whose slot types are requested. It is passed
        /// as a string alongside the caller's organisation id.
        /// </summary>
        public static Task<WrappedHttpResult<SlotTypesAvailability>>
           GetSlotTypesForTargetOrganisationResponse(this IApiClient apiClient,
          int organisationId,
          string targetOdsCode)
        {
            return _Map<SlotTypesAvailability>(apiClient.GetSlotTypesForTargetOrganisation(organisationId, targetOdsCode));
        }

        public static Task<WrappedHttpResult<AppointmentConfiguration>>
           GetAppointmentConfigurationWithResponse(this IApiClient apiClient,
          int organisationId)
        {
            // The client method is the plural GetAppointmentsConfiguration, while this wrapper
            // uses the singular form in its name.
            return _Map<AppointmentConfiguration>(apiClient.GetAppointmentsConfiguration(organisationId));
        }

        #endregion

        #region Pds

        /// <summary>
        /// The PDS search request is forwarded unchanged, and the response is typed as
        /// PdsSearchResultDemographics.
        /// </summary>
        public static Task<WrappedHttpResult<PdsSearchResultDemographics>> SearchForPatientDemographicsWithResponse(
            this IApiClient apiClient,
            PdsSearchRequest request)
        {
            return _Map<PdsSearchResultDemographics>(apiClient.SearchForPatientDemographics(request));
        }

        #endregion

        #region Consent

        /// <summary>
        /// [CallerMemberName] makes C# fill in caller with the calling method's name when no
        /// argument is given. For example, a call from GetWorkspaceByIdWithResponse passes
        /// "GetWorkspaceByIdWithResponse" to ApiClientResponseHandlerShared.Map. For this reason
        /// wrappers pass only the task; an explicit second argument would override the recorded
        /// name.
        /// </summary>
        static Task<WrappedHttpResult<T>> _Map<T>(Task<WrappedResult<HttpResponseMessage>> taskResult, [CallerMemberName] string caller = null)
        {
            return ApiClientResponseHandlerShared.Map<T>(taskResult, caller);
        }

        /// <summary>
        /// This has the same caller-name behaviour as _Map, but it delegates to MapBool and always
        /// yields WrappedHttpResult&lt;bool&gt;. Only PatientThreadUpdatePatientWithResponse uses
        /// it.
        /// </summary>
        static Task<WrappedHttpResult<bool>> _MapBool(Task<WrappedResult<HttpResponseMessage>> taskResult, [CallerMemberName] string caller = null)
        {
            return ApiClientResponseHandlerShared.MapBool(taskResult, caller);
        }

        /// <summary>
        /// The wrapper name mentions patient details, but it calls GetPatientTriageToken and maps
        /// the response to ReceptionTriageToken. The TokenRequest type is fully qualified because
        /// valviRel.Shared.DTO.PatientTriage is not imported.
        /// </summary>
        public static Task<WrappedHttpResult<ReceptionTriageToken>> GeneratePatientDetailsTokenWithResponse(this IApiClient apiClient, valviRel.Shared.DTO.PatientTriage.TokenRequest tokenRequest)
        {
            return _Map<ReceptionTriageToken>(apiClient.GetPatientTriageToken(tokenRequest));
        }

        #endregion

        #region Sms prediction

        /// <summary>
        /// The SMS success prediction request is forwarded as is, and the response is typed as
        /// SmsSuccessPredictionResponse through the generic _Map path.
        /// </summary>
        public static Task<WrappedHttpResult<SmsSuccessPredictionResponse>> GetSmsSuccessPredictionWithResponse(this IApiClient apiClient, SmsSuccessPredictionRequest request)
        {
            return _Map<SmsSuccessPredictionResponse>(apiClient.GetSmsSuccessPrediction(request));
        }

        #endregion

    }
}
