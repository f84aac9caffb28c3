/*
 * Calls Vision partner operations through the valviRel proxy, using the ApiClientShared request
 * helpers. Login posts credentials to the proxy and stores the returned token in the injected
 * session state. That same session object is handed to the base class as a header mutator, so its
 * EditHeaders sees the current token. Every patient and medical record call goes through
 * _InvokeProxy, which needs the current organisation's valviRel id to build the URL and turns a
 * 401 into an exception.
 */
using System;
using System.Collections.Immutable;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Authentication;
using System.Text.Json;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto.MedicalRecord;
using valviRel.GpClinicalSystem.PublicDto.PatientDemographics;
using valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.SystemProvider.INPS.PartnerApi;
using Serilog;
using Serilog.Events;

namespace valviRel.Host.Services
{
    public class VisionPartnerApiProxyClient : ApiClientShared, IVisionPartnerApiProxyClient
    {
        private readonly IReadAppSettings _appSettings;
        /// <summary>
        /// The same instance is in the base class's mutator list; Login writes the token here and
        /// LogOut clears it.
        /// </summary>
        private readonly VisionPartnerApiSessionState _sessionState;
        private readonly IIdentityProvider _identityProvider;

        public VisionPartnerApiProxyClient(
            IReadAppSettings appSettings,
            IApplicationContextProvider applicationContextProvider,
            IApiConstants apiConstants,
            ISystemCalls systemCalls,
            IWebSystemCalls webSystemCalls,
            ICookieStore cookieStore,
            IFileDownloader fileDownloader,
            IHeaderMutator headerMutator,
            VisionPartnerApiSessionState sessionState,
            IIdentityProvider identityProvider
        ) : base(
            applicationContextProvider,
            apiConstants,
            systemCalls,
            webSystemCalls,
            cookieStore,
            fileDownloader,
            new[] {headerMutator, sessionState}.ToImmutableArray()
        )
        {
            _appSettings = appSettings;
            _sessionState = sessionState;
            _identityProvider = identityProvider;
        }

        public async Task<WrappedResult<VisionLoginResponse>> Login(VisionLoginRequest request)
        {
            // Login posts to a fixed path rather than through _InvokeProxy, so it needs no
            // organisation id and a 401 is not thrown.
            var res = await _POSTWithDTOPayload("gpclinicalsystem/visionproxy/login", request);

            var dataRes = await res.MapAsync(r => r.Content.ReadFromJsonAsync<VisionLoginResponse>());

            if (dataRes.Success)
            {
                _sessionState.SessionToken = dataRes.Result.Token;
                return WrappedResult.Create(dataRes.Result);
            }
            else
            {
                // When an HTTP response exists, its body text becomes the failure message, even if
                // that response's JSON could not be read; otherwise the request error is used.
                return res.Result != null
                    ? WrappedResult.Fail<VisionLoginResponse>(await res.Result.Content.ReadAsStringAsync())
                    : WrappedResult.Fail<VisionLoginResponse>(res.Error);
            }
        }

        /// <summary>
        /// Clearing the token stops the session state from adding the x-vision-token header.
        /// </summary>
        public void LogOut() => _sessionState.SessionToken = null;

        public Task<WrappedResult<PatientDemographicsDto>> GetPatientDemographics(
            PatientExternalIdentityDto request
        )
            => _InvokeProxy(
                    url => _POSTWithDTOPayload(url, request, _CanLogPayload()),
                    "patients/demographics/get"
                )
                .MapAsync(r => r.GetBodySafe<PatientDemographicsDto>());

        public Task<WrappedResult<PatientSearchResponse>> SearchPatients(StructuredPatientSearchRequest request)
            => _InvokeProxy(url => _POSTWithDTOPayload(url, request, _CanLogPayload()), "patients/search")
                .MapAsync(r => r.GetBodySafe<PatientSearchResponse>());

        /// <summary>
        /// Only success or failure is kept; the response body is not read.
        /// </summary>
        public async Task<Result> WriteToRecord(CreateConsultationRequest request) =>
            await _InvokeProxy(
                url => _POSTWithDTOPayload(url, request, _CanLogPayload()),
                "medicalrecord"
            );

        public Task<WrappedResult<MedicalRecordDocumentsResponse>> GetRecordDocuments(
            PatientExternalIdentityDto request
        )
            => _InvokeProxy(
                    url => _POSTWithDTOPayload(url, request, _CanLogPayload()),
                    "medicalrecord/documents/get"
                )
                .MapAsync(r => r.GetBodySafe<MedicalRecordDocumentsResponse>());

        public Task<WrappedResult<MedicalRecordDocumentContentResponse>> GetRecordDocument(
            PatientExternalIdentityDto request,
            string documentId
        )
            => _InvokeProxy(
                    url => _POSTWithDTOPayload(url, request, _CanLogPayload()),
                    $"medicalrecord/documents/get/{documentId}"
                )
                .MapAsync(r => r.GetBodySafe<MedicalRecordDocumentContentResponse>());

        private async Task<WrappedResult<HttpResponseMessage>> _InvokeProxy(
            Func<string, Task<WrappedResult<HttpResponseMessage>>> fnRequest,
            string path,
            string queryParams = null
        )
        {
            // A null organisation id stops the call before any request is sent.
            int? orgId = _identityProvider.GetOrganisation().ValviRelId;
            if (orgId == null)
            {
                return WrappedResult.Fail<HttpResponseMessage>("Organisation needs to be set for Vision integration");
            }

            // Example: queryParams "a=1" gives "?a=1"; null or blank gives nothing, so the URL
            // ends at the path.
            string queryStr = queryParams.IsNullEmptyOrWhiteSpace() ? string.Empty : $"?{queryParams}";

            // For org 42 and path patients/search, this is the proxy base for 42 followed by
            // /patients/search.
            string url = $"{_apiConstants.VisionPartnerApiProxy(orgId.Value)}/{path}{queryStr}";

            var result = await fnRequest.Invoke(url);
            
            // A 401 is thrown as an AuthenticationException carrying the error text instead of
            // being returned; other statuses, and results with no response, pass back unchanged.
            if (result.Result?.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new AuthenticationException(result.Error);
            }

            return result;
        }

        /// <summary>
        /// Payload logging needs both Verbose Serilog logging and internal tools enabled; this flag
        /// is passed to every proxy POST.
        /// </summary>
        private bool _CanLogPayload() =>
            Log.IsEnabled(LogEventLevel.Verbose) && _appSettings.ValviRelInternalToolsEnabled;
    }
}
