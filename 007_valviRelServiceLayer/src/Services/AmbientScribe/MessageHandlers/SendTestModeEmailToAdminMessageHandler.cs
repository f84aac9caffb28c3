/*
 * Opens a draft email asking a workspace's admins to grant the current user scribe access. The
 * handler reads the user and organisation from the identity provider and fetches the workspace
 * admins through the API client. It then builds the body with the email generator helper and asks
 * the URI opener for a draft addressed to the admins. Each failing step stops the flow with an
 * error log and a failed response carrying a short reason. Only a draft that opens yields a
 * completed response.
 */
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;
using Serilog;
using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.DTO.Patient;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public sealed class SendTestModeEmailToAdminMessageHandler : ScribeMessageHandlerBase<SendTestModeEmailToAdminRequest, SendTestModeEmailToAdminResponse>, ISendTestModeEmailToAdminMessageHandler
    {
        IIdentityProvider _identityProvider;
        IUriOpenerService _uriOpenerService;
        IApiClient _apiClient;

        public SendTestModeEmailToAdminMessageHandler(
            IIdentityProvider identityProvider,
            IUriOpenerService uriOpenerService,
            IApiClient apiClient)
        {
            _identityProvider = identityProvider;
            _uriOpenerService = uriOpenerService;
            _apiClient = apiClient;
        }
        
        protected override async Task<SendTestModeEmailToAdminResponse> HandleMessageCore(SendTestModeEmailToAdminRequest request)
        {
            var user = _identityProvider.GetUser();
            // A null FullName falls back to "A user", so the body generator receives a name.
            var userFullName = user.FullName ?? "A user";

            var organisation = _identityProvider.GetOrganisation();

            // The organisation's ValviRelId is the workspace id used for the admin lookup. Without
            // it, no API call is made.
            if (!organisation.ValviRelId.HasValue)
            {
                Log.Error("[SendTestModeEmailToAdmin] No workspace ID found for user {UserId}", user.Id);
                return new SendTestModeEmailToAdminResponse(
                    request.RequestId,
                    AmbientScribeStatus.failed,
                    "No workspace found");
            }

            var workspaceId = organisation.ValviRelId.Value;

            var adminResponse = await _apiClient.GetWorkspaceAdminsWithResponse(
                workspaceId);

            // A failed call and a successful call with a null result are treated the same way. An
            // empty list is handled separately below, so the three cases log different messages.
            if (!adminResponse.Success || adminResponse.Result == null)
            {
                Log.Error("[SendTestModeEmailToAdmin] Failed to retrieve admin users for workspace {WorkspaceId}", workspaceId);
                return new SendTestModeEmailToAdminResponse(
                    request.RequestId,
                    AmbientScribeStatus.failed,
                    "Failed to retrieve admin information");
            }

            var adminUsers = adminResponse.Result;

            if (!adminUsers.Any())
            {
                Log.Error("[SendTestModeEmailToAdmin] No admin users found for workspace {WorkspaceId}", workspaceId);
                return new SendTestModeEmailToAdminResponse(
                    request.RequestId,
                    AmbientScribeStatus.failed,
                    "No admin users found for this workspace");
            }

            var emailBody = GenerateAdminApprovalEmail.GetEmailBody(adminUsers, userFullName);

            // Each admin's Email becomes a recipient, in the order the API returned the admins; no
            // admin is filtered out.
            var adminEmails = adminUsers.Select(a => a.Email).ToArray();

            // The two nulls fill the parameters between the recipients and the subject. A false
            // return from OpenDraftEmail is reported as a failed response rather than thrown.
            var success = _uriOpenerService.OpenDraftEmail(
                adminEmails,
                null,
                null,
                "Request for Valvirel Scribe Access",
                emailBody);

            if (!success)
            {
                Log.Error("[SendTestModeEmailToAdmin] Failed to open email draft");
                return new SendTestModeEmailToAdminResponse(
                    request.RequestId,
                    AmbientScribeStatus.failed,
                    "Failed to open email draft");
            }

            return new SendTestModeEmailToAdminResponse(
                request.RequestId,
                AmbientScribeStatus.completed);
        }
    }
}
