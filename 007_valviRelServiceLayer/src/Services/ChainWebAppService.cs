/*
 * Opens pages of the web app through IUriOpenerService after a passwordless sign-in. Most public
 * methods build a route, ask the API for a web login token, and wrap the route in a login URL on
 * the configured web server. That URL goes to the opener, and false comes back if login fails or
 * the opener reports failure. Three helpers differ when the organisation has no valviRel id: one
 * builds the route with null, one returns false before logging in, and one returns null instead of
 * a URL, without any login.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Account.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;

namespace valviRel.ServiceLayer.Services
{
    public class ChainWebAppService : IChainWebAppService
    {
        readonly IUriOpenerService _uriOpenerService;
        readonly IApiConstants _apiConstants;
        readonly IApiClient _apiClient;
        readonly IIdentityProvider _identityProvider;
        readonly IClinicalSystemProvider _clinicalSystemProvider;

        public ChainWebAppService(
            IUriOpenerService uriOpenerService,
            IApiConstants apiConstants,
            IApiClient apiClient,
            IIdentityProvider identityProvider,
            IClinicalSystemProvider clinicalSystemProvider)
        {
            _uriOpenerService = uriOpenerService;
            _apiConstants = apiConstants;
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _clinicalSystemProvider = clinicalSystemProvider;
        }

        public Task<bool> OpenManageUserTemplates()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(orgId => ValviRelDotCom.BuildManageTemplatesRoute(orgId, false));
        }

        public Task<bool> OpenManageOrganisationTemplates()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(orgId => ValviRelDotCom.BuildManageTemplatesRoute(orgId, true));
        }

        public Task<bool> OpenManageValviRelTemplates()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildManageValviRelTemplatesRoute);
        }

        public Task<bool> OpenManageSolvelinTemplates()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildManageSolvelinTemplatesRoute);
        }

        /// <summary>
        /// Uses the practice route when the national code looks like a GP practice or the clinical
        /// system reports a local system connection; otherwise uses the general batch messages
        /// route.
        /// </summary>
        public Task<bool> OpenBatchMessages()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(
                _IsLikelyGpPractice() || _HasLocalSystemConnection()
                    ? ValviRelDotCom.BuildPracticeBatchMessagesRoute
                    : ValviRelDotCom.BuildBatchMessagesRoute);
        }

        public Task<bool> OpenPatientTriage()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildPatientTriageRoute);
        }

        public Task<bool> OpenReporting()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildReportingRoute);
        }

        public Task<bool> OpenManagePractice()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildManagePracticeRoute);
        }

        public Task<bool> OpenManagePracticeUsers()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildManagePracticeUsersRoute);
        }

        public Task<bool> OpenManageUser()
        {
            return _LoginAndOpenLocalWebServerUrl(ValviRelDotCom.ManageUser);
        }

        /// <summary>
        /// Takes the join-workspace login path instead of the plain one, so the national code
        /// travels with the login URL.
        /// </summary>
        public Task<bool> OpenPromptUserToJoinWorkspace(string nationalCode)
        {
            var targetRoute = ValviRelDotCom.BuildWebJoinWorkspace(nationalCode);
            return _LoginAndOpenLocalWebServerUrlWithHandlerAndConnectedOrganisation(targetRoute, _OpenUrl, nationalCode);
        }

        /// <summary>
        /// Same flow as _LoginAndOpenLocalWebServerUrlWithHandler, but the URL is built against
        /// AccountJoinWorkspaceFromDesktopLoginPasswordless and carries the national code as an
        /// extra ("nationalCode", value) pair.
        /// </summary>
        private async Task<bool> _LoginAndOpenLocalWebServerUrlWithHandlerAndConnectedOrganisation(string relativeWebServerUrl, Func<string, bool> fnLaunchUrl, string nationalCode)
        {
            var loginRequest = await ApiClientResponseHandler.RequestWebLoginWithResponse(_apiClient);
            if (loginRequest.Success is false)
            {
                return false;
            }
            
            var loginRequestResponse = loginRequest.Result;
            var loginAndLaunchUrl = ValviRelDotCom.BuildLoginWithPasswordless(
                _apiConstants.WebServerUrl,
                _apiConstants.AccountJoinWorkspaceFromDesktopLoginPasswordless,
                loginRequestResponse.UserId,
                loginRequestResponse.WebLoginToken,
                relativeWebServerUrl,
                ImmutableArray.Create<(string, string)>(
                    ("nationalCode", nationalCode)
                )
            ).ToString();
            return fnLaunchUrl(loginAndLaunchUrl);
        }

        public Task<bool> OpenDeliveryReceipts()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildDeliveryReceiptsRoute);
        }

        public Task<bool> OpenScheduledMessages()
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(ValviRelDotCom.BuildScheduledMessagesRoute);
        }

        public Task<bool> OpenRecordViewOptIn(string externalReferrer)
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationId(orgId => ValviRelDotCom.BuildRecordViewOptInRoute(orgId, externalReferrer));
        }

        public Task<bool> OpenRecordViewTestPatient()
        {
            return _LoginAndOpenLocalWebServerUrl(ValviRelDotCom.BuildRecordViewTestPatientRoute);
        }

        /// <summary>
        /// The route is used exactly as given, with no organisation id added.
        /// </summary>
        public Task<bool> Open(string route)
        {
            return _LoginAndOpenLocalWebServerUrl(route);
        }

        public Task<bool> BeginVoipCall(string number)
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationIdWithHandler(orgId => ValviRelDotCom.BuildBeginVoipCallRoute(orgId, number), _OpenUrl);
        }

        /// <summary>
        /// Goes through _PerformWithSetOrgId, so without a valviRel organisation id it returns
        /// false and sends no login request.
        /// </summary>
        public Task<bool> OpenEmailAttachment(string attachmentId, string fileName)
        {
            return _PerformWithSetOrgId(orgId => ValviRelDotCom.BuildEmailAttachmentDownloadLink(orgId, attachmentId, fileName));
        }

        public Task<bool> OpenPatientAttachment(string valviRelPatientId, string attachmentId)
        {
            return _PerformWithSetOrgId(orgId => ValviRelDotCom.BuildPatientAttachmentDownloadLink(orgId, valviRelPatientId, attachmentId));
        }

        public Task<bool> OpenTriageAttachment(string attachmentId)
        {
            return _PerformWithSetOrgId(orgId => ValviRelDotCom.BuildTriageAttachmentDownloadLink(orgId, attachmentId));
        }

        /// <summary>
        /// Returns the absolute link without logging in, or null when the organisation has no
        /// valviRel id.
        /// </summary>
        public string GetTriageAttachmentUrl(string attachmentId)
        {
            return _GetUrlWithSetOrgId(orgId => ValviRelDotCom.BuildTriageAttachmentDownloadLink(orgId, attachmentId));
        }

        /// <summary>
        /// A non-null testOverrideUrl replaces the web server base URL.
        /// </summary>
        public string GetSelfBookSetupUrl(ImmutableList<string> features, int? prNumber, string testOverrideUrl)
        {
            return _GetUrlWithSetOrgId(orgId => ValviRelDotCom.BuildSelfBookSetupRoute(orgId, features, prNumber), testOverrideUrl);
        }

        public Task<bool> OpenPatientAppointmentRequestAttachment(string patientId, string attachmentId)
        {
            return _PerformWithSetOrgId(orgId => ValviRelDotCom.BuildPatientAppointmentRequestAttachmentDownloadLink(orgId, patientId, attachmentId));
        }

        public Task<bool> OpenTemplateAttachment(int templateId, int templateAttachmentId)
        {
            return _PerformWithSetOrgId(orgId => ValviRelDotCom.BuildTemplateAttachmentDownloadLink(
                orgId,
                templateId,
                templateAttachmentId
            ));
        }

        /// <summary>
        /// The route builder is called with the organisation id even when that id is null.
        /// </summary>
        private Task<bool> _LoginAndOpenLocalWebServerUrlWithOrganisationId(Func<int?, string> fnBuildOrganisationRoute)
        {
            return _LoginAndOpenLocalWebServerUrlWithOrganisationIdWithHandler(fnBuildOrganisationRoute, _OpenUrl);
        }

        private Task<bool> _LoginAndOpenLocalWebServerUrl(string relativeWebServerUrl)
        {
            return _LoginAndOpenLocalWebServerUrlWithHandler(relativeWebServerUrl, _OpenUrl);
        }

        private async Task<bool> _LoginAndOpenLocalWebServerUrlWithOrganisationIdWithHandler(Func<int?, string> fnBuildOrganisationRoute, Func<string, bool> fnLaunchUrl)
        {
            // The organisation is read at call time, not cached, so each open uses the current
            // organisation.
            var valviRelId = _identityProvider.GetOrganisation().ValviRelId;
            var organisationRoute = fnBuildOrganisationRoute(valviRelId);
            return await _LoginAndOpenLocalWebServerUrlWithHandler(organisationRoute, fnLaunchUrl);
        }

        private string _GetUrlWithSetOrgId(Func<int, string> fnGetRelativePathWithOrgId, string testOverrideUrl = null)
        {
            var organisation = _identityProvider.GetOrganisation();
            if (organisation.ValviRelId is null)
            {
                return null;
            }

            // Base and route are concatenated with no separator inserted: a base without a
            // trailing slash plus a route starting with one gives a single slash.
            var absolutePathWithOrgId = $"{testOverrideUrl ?? _apiConstants.WebServerUrl}{fnGetRelativePathWithOrgId(organisation.ValviRelId.Value)}";
            return absolutePathWithOrgId;
        }
        
        private async Task<bool> _PerformWithSetOrgId(Func<int, string> withOrgId)
        {
            var valviRelOrganisationId = _identityProvider.GetOrganisation().ValviRelId;
            // && short-circuits, so a null id returns false without requesting a login.
            return valviRelOrganisationId.HasValue && await _LoginAndOpenLocalWebServerUrl(withOrgId(valviRelOrganisationId.Value));
        }

        /// <summary>
        /// Requests a fresh login token on every open; the built URL carries the user id, the token
        /// and the target route.
        /// </summary>
        private async Task<bool> _LoginAndOpenLocalWebServerUrlWithHandler(string relativeWebServerUrl, Func<string, bool> fnLaunchUrl)
        {
            var loginRequest = await ApiClientResponseHandler.RequestWebLoginWithResponse(_apiClient);
            if (loginRequest.Success is false)
            {
                return false;
            }
            
            var loginRequestResponse = loginRequest.Result;
            var loginAndLaunchUrl = ValviRelDotCom.BuildLoginWithPasswordless(
                _apiConstants.WebServerUrl,
                loginRequestResponse.UserId,
                loginRequestResponse.WebLoginToken,
                relativeWebServerUrl);
            return fnLaunchUrl(loginAndLaunchUrl);
        }

        private bool _HasLocalSystemConnection()
        {
            // GetOrganisation returns a wrapped result; a null Result or a null flag counts as no
            // connection.
            return _clinicalSystemProvider.GetOrganisation().Result?.HasLocalSystemConnection == true;
        }

        private bool _IsLikelyGpPractice()
        {
            // A null Result passes a null national code to the helper.
            return NationalCodeHelper.IsLikelyGpPracticeFromNationalCode(_clinicalSystemProvider.GetOrganisation().Result?.NationalCode);
        }

        /// <summary>
        /// The opener's result becomes the final value of every public Open method that reaches
        /// this point.
        /// </summary>
        private bool _OpenUrl(string url)
        {
            return _uriOpenerService.Open(url);
        }
    }
}
