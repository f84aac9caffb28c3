/*
 * Turns each operation of the practice-facing service into a route, a query string or a request
 * body, and hands it to helpers inherited from ApiClientShared (_GETPayload, _POSTWithDTOPayload,
 * _PUTWithDTOPayload, _DELETE, _POSTNoBody, _GET). Routes come from IApiConstants. Identifiers go
 * into path segments or query strings, and some are escaped through _Escape or URL-encoded first.
 * A few clinician-messaging calls pass the raw HTTP result to ApiClientResponseHandlerShared.Map
 * to get a typed result. PollIsLoggedIn turns repeated cookie-store reads into an observable that
 * asks the server only when an identity cookie is present. File uploads go through _POSTFile,
 * which checks the media type before handing off to _PerformHttpTracked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HeartBeat;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.PatientTriage;
using Serilog.Events;
using MachineDetails = valviRel.Shared.DTO.MachineDetails;

namespace valviRel.ServiceLayer.Services;

/// <summary>
/// Typed client for the practice-facing service. Every call returns a wrapped result instead of
/// throwing on HTTP failure, so callers must check the wrapper. Almost every endpoint goes to the
/// server base address of its route; the exception is client
/// audit logs (Audit).
/// </summary>
public class ApiClient : ApiClientShared, IApiClient
{
	/// <summary>
	/// Scheduler source used only by PollIsLoggedIn, which runs both the cookie-reading loop and
	/// the async login check on its thread-pool scheduler.
	/// </summary>
	private readonly ISchedulerProvider _schedulerProvider;

	/// <summary>
	/// Keeps the scheduler provider for itself and forwards every other dependency, including the
	/// header mutators, to the shared base class that performs the HTTP work.
	/// </summary>
	public ApiClient(
		ISchedulerProvider schedulerProvider,
		IApplicationContextProvider applicationContextProvider,
		IApiConstants apiConstants,
		ISystemCalls systemCalls,
		IWebSystemCalls webSystemCalls,
		ICookieStore cookieStore,
		IFileDownloader fileDownloader,
		IEnumerable<IHeaderMutator> headerMutators)
		: base(applicationContextProvider, apiConstants, systemCalls, webSystemCalls, cookieStore, fileDownloader, headerMutators)
		=> _schedulerProvider = schedulerProvider;

	public Task<WrappedResult<HttpResponseMessage>> SendPatientVideoConsultationMessage(Valvirel.PatientMessaging.PublicDto.PatientVideoConsultRequest videoConsultRequest)
		=> _POSTWithDTOPayload(_apiConstants.PatientVideoConsultController, videoConsultRequest, urlType: UrlType.Server);

	/// <summary>
	/// The organisation id goes into the query string, and the file bytes are sent under the form
	/// field "formFile". If contentType cannot be parsed as a media type, _POSTFile returns a
	/// failed BadRequest result and sends no request.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> PatientAdviceUploadDocument(byte[] fileContents, string fileName, string contentType, int organisationId)
	{
		var apiPath =
			QueryBuilder.Empty()
				.Add("organisationId", organisationId.ToString())
				.RouteWithApiController(_apiConstants.DocumentUploadController);

		return _POSTFile(
			apiPath,
			"formFile",
			fileContents,
			fileName,
			contentType,
			urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendPatientMessage(Valvirel.PatientMessaging.PublicDto.PatientMessageRequest patientMessageRequest)
		=> _POSTWithDTOPayload(_apiConstants.PatientMessageController, patientMessageRequest, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetSmsSuccessPrediction(Valvirel.PatientMessaging.PublicDto.SmsSuccessPredictionRequest request)
		=> _POSTWithDTOPayload(_apiConstants.GetSmsSuccessPrediction, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SendPatientSelfBookRequest(Valvirel.PatientMessaging.PublicDto.PatientSelfBookRequest patientSelfBookRequest)
		=> _POSTWithDTOPayload(_apiConstants.SelfBookRequestMessagingController, patientSelfBookRequest, urlType: UrlType.Server);

	/// <summary>
	/// Unlike the query-string routes that follow, the organisation id here is a path segment
	/// followed by a fixed "valvirel" segment, e.g. organisationId 42 gives
	/// "&lt;PathwayTemplateController&gt;/42/valvirel".
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPathwayTemplates(int organisationId) => _GETPayload($"{_apiConstants.PathwayTemplateController}/{organisationId}/valvirel", urlType: UrlType.Server);

	/// <summary>
	/// _CombineValvirelOrgIdQuery appends the id as a query parameter, so organisationId 42 gives
	/// "&lt;OnboardingNotificationsController&gt;?organisationId=42". The next two methods build
	/// their routes the same way.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetOnboardingNotifications(int organisationId)=> _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.OnboardingNotificationsController, organisationId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetFeatureUsageRemaining(int organisationId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.LimitedFeatureUsageController, organisationId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetToolTips(int organisationId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.ToolTipController, organisationId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SendFeedback(valviRel.Portal.PublicDto.FeedbackData feedbackData) => _POSTWithDTOPayload(_apiConstants.FeedbackController, feedbackData, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SendUser(UserData userData) => _POSTWithDTOPayload(_apiConstants.UserController, userData, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SendOrganisation(UpdateOrganisationRequest request) => _POSTWithDTOPayload(_apiConstants.OrganisationController, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SendOrganisationV2(UpdateOrganisationRequest request) => _POSTWithDTOPayload(_apiConstants.OrganisationControllerV2, request, urlType: UrlType.Server);

	/// <summary>
	/// The national code is put into the path as given, with no escaping, so a code that holds '/'
	/// or '?' would change the route.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetOrganisationByNationalCode(string nationalCode) => _GETPayload($"{_apiConstants.OrganisationController}/nationalcode/{nationalCode}", urlType: UrlType.Server);

	/// <summary>
	/// The workspace id is sent as a path segment of the same organisation controller that the
	/// national-code lookup uses.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetWorkspaceById(int workspaceId)=> _GETPayload($"{_apiConstants.OrganisationController}/{workspaceId}", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetWorkspaceAdmins(int workspaceId) => _GETPayload($"{_apiConstants.OrganisationController}/{workspaceId}/admins", urlType: UrlType.Server);

	/// <summary>
	/// The optional workspace id chooses between two URL shapes. For national code "ABC" and
	/// workspaceId 7 the route is ".../nationalcode/ABC?workspaceId=7". For null it is
	/// ".../nationalcode/ABC" with no query string.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetOrganisationByNationalCodeV2(string nationalCode, int? workspaceId)
	{
		var url = workspaceId.HasValue
			? $"{_apiConstants.OrganisationControllerV2}/nationalcode/{nationalCode}?workspaceId={workspaceId.Value}"
			: $"{_apiConstants.OrganisationControllerV2}/nationalcode/{nationalCode}";

		return _GETPayload(url, urlType: UrlType.Server);
	}

	/// <summary>
	/// The bool is written into the query by string interpolation, so the server receives "True" or
	/// "False" with a capital first letter.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetUserOrganisationMembership(bool includePracticeGroupLinks)
		=> _GETPayload($"{_apiConstants.UserOrganisationMembershipController}?includePracticeGroups={includePracticeGroupLinks}", urlType: UrlType.Server);

	/// <summary>
	/// The machine identifier is inserted unescaped after a fixed "machine" segment.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAltatecOrganisationUserDetails(string machineIdentifier) => _GETPayload($"{_apiConstants.AltatecOrganisationUserDetailsController}/machine/{machineIdentifier}", urlType: UrlType.Server);

	/// <summary>
	/// Writes the organisation query parameter by hand instead of calling
	/// _CombineValvirelOrgIdQuery. The resulting "?organisationId=N" suffix has the same shape.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetSettings(int organisationId) => _GETPayload($"{_apiConstants.SettingsController}?organisationId={organisationId}", urlType: UrlType.Server);

	/// <summary>
	/// The three message-template lookups share one controller and organisation segment and differ
	/// only in their last segment: "organisation", "user" or "valvirel".
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetOrganisationMessageTemplates(int organisationId) => _GETPayload($"{_apiConstants.MessageTemplateController}/{organisationId}/organisation", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetUserMessageTemplates(int organisationId) => _GETPayload($"{_apiConstants.MessageTemplateController}/{organisationId}/user", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetValviRelMessageTemplates(int organisationId) => _GETPayload($"{_apiConstants.MessageTemplateController}/{organisationId}/valvirel", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> EnrolPatientInFlorey(FloreyEnrolmentRequest floreyEnrolmentRequest) => _POSTWithDTOPayload(_apiConstants.FloreyEnrolmentController, floreyEnrolmentRequest, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientFloreyEnrolmentValid(Valvirel.PatientMessaging.PublicDto.FloreyEnrolmentCanBeEnrolledRequest floreyEnrolmentRequest) => _POSTWithDTOPayload(_apiConstants.FloreyEnrolmentValidationController, floreyEnrolmentRequest, urlType: UrlType.Server);

	/// <summary>
	/// The preview request DTO is built here from the two arguments, so callers don't construct it
	/// themselves.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPreviewFloreyUrl(int organisationId, Guid conditionId) => _POSTWithDTOPayload(_apiConstants.FloreyEnrolmentPreview, new Valvirel.PatientMessaging.PublicDto.PreviewFloreyEnrolmentRequest { OrganisationId = organisationId, ConditionId = conditionId }, urlType: UrlType.Server);

	/// <summary>
	/// Content version and content data use the same organisation-id query form. A caller can
	/// compare versions before fetching the larger data set.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetContentVersion(int organisationId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.ContentVersion, organisationId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetContentData(int organisationId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.ContentData, organisationId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetFloreyTemplates(int organisationId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.FloreyTemplatesController, organisationId), urlType: UrlType.Server);

	/// <summary>
	/// The content push and the template upload send their desktop DTOs to two separate route
	/// constants.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> PushUpdateOfContentData(Valvirel.Desktop.PublicDto.ContentPostObject contentPushData) => _POSTWithDTOPayload(_apiConstants.ContentPushUpdate, contentPushData, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PushTemplateUpload(Valvirel.Desktop.PublicDto.ContentTemplatePostObject contentPushData) => _POSTWithDTOPayload(_apiConstants.ContentTemplateUpload, contentPushData, urlType: UrlType.Server);

	/// <summary>
	/// Sends a GET for the attachment through the shared route builder below.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPatientAttachment(int organisationId, string valviRelPatientId, string attachmentId)=> _GETPayload(_GetPatientAttachmentApi(organisationId, valviRelPatientId, attachmentId), urlType: UrlType.Server);

	/// <summary>
	/// Builds the absolute address for the same attachment route without sending a request, using
	/// the Server URL type. It throws if the combined string is not a valid absolute URI.
	/// </summary>
	public Uri GetPatientAttachmentUri(int organisationId, string valviRelPatientId, string attachmentId) => new(_BuildUrlFromApiRoute(_GetPatientAttachmentApi(organisationId, valviRelPatientId, attachmentId), UrlType.Server));

	/// <summary>
	/// Only the attachment id is escaped; organisationId and valviRelPatientId are inserted as
	/// given. The GET call and the Uri builder share this route, so both always point at the same
	/// resource.
	/// </summary>
	private string _GetPatientAttachmentApi(int organisationId, string valviRelPatientId, string attachmentId)=> $"{_apiConstants.PatientUploadController}/{organisationId}/{valviRelPatientId}/{_Escape(attachmentId)}";

	/// <summary>
	/// Triage attachments use the same upload controller as patient attachments but have no patient
	/// segment. The two routes differ only in segment count.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetTriageAttachment(int organisationId, string attachmentId)=> _GETPayload(_GetTriageAttachmentApi(organisationId, attachmentId), urlType: UrlType.Server);

	public Uri GetTriageAttachmentUri(int organisationId, string attachmentId) => new(_BuildUrlFromApiRoute(_GetTriageAttachmentApi(organisationId, attachmentId), UrlType.Server));

	/// <summary>
	/// Only the attachment id is escaped. This route backs both the GET and the Uri builder, so the
	/// two always agree.
	/// </summary>
	private string _GetTriageAttachmentApi(int organisationId, string attachmentId) => $"{_apiConstants.PatientUploadController}/{organisationId}/{_Escape(attachmentId)}";

	public Task<WrappedResult<HttpResponseMessage>> GetAppointmentRequestAttachment(int organisationId, string patientId, string attachmentId)=> _GETPayload(_GetAppointmentRequestAttachmentApi(organisationId, patientId, attachmentId), urlType: UrlType.Server);

	public Uri GetAppointmentRequestAttachmentUri(int organisationId, string patientId, string attachmentId) => new(_BuildUrlFromApiRoute(_GetAppointmentRequestAttachmentApi(organisationId, patientId, attachmentId), UrlType.Server));

	/// <summary>
	/// Appointment-request attachments add a fixed "appointmentrequest" segment after the patient
	/// id. The patient id is not escaped, and the attachment id is.
	/// </summary>
	private string _GetAppointmentRequestAttachmentApi(int organisationId, string patientId, string attachmentId) => $"{_apiConstants.PatientUploadController}/{organisationId}/{patientId}/appointmentrequest/{_Escape(attachmentId)}";

	/// <summary>
	/// Sends the credentials as a LoginRequest body. Any session cookies that result are handled by
	/// the base class and cookie store, not here.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> Login(string username, string password)
	{
		return _POSTWithDTOPayload(
			_apiConstants.AccountApiLogin,
			new Valvirel.Account.PublicDto.LoginRequest
			{
				UserName = username,
				Password = password
			},
			urlType: UrlType.Server);
	}

	/// <summary>
	/// Sends the same LoginRequest body as Login, to a separate route constant for the two-factor
	/// flow.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> LoginRequiring2Fa(string username, string password)
	{
		return _POSTWithDTOPayload(
			_apiConstants.AccountApiLoginRequiring2Fa,
			new Valvirel.Account.PublicDto.LoginRequest
			{
				UserName = username,
				Password = password
			},
			urlType: UrlType.Server);
	}

	/// <summary>
	/// Sends a POST with no body to the two-factor route. No URL type is passed, so the base
	/// helper's default applies.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> Fetch2Fa()
	{
		return _POSTNoBody(_apiConstants.AccountApi2Fa);
	}

	/// <summary>
	/// RememberTwoFactor is always sent as true. Callers cannot verify a code without asking the
	/// server to remember the second factor.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> Verify2Fa(string code)
	{
		return _POSTWithDTOPayload(
			_apiConstants.AccountApi2FaVerify,
			new Valvirel.Account.PublicDto.VerifyTwoFactorRequest
			{
				AccessCode = code,
				RememberTwoFactor = true
			},
			urlType: UrlType.Server);
	}

	/// <summary>
	/// Reads a two-factor code from a dedicated end-to-end-test route with a plain GET.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetEndToEndTests2FaCodeWithResponse()
	{
		return _GETPayload(_apiConstants.AccountApiEndToEndTests2FaCode, urlType: UrlType.Server);
	}

	/// <summary>
	/// Every period, on the thread pool, loads cookies from the cookie store. Errors are caught and
	/// logged at Error level by PerformSafe. Each cookie set is keyed by its simple serialization,
	/// with null keyed as "", and a set whose key matches the previous one goes no further. The
	/// server is therefore not asked again while the cookies stay the same. Each changed set then
	/// goes through the async check below on the same scheduler.
	/// </summary>
	public IObservable<WrappedResult<HttpResponseMessage>> PollIsLoggedIn(TimeSpan period)
	{
		return ObservableHelpers.PerformWorkOnLoopWithDelay(_schedulerProvider.ThreadPool,
				() => PerformSafe.Perform(_cookieStore.LoadCookies, $"Error loading cookies from cookie store", LogEventLevel.Error),
				period)
			.DistinctUntilChangedSafe(x => x?.SerializeSimple() ?? "")
			.SelectAsync(async cookies =>
			{
				//Simple check to see if is MAYBE logged in, if we have identity cookie we might actually be logged in and can try hit isloggedin endpoint
				if (!(cookies?.Any(x => x.Name == ".AspNetCore.Identity.Application") ?? false))
				{
					// With no identity cookie, a failed result carrying a 401 response is built
					// locally and no request is sent. Subscribers can handle it the same way as a
					// server-side rejection.
					return new WrappedResult<HttpResponseMessage>(
						success: false,
						error: "No Identity Cookie",
						helperText: "",
						new HttpResponseMessage(HttpStatusCode.Unauthorized)
					);
				}

				// Reached only when the identity cookie exists. The server's is-logged-in endpoint
				// then decides whether the session is still valid.
				return await _GET(_apiConstants.AccountApiIsLoggedIn);
			}, _schedulerProvider.ThreadPool);
	}

	/// <summary>
	/// A one-off version of the same check. It skips the cookie pre-check and always calls the
	/// server.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> IsLoggedIn() => _GET(_apiConstants.AccountApiIsLoggedIn);

	/// <summary>
	/// Builds the request through the DTO constructor from the email and product type, then posts
	/// it to the server.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> RequestRegisterOrPasswordlessLogin(string email, Valvirel.Account.PublicDto.ProductType productType)
	{
		return _POSTWithDTOPayload(
			_apiConstants.AccountApiRequestRegisterOrPasswordlessLogin,
			new Valvirel.Account.PublicDto.RegisterOrRequestPasswordlessRequest(email, productType),
			urlType: UrlType.Server);
	}

	/// <summary>
	/// Passwordless login by email address. The next method does the same by application user id
	/// and also sends a login correlation id.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> LoginWithPasswordless(string email, string token)
	{
		return _POSTWithDTOPayload(
			_apiConstants.AccountApiLoginWithPasswordless,
			new Valvirel.Account.PublicDto.LoginWithPasswordlessRequest
			{
				Email = email,
				PasswordlessToken = token
			},
			urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> LoginWithPasswordlessById(string applicationUserId, string token, string loginCorrelationId)
		=> _POSTWithDTOPayload(_apiConstants.AccountApiLoginWithPasswordlessById,
			new Valvirel.Account.PublicDto.LoginWithPasswordlessByIdRequest {ApplicationUserId = applicationUserId, PasswordlessToken = token, LoginCorrelationId = loginCorrelationId},
			urlType: UrlType.Server);

	/// <summary>
	/// Logout, like RequestWebLogin, sends a POST with no body and no explicit URL type.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> Logout()
	{
		return _POSTNoBody(_apiConstants.AccountApiLogout);
	}

	public Task<WrappedResult<HttpResponseMessage>> RequestWebLogin()
	{
		return _POSTNoBody(_apiConstants.AccountApiRequestWebLogin);
	}

	/// <summary>
	/// The null-coalescing operator sends an empty route when the proxy constant is null. The same
	/// fallback is used for the digest signing route, accredited domains and patient upsert.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAltatecGPSoCSoapResponse(valviRel.GpClinicalSystem.PublicDto.AltatecGPSoCProxyRequest request)
	{
		return _POSTWithDTOPayload(_apiConstants.AltatecGPSoCProxy ?? "", request, urlType: UrlType.Server);
	}
	
	public Task<WrappedResult<HttpResponseMessage>> SignAltatecGPSoCGetCurrentPatientDigest(string digest)
	{
		// The digest string is wrapped in a SignGetCurrentPatientRequest and posted. The response
		// body carries the server's answer.
		return _POSTWithDTOPayload(_apiConstants.SignAltatecGPSoCGetCurrentPatientDigest ?? "",new valviRel.GpClinicalSystem.PublicDto.SignGetCurrentPatientRequest
			{
				MessageDigest = digest
			}, urlType: UrlType.Server);
	}

	/// <summary>
	/// The four credential-blob lookups put clientRef unescaped after their own route constant.
	/// They differ only in that constant.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAltatecPartnerCredentialsBlob(string clientRef) => _GETPayload($"{_apiConstants.AltatecPartnerCredentialsBlobRef}/{clientRef}", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetAltatecGPSoCCredentialsBlob(string clientRef) => _GETPayload($"{_apiConstants.AltatecGPSoCCredentialsBlobRef}/{clientRef}", urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> GetSystmOneCredentialsBlob(string clientRef) => _GETPayload($"{_apiConstants.SystmOneCredentialsBlobRef}/{clientRef}", urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> GetVisionCredentialsBlob(string clientRef) => _GETPayload($"{_apiConstants.VisionCredentialsBlobRef}/{clientRef}", urlType: UrlType.Server);

	/// <summary>
	/// Takes no parameters. The route is the constant alone, or empty when the constant is null.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAccreditedEmailDomains() => _GETPayload(_apiConstants.AccreditedEmailDomains ?? "", urlType: UrlType.Server);

	/// <summary>
	/// The concept id is put into the path unescaped.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetSnomedCodeByConceptId(string conceptId)
		=> _GETPayload($"{_apiConstants.GetSnomedCodeByConceptId}/{conceptId}", urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> GetCtv3Mappings() => _GETPayload(_apiConstants.GetCtv3Mappings, urlType: UrlType.Server);
	
	/// <summary>
	/// The status and approval lookups put the organisation id as a path segment, not as a query
	/// parameter.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> OrganisationUserStatus(int organistionId) => _GETPayload($"{_apiConstants.OrganisationUserStatus}/{organistionId}", urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> OrganisationUserApproval(int organistionId) => _GETPayload($"{_apiConstants.OrganisationUserApproval}/{organistionId}", urlType: UrlType.Server);

	/// <summary>
	/// Organisation id and machine identifier are both sent as query parameters built by
	/// QueryBuilder and attached to the MachineDetails route.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetMachineDetails(int organisationId, string machineIdentifier)
	{
		var apiPath = QueryBuilder
			.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("machineIdentifier", machineIdentifier)
			.RouteWithApiController(_apiConstants.MachineDetails);

		return _GETPayload(apiPath, urlType: UrlType.Server);
	}
	
	/// <summary>
	/// The same MachineDetails route serves reads (GET with a query string) and updates (POST with
	/// the details DTO as body).
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> UpdateMachineDetails(MachineDetails details) => _POSTWithDTOPayload(_apiConstants.MachineDetails, details, urlType: UrlType.Server);

	/// <summary>
	/// The two initial patient-thread loads and the unread-ticket count all take the organisation
	/// id as a query parameter.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPatientThreadInitialSummaryDetails(int organistionId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.PatientThreadInitialSummaryDetails, organistionId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetPatientThreadInitialUnreadItems(int organistionId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.PatientThreadInitialUnreadItems, organistionId), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetTicketUnreads(int organistionId) => _GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.UnreadTickets, organistionId), urlType: UrlType.Server);

	
	/// <summary>
	/// Despite its name this is a POST: the ticket lookup criteria travel in the request body, not
	/// in the URL.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPatientThreadTicket(Valvirel.Ticket.PublicDto.GetTicketRequest request) => _POSTWithDTOPayload(_apiConstants.PatientThreadTicket, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetPatientThreadTicketsForPatient(Valvirel.Ticket.PublicDto.GetTicketsForPatientRequest request) => _POSTWithDTOPayload(_apiConstants.PatientThreadTicketsForPatient, request, urlType: UrlType.Server);

	/// <summary>
	/// Each patient-thread command from here to the label calls posts its own ticket DTO to its own
	/// route constant. None of them add route or query parameters.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> PatientThreadUpdatePatient(Valvirel.Ticket.PublicDto.UpdatePatientsRequest request) => _POSTWithDTOPayload(_apiConstants.PatientThreadUpdatePatient, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadUpdatePatientDetails(Valvirel.Ticket.PublicDto.UpdatePatientDetailsRequest request) => _POSTWithDTOPayload(_apiConstants.PatientThreadUpdatePatientDetails, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicket(Valvirel.Ticket.PublicDto.PatientTicketCreate ticketCreate) => _POSTWithDTOPayload(_apiConstants.PatientThreadAddTicket, ticketCreate, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicketNote(Valvirel.Ticket.PublicDto.PatientTicketNoteCreate noteCreate) => _POSTWithDTOPayload(_apiConstants.PatientThreadAddNote, noteCreate, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkNoteRead(Valvirel.Ticket.PublicDto.PatientNoteTags tagSeen) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkNoteRead, tagSeen, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadChangeAssignee(Valvirel.Ticket.PublicDto.PatientThreadAssignTicket request) => _POSTWithDTOPayload(_apiConstants.PatientThreadChangeAssignee, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketDone(Valvirel.Ticket.PublicDto.PatientTicketMarkDone request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkTicketDone, request, urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> PatientThreadReOpenTicket(Valvirel.Ticket.PublicDto.PatientTicketReOpenTicket request) => _POSTWithDTOPayload(_apiConstants.PatientThreadReOpenTicket, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketUrgent(Valvirel.Ticket.PublicDto.PatientTicketMarkUrgent request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkTicketUrgent, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketNonUrgent(Valvirel.Ticket.PublicDto.PatientTicketMarkNonUrgent request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkTicketNonUrgent, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMatchPatientTicket(Valvirel.Ticket.PublicDto.PatientThreadMatchTicketWithExternalIdentity request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMatchTicketToPatient, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadUnmatchPatientTicket(Valvirel.Ticket.PublicDto.PatientThreadUnmatchTicket request) => _POSTWithDTOPayload(_apiConstants.PatientThreadUnmatchTicketFromPatient, request, urlType: UrlType.Server);

	/// <summary>
	/// Notes and communications have separate write-to-record routes and DTOs. The label variant
	/// below reuses the note's WriteToRecordUpdate DTO with a different route.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkNoteWrittenToRecordCommand(Valvirel.Ticket.PublicDto.WriteToRecordUpdate request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkNoteWrittenToRecordCommand, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkCommunicationWrittenToRecordCommand(Valvirel.Ticket.PublicDto.WriteCommunicationToRecordUpdate request)=> _POSTWithDTOPayload(_apiConstants.PatientThreadMarkCommunicationWrittenToRecordCommand, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> SoftDeleteAttachment(Valvirel.Ticket.PublicDto.PatientUploadSoftDelete request)=> _POSTWithDTOPayload(_apiConstants.SoftDeleteAttachment, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadAddTicketLabel(Valvirel.Ticket.PublicDto.AddLabelRequest request) => _POSTWithDTOPayload(_apiConstants.PatientThreadAddTicketLabel, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> PatientThreadMarkTicketLabelWrittenToRecord(Valvirel.Ticket.PublicDto.WriteToRecordUpdate request) => _POSTWithDTOPayload(_apiConstants.PatientThreadMarkTicketLabelWrittenToRecord, request, urlType: UrlType.Server);

	/// <summary>
	/// The organisation id is always added. The search term goes through AddIfHasValue, so an empty
	/// term leaves the parameter out and does not send an empty value. The cancellation token is
	/// passed on to the request.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetContacts(int organisationId, string searchTerm, CancellationToken cancellationToken = default)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.AddIfHasValue("searchTerm", searchTerm)
			.RouteWithApiController(_apiConstants.ExternalEmailContacts);

		return _GETPayload(apiPath, urlType: UrlType.Server, cancellationToken: cancellationToken);
	}

	/// <summary>
	/// The organisation id goes into the route through the ExternalEmailSearchContacts route
	/// function, and the other inputs become query parameters. For example, limit 20 with no search
	/// term sends limit and sortBy. Limit 20 with "smith" sends limit and searchTerm, and sortBy is
	/// dropped.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailSearchContacts(
		int organisationId,
		Valvirel.ClinicianMessaging.PublicDto.ContactSortParam sortBy,
		int? limit = null,
		string searchTerm = null,
		CancellationToken cancellationToken = default)
	{
		var apiPath = QueryBuilder.Empty();

		// The limit parameter is added only when a value is supplied. With no value the server's
		// own default applies.
		if (limit.HasValue)
		{
			apiPath = apiPath.Add("limit", limit.ToString());
		}

		// Sorting and searching are mutually exclusive. A null, empty or whitespace-only term
		// sends sortBy. Any other term sends searchTerm and no sort order.
		apiPath = searchTerm.IsNullEmptyOrWhiteSpace()
			? apiPath.Add("sortBy", sortBy.ToString())
			: apiPath.Add("searchTerm", searchTerm);

		var url = apiPath.RouteWithApiController(_apiConstants.ExternalEmailSearchContacts(organisationId.ToString()));

		return _GETPayload(url, urlType: UrlType.Server, cancellationToken: cancellationToken);
	}


	/// <summary>
	/// Services and institutions lookups each send only the organisation id as a query parameter on
	/// their own route constant.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetServices(int organisationId)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.RouteWithApiController(_apiConstants.ExternalEmailServices);

		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetInstitutions(int organisationId)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.RouteWithApiController(_apiConstants.ExternalEmailInstitutions);

		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	/// <summary>
	/// Global contact updates carry the organisation id in the query string. Organisation-specific
	/// updates on the next method put it in the path instead.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailUpdateGlobalContact(int organisationId, string contactId, UpdateGlobalContactRequest request) =>
		_PUTWithDTOPayload(_CombineValvirelOrgIdQuery($"{_apiConstants.ExternalEmailController}/Contacts/{contactId}", organisationId), request, urlType: UrlType.Server);

	/// <summary>
	/// This route is the same one that ExternalEmailHideContact calls with DELETE. The HTTP verb
	/// decides between updating and hiding the contact.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailUpdateOrganisationContactData(int organisationId, string contactId, UpdateOrganisationContactDataRequest request) =>
		_PUTWithDTOPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/{contactId}", request, urlType: UrlType.Server);

	/// <summary>
	/// Hides a contact by calling DELETE on the organisation contact route. No URL type is passed,
	/// so the base helper's default applies.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailHideContact(int organisationId, string contactId) =>
		_DELETE($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/{contactId}");

	public Task<WrappedResult<HttpResponseMessage>> GetContactByEmailAddress(int organisationId, string emailAddress)
		=> _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/GlobalAndOrg?emailAddress={HttpUtility.UrlEncode(emailAddress)}", urlType: UrlType.Server);

	/// <summary>
	/// Encodes the address the same way as the previous method, against the NdrDetails sub-route.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetNdrContactByEmailAddress(int organisationId, string emailAddress)
		=> _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/NdrDetails?emailAddress={HttpUtility.UrlEncode(emailAddress)}", urlType: UrlType.Server);

	/// <summary>
	/// Adding a contact is a POST to the GlobalAndOrg collection. Updating one is a PUT to the same
	/// collection with the contact id appended.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> AddContact(int organisationId, AddContactRequest request)
		=> _POSTWithDTOPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/GlobalAndOrg", request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> UpdateContact(int organisationId, string contactId, UpdateContactRequest request)
		=> _PUTWithDTOPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Contacts/GlobalAndOrg/{contactId}", request, urlType: UrlType.Server);

	/// <summary>
	/// The available directories and the subscribed directories are separate sub-routes under the
	/// organisation segment.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetDirectories(int organisationId)
	{
		return _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/Directories", urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetSubscribedDirectories(int organisationId)
	{
		return _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/SubscribedDirectories", urlType: UrlType.Server);
	}

	/// <summary>
	/// The agreement type is sent as a raw path segment after the workspace id.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetWorkspaceAgreementByType(int workspaceId, string agreementType)
	{
		var apiPath = $"{_apiConstants.WorkspacesApi}/{workspaceId}/{agreementType}";
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> ClinicianMessagingSummary(int organisationId) =>
		_GETPayload($"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/summary", urlType: UrlType.Server);

	/// <summary>
	/// Every filter travels in a POST body instead of the query string. The patient filter is null
	/// when no patient is given. Otherwise it wraps the converted identity, which is itself null
	/// when the key has no identity. The HTTP task is handed unawaited to Map, which produces the
	/// typed conversations result and receives the method name.
	/// </summary>
	public Task<WrappedHttpResult<Valvirel.ClinicianMessaging.PublicDto.GetConversationsResponse>> GetConversations(
		int workspaceId,
		int? limit,
		DateTimeOffset? updatedBeforeDate,
		string assigneeUserId,
		string assigneeGroupId,
		bool? hasIncoming,
		bool? hasOutgoing,
		bool? isArchived,
		bool? excludeRead,
		PatientKey patient,
		CancellationToken cancellationToken)
	{
		var url = $"{_apiConstants.ClinicianMessagingWorkspaces}/{workspaceId}/conversations";
		
		var request = new Valvirel.ClinicianMessaging.PublicDto.GetConversationsRequest
		{
			Limit = limit,
			UpdatedBeforeDate = updatedBeforeDate,
			AssigneeUserId = assigneeUserId,
			AssigneeGroupId = assigneeGroupId,
			HasIncoming = hasIncoming,
			HasOutgoing = hasOutgoing,
			IsArchived = isArchived,
			ExcludeRead = excludeRead,
			Patient = patient == null
				? null
				: new()
				{
					Patient = patient.PatientIdentity?.ToPatientExternalIdentityDto()
				}
		};
		
		// Passes the cancellation token through, so cancelling it cancels the underlying POST.
		var httpResult = _POSTWithDTOPayload(url, request, urlType: UrlType.Server, cancellationToken: cancellationToken);
		
		return ApiClientResponseHandlerShared.Map<
			Valvirel.ClinicianMessaging.PublicDto.GetConversationsResponse>(
			httpResult,
			nameof(ApiClient.GetConversations));
	}


	/// <summary>
	/// The caller's row version string is sent unchanged as RowVersionBase64. The typed archive
	/// response comes from Map.
	/// </summary>
	public Task<WrappedHttpResult<Valvirel.ClinicianMessaging.PublicDto.ArchiveResponse>> ArchiveClinicianConversation(
		int workspaceId, string workspaceConversationId, string rowVersion)
	{
		var url = $"{_apiConstants.ClinicianMessagingWorkspaces}/{workspaceId}/conversations/{workspaceConversationId}/archive";
		var dto = new Valvirel.ClinicianMessaging.PublicDto.ArchiveRequest { RowVersionBase64 = rowVersion };
		var httpResult = _POSTWithDTOPayload(url, dto, urlType: UrlType.Server);
		return ApiClientResponseHandlerShared.Map<
			Valvirel.ClinicianMessaging.PublicDto.ArchiveResponse>(
			httpResult,
			nameof(ApiClient.ArchiveClinicianConversation));
	}

	/// <summary>
	/// Mirrors the archive call on the "unarchive" sub-route, with its own request and response
	/// types.
	/// </summary>
	public Task<WrappedHttpResult<Valvirel.ClinicianMessaging.PublicDto.UnarchiveResponse>> UnarchiveClinicianConversation(
		int workspaceId, string workspaceConversationId, string rowVersion)
	{
		var url = $"{_apiConstants.ClinicianMessagingWorkspaces}/{workspaceId}/conversations/{workspaceConversationId}/unarchive";
		var dto = new Valvirel.ClinicianMessaging.PublicDto.UnarchiveRequest { RowVersionBase64 = rowVersion };
		var httpResult = _POSTWithDTOPayload(url, dto, urlType: UrlType.Server);
		return ApiClientResponseHandlerShared.Map<
			Valvirel.ClinicianMessaging.PublicDto.UnarchiveResponse>(
			httpResult,
			nameof(ApiClient.UnarchiveClinicianConversation));
	}
	
	/// <summary>
	/// The contact metadata and directory metadata lookups share a shape and differ only in their
	/// sub-route. The contact id is not escaped.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetContactMetadata(int organisationId, string contactId)
		=> _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/ContactMetadata/{contactId}", urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetContactDirectoryMetadata(int organisationId, string contactId)
		=> _GETPayload($"{_apiConstants.ExternalEmailController}/{organisationId}/ContactDirectoryMetadata/{contactId}", urlType: UrlType.Server);

	/// <summary>
	/// The case reference is escaped because it is placed in the path. The route uses a
	/// "workspaces" segment under the external email controller.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetConversation(int organisationId, string caseReference, CancellationToken cancellationToken = default)
	{
		return _GETPayload($"{_apiConstants.ExternalEmailController}/workspaces/{organisationId}/conversation/{_Escape(caseReference)}", urlType: UrlType.Server, cancellationToken: cancellationToken);
	}

	/// <summary>
	/// The route goes under the clinician-messaging workspaces path even though the request type is
	/// external-email. The conversation id is inserted unescaped.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> AssignConversationToUser(int organisationId, string conversationId, AssignConversationRequest request)
	{
		return _POSTWithDTOPayload(
			$"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/conversations/{conversationId}/assign", request, urlType: UrlType.Server);
	}

	/// <summary>
	/// Initial sends and replies post their whole request DTOs to separate route constants. No
	/// identifiers are added to the URL.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailSendInitial(ExternalEmailSendInitialRequest externalEmailSendInitialRequest)
	{
		return _POSTWithDTOPayload(_apiConstants.ExternalEmailSendInitial, externalEmailSendInitialRequest, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailSendReply(ExternalEmailSendReplyRequest externalEmailSendReplyRequest)
	{
		return _POSTWithDTOPayload(_apiConstants.ExternalEmailSendReply, externalEmailSendReplyRequest, urlType: UrlType.Server);
	}
	
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailMarkAsWrittenToRecord(ExternalEmailMarkAsWrittenToRecordRequest externalEmailMarkAsWrittenToRecordRequest)
	{
		return _POSTWithDTOPayload(_apiConstants.ExternalEmailMarkAsWrittenToRecord, externalEmailMarkAsWrittenToRecordRequest, urlType: UrlType.Server);
	}

	/// <summary>
	/// Marking as read is a PUT. Its raw result is mapped into a typed MarkResponse, like archive
	/// and unarchive.
	/// </summary>
	public Task<WrappedHttpResult<Valvirel.ClinicianMessaging.PublicDto.MarkResponse>> MarkClinicianConversationAsRead(int organisationId, string workspaceConversationId, MarkAsReadRequest request)
	{
		var url = $"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/conversations/{workspaceConversationId}/mark";
		var httpResult = _PUTWithDTOPayload(url, request, urlType: UrlType.Server);
		return ApiClientResponseHandlerShared.Map<
			Valvirel.ClinicianMessaging.PublicDto.MarkResponse>(
			httpResult,
			nameof(ApiClient.MarkClinicianConversationAsRead));
	}
	
	/// <summary>
	/// The attachment id is escaped, a "download" segment follows it, and the organisation id is
	/// appended as a query parameter.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailGetAttachment(int organistionId, string attachmentId)
		=> _GETPayload(_CombineValvirelOrgIdQuery($"{_apiConstants.ExternalEmailAttachments}/{_Escape(attachmentId)}/download", organistionId), urlType: UrlType.Server);

	/// <summary>
	/// The attachment's type is converted to an ExternalEmailAttachmentSource by CastEnumDirect and
	/// sent by name as the "source" parameter. The content type comes from the file name through
	/// MimeMapping.GetMimeMapping, so an unknown extension falls back to the generic binary type.
	/// The bytes go under form field "formFile", and the cancellation token is passed through.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> ExternalEmailUploadAttachment(int organisationId, Attachment attachment, CancellationToken cancellationToken)
	{
		var apiPath =
			QueryBuilder.Empty()
				.Add("organisationId", organisationId.ToString())
				.Add("source", attachment.Type.CastEnumDirect<ExternalEmailAttachmentSource>().ToString())
				.RouteWithApiController(_apiConstants.ExternalEmailController + "/Attachments");
		return _POSTFile(
			apiPath,
			"formFile",
			attachment.Contents,
			attachment.FileName,
			MimeMapping.GetMimeMapping(attachment.FileName),
			urlType: UrlType.Server,
			cancellationToken: cancellationToken);
	}

	/// <summary>
	/// Matching and unmatching are both PUTs. Unmatch sends a new, empty PatientUnmatchingRequest
	/// as its body.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> MatchPatientToConversation(int organisationId, string conversationId, PatientMatchingRequest request) =>
		_PUTWithDTOPayload($"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/conversations/{conversationId}/match-to-patient", request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> UnmatchPatientFromConversation(int organisationId, string conversationId) =>
		_PUTWithDTOPayload($"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/conversations/{conversationId}/unmatch-patient", new PatientUnmatchingRequest(), urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> GetSolvelinTemplates(int organisationId) =>
		_GETPayload($"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/templates", urlType: UrlType.Server);

	/// <summary>
	/// The use case enum is written into the path by its name through string interpolation.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetSolvelinTemplateByUseCase(
		int organisationId, Valvirel.ClinicianMessaging.PublicDto.UseCase useCase) =>
		_GETPayload($"{_apiConstants.ClinicianMessagingWorkspaces}/{organisationId}/templates/{useCase}", urlType: UrlType.Server);
	
	public Task<WrappedResult<HttpResponseMessage>> SendPatientDemographicSyncResult(
		PatientDemographicSyncWorkResult patientDetailsRequest) =>
		_POSTWithDTOPayload(_apiConstants.SendPatientDemographicSyncResult, patientDetailsRequest, urlType: UrlType.Server);

	/// <summary>
	/// Record-view work is fetched with the organisation id in the query. Results are posted back
	/// to a route built from fields of the result itself.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetRecordViewWork(int organisationId) =>
		_GETPayload(_CombineValvirelOrgIdQuery(_apiConstants.RecordViewWork, organisationId), urlType: UrlType.Server);

	/// <summary>
	/// The organisation id and request id for the route are read from the result DTO, which is also
	/// sent as the body. A result with RequestId 9 for org 3 goes to
	/// "&lt;RecordViewResult&gt;/3/9".
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> SendRecordViewWorkResult(PatientRecordViewWorkResult patientDetailsRequest)
	{
		var apiPath = $"{_apiConstants.RecordViewResult}/{patientDetailsRequest.ValviRelOrgId}/{patientDetailsRequest.RequestId}";
		return _POSTWithDTOPayload(apiPath, patientDetailsRequest, urlType: UrlType.Server);
	}

	/// <summary>
	/// Same shape as the valid result, posted to the separate invalid-result route constant.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> SendRecordViewInvalidWorkResult(PatientRecordViewWorkResult patientDetailsRequest)
	{
		var apiPath = $"{_apiConstants.RecordViewInvalidResult}/{patientDetailsRequest.ValviRelOrgId}/{patientDetailsRequest.RequestId}";
		return _POSTWithDTOPayload(apiPath, patientDetailsRequest, urlType: UrlType.Server);
	}

	/// <summary>
	/// Work batches are pulled with organisationId and batchSize as query parameters. The result
	/// for each request is posted back to the same WriteToRecordWork constant with
	/// "/{org}/{requestId}" appended.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetWriteToRecordWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.WriteToRecordWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendWriteToRecordWorkResult(valviRel.GpClinicalSystem.PublicDto.WriteToRecordWorkResult writeToRecordWorkResult)
	{
		var apiPath = $"{_apiConstants.WriteToRecordWork}/{writeToRecordWorkResult.ValviRelOrgId}/{writeToRecordWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, writeToRecordWorkResult, urlType: UrlType.Server);
	}
	
	/// <summary>
	/// Uses the same pull-and-post pattern as write-to-record work, on the demographics work route.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetFetchDemographicsWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.FetchDemographicsWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendFetchDemographicsWorkResult(valviRel.GpClinicalSystem.PublicDto.FetchDemographicsWorkResult fetchDemographicsWorkResult)
	{
		var apiPath = $"{_apiConstants.FetchDemographicsWork}/{fetchDemographicsWorkResult.ValviRelOrgId}/{fetchDemographicsWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, fetchDemographicsWorkResult, urlType: UrlType.Server);
	}
	
	public Task<WrappedResult<HttpResponseMessage>> UpsertPatient(global::valviRel.Shared.DTO.Patient.PatientUpsertRequest data) =>
		_POSTWithDTOPayload(_apiConstants.PortalUpsertPatient ?? "", data, urlType: UrlType.Server);
	
	/// <summary>
	/// The anonymous-id flag is appended as a query parameter only when true. When false the bare
	/// route is sent, so the server's default applies.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPatientIdentity(int workspaceId, int valvirelPatientId, bool fetchAnonymousPatientId = false)
	{
		var baseUrl = $"{_apiConstants.PortalPatientController}/workspaces/{workspaceId}/GetPatientIdentity/{valvirelPatientId}";
		var url = fetchAnonymousPatientId ? baseUrl + "?fetchAnonymousPatientId=true" : baseUrl;

		return _GETPayload(url, urlType: UrlType.Server);
	}

	/// <summary>
	/// Appointment booking, cancel, self-book scrape and self-book patient booking work all follow
	/// the same batch pull-and-post route pattern.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAppointmentBookWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.AppointmentBookWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendAppointmentBookWorkResult(valviRel.Appointment.PublicDto.AppointmentBookWorkResult appointmentBookWorkResult)
	{
		// Book and self-book-scrape results take their route from OrganisationId. The other work
		// results take it from ValviRelOrgId.
		var apiPath = $"{_apiConstants.AppointmentBookWork}/{appointmentBookWorkResult.OrganisationId}/{appointmentBookWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, appointmentBookWorkResult, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> GetAppointmentCancelWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.AppointmentCancelWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	/// <summary>
	/// Cancel results take their route from ValviRelOrgId, as the record-view and write-to-record
	/// results do.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> SendAppointmentCancelWorkResult(valviRel.Appointment.PublicDto.AppointmentCancelWorkResult appointmentCancelWorkResult)
	{
		var apiPath = $"{_apiConstants.AppointmentCancelWork}/{appointmentCancelWorkResult.ValviRelOrgId}/{appointmentCancelWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, appointmentCancelWorkResult, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> GetSelfBookScrapeWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.SelfBookScrapeWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendSelfBookScrapeBookWorkResult(valviRel.Appointment.PublicDto.SelfBookScrapeBookWorkResult selfBookScrapeBookWorkResult)
	{
		var apiPath = $"{_apiConstants.SelfBookScrapeWork}/{selfBookScrapeBookWorkResult.OrganisationId}/{selfBookScrapeBookWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, selfBookScrapeBookWorkResult, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> GetSelfBookPatientBookingWork(int organisationId, int batchSize)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("batchSize", batchSize.ToString()).RouteWithApiController(_apiConstants.SelfBookPatientBookingWork);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendSelfBookPatientBookingWorkResult(valviRel.Appointment.PublicDto.SelfBookPatientBookingWorkResult selfBookPatientBookingWorkResult)
	{
		var apiPath = $"{_apiConstants.SelfBookPatientBookingWork}/{selfBookPatientBookingWorkResult.ValviRelOrgId}/{selfBookPatientBookingWorkResult.RequestId}";
		return _POSTWithDTOPayload(apiPath, selfBookPatientBookingWorkResult, urlType: UrlType.Server);
	}

	/// <summary>
	/// Sends only the organisation id as a query parameter.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetSelfBookAvailability(int organisationId)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.RouteWithApiController(_apiConstants.SelfBookAvailability);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	/// <summary>
	/// The target ODS code is added as a second query parameter next to the caller's organisation
	/// id.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetSlotTypesForTargetOrganisation(int organisationId, 
		string targetOdsCode)
	{
		var apiPath = QueryBuilder.Empty()
			.Add("organisationId", organisationId.ToString())
			.Add("targetOdsCode", targetOdsCode)
			.RouteWithApiController(_apiConstants.SelfBookSlotTypesForTargetOrganisation);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}

	/// <summary>
	/// The route comes from a constants function that takes the organisation id, so its shape is
	/// decided in IApiConstants rather than here.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetAppointmentsConfiguration(int organisationId)
	{
		var apiPath = _apiConstants.AppointmentsConfiguration(organisationId);
		return _GETPayload(apiPath, urlType: UrlType.Server);
	}
	
	/// <summary>
	/// Conversation attachments take the server base address of their route. All three
	/// identifiers are escaped.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetConversationMessageAttachment(int workspaceId, string conversationId, string messageId, string attachmentId)
		=> _GETPayload(
			$"{_apiConstants.WorkspacesApi}/{workspaceId}/conversations/{_Escape(conversationId)}/messages/{_Escape(messageId)}/attachments/{_Escape(attachmentId)}", urlType: UrlType.Server);

	/// <summary>
	/// Uploads under form field "file", while the other uploads in this class use "formFile". The
	/// workspace id is a path segment.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> UploadConversationMessageAttachment(byte[] fileContents, string fileName, string contentType, int workspaceId)
	{
		var apiPath = $"{_apiConstants.WorkspacesApi}/{workspaceId}/attachments";

		return _POSTFile(
			apiPath,
			"file",
			fileContents,
			fileName,
			contentType,
			urlType: UrlType.Server);
	}

	/// <summary>
	/// Posts the token request to a fixed "generatetoken" sub-route of the triage patient-details
	/// controller.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> GetPatientTriageToken(TokenRequest tokenRequest)
	{
		var apiPath = $"{_apiConstants.PatientTriagePatientDetailsController}/generatetoken";
		return _POSTWithDTOPayload(apiPath, tokenRequest, urlType: UrlType.Server);
	}

	/// <summary>
	/// Opts in with a bodyless POST. The organisation id is carried only in the query string.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> EnableRecordView(int organisationId)
	{
		var apiPath = QueryBuilder
			.Empty()
			.Add("organisationId", organisationId.ToString())
			.RouteWithApiController(_apiConstants.RecordViewOptIn);

		return _POSTNoBody(apiPath);
	}

	public Task<WrappedResult<HttpResponseMessage>> SendClientAuditLog(valviRel.GpClinicalSystem.PublicDto.BatchClientAuditData data) => _POSTWithDTOPayload(_apiConstants.AuditEndPoint, data, urlType: UrlType.Audit);

	/// <summary>
	/// Both the demographics search and the PDF conversion post their request DTOs to fixed route
	/// constants.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> SearchForPatientDemographics(PdsSearchRequest request)
		=> _POSTWithDTOPayload(_apiConstants.SearchForPatientDemographicsController, request, urlType: UrlType.Server);

	public Task<WrappedResult<HttpResponseMessage>> ConvertPatientRecordToPdf(PatientRecordPdfRequest request)
	{
		return _POSTWithDTOPayload(_apiConstants.ConvertPatientRecordToPdf, request, urlType: UrlType.Server);
	}

	/// <summary>
	/// The authed heartbeat ping and the interval lookup use plain _GET with no explicit URL type,
	/// like the is-logged-in calls.
	/// </summary>
	public Task<WrappedResult<HttpResponseMessage>> PingAuthedHeartbeat() => _GET(_apiConstants.HeartbeatAuthed);

	public Task<WrappedResult<HttpResponseMessage>> GetHeartbeatInterval() => _GET(_apiConstants.HeartbeatPeriod);

	/// <summary>
	/// Exposes the base class's stream of server results through the interface without changing it.
	/// </summary>
	public IObservable<WrappedResult<HttpResponseMessage>> GetObservableServerResults() => _GetObservableServerResults();

	/// <summary>
	/// Checks the content type, writes a log description that holds only the type and byte count,
	/// then runs the upload through _PerformHttpTracked. The lambda ignores the extra arguments
	/// that helper passes in and uses only the final URL and token it provides. fileContents must
	/// not be null, because its length is read for the log text.
	/// </summary>
	private async Task<WrappedResult<HttpResponseMessage>> _POSTFile(
		string apiPath,
		string apiParameter,
		byte[] fileContents,
		string fileName,
		string contentType,
		bool canLogPayload = false,
		UrlType urlType = UrlType.Server,
		CancellationToken cancellationToken = default)
	{
		// A null or malformed content type fails here. The caller gets a failed result with a
		// BadRequest response, and no request is sent.
		if (!MediaTypeHeaderValue.TryParse(contentType, out var mediaType))
			return new WrappedResult<HttpResponseMessage>(false, "Unable to parse file media type", null, new HttpResponseMessage(HttpStatusCode.BadRequest));

		// Payload logging defaults to off. This text, e.g. "<File Upload: Type: application/pdf.
		// ByteArrayLength: 2048>", stands in for the body in logs so file contents are not
		// written.
		var requestContentForLogs = $"<File Upload: Type: {contentType}. ByteArrayLength: {fileContents.Length}>";

		return await _PerformHttpTracked(
			requestContentForLogs,
			apiPath,
			urlType,
			(
				async (sp, correlationId, currentRetry, url, token) => await _webSystemCalls.PostFileAsync(apiParameter, fileContents, fileName, mediaType ,url, token)
			),
			canLogPayload: canLogPayload,
			cancellationToken: cancellationToken);
	}
	
	/// <summary>
	/// Sends every path escape through UriHelpers and passes a message naming this class for the
	/// helper to use if escaping fails.
	/// </summary>
	private static string _Escape(string url) => UriHelpers.UriEscapeStringSafe(url, $"Failed to escape a url within {nameof(ApiClient)}.");
	
	/// <summary>
	/// Builds "url?organisationId=N", e.g. "Tips" with 42 gives "Tips?organisationId=42". A null id
	/// would leave the value empty. The url must not already have a query string, or the result
	/// would contain a second '?'.
	/// </summary>
	private static string _CombineValvirelOrgIdQuery(string url,int? organisationId)
		=> $"{url}?organisationId={organisationId}";

}
