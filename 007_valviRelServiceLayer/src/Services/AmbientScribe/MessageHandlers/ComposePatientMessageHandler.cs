/*
 * Handles a scribe request to open the unified compose window with a patient message already
 * filled in. The request is validated first. On failure, the handler logs a warning and returns a
 * failed response that carries the reason. Otherwise it launches the window, passes the message
 * text to the compose content service, records an analytics event keyed by consultation id, and
 * returns a completed response. Nothing is awaited, so the result is wrapped with Task.FromResult.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Outbound;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions.Analytics;
using Serilog;
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    public class ComposePatientMessageHandler : ScribeMessageHandlerBase<ComposePatientMessageRequest, ComposePatientMessageResponse>, IComposePatientMessageHandler
    {
        private IComposeContentService _composeContentService;
        private IWindowLauncherService _windowLauncherService;

        public ComposePatientMessageHandler(IComposeContentService composeContentService, IWindowLauncherService windowLauncherService)
        {
            _composeContentService = composeContentService;
            _windowLauncherService = windowLauncherService;
        }

        protected override Task<ComposePatientMessageResponse> HandleMessageCore(ComposePatientMessageRequest request)
        {
            // Holds the validation failure. Each later failing check overwrites it, so when both
            // ConsultationId and Message are blank only the Message error is reported.
            string errorMessage = null;

            if (StringExtensions.IsNullEmptyOrWhiteSpace(request.ConsultationId))
            {
                errorMessage = "Missing value for 'ConsultationId'";
            }

            if (StringExtensions.IsNullEmptyOrWhiteSpace(request.Message))
            {
                errorMessage = "Missing value for 'Message'";
            }

            ComposePatientMessageResponse response = null;

            if (errorMessage != null)
            {
                Log.Warning("[Scribe][ComposePatientMessage] " + errorMessage);
                // The failed response echoes the request's RequestId so the caller can match the
                // reply to its request.
                response = new ComposePatientMessageResponse(request.RequestId, AmbientScribeStatus.failed, errorMessage);
            }
            else
            {
                // The window is launched before its content is set. A request that fails
                // validation never opens the window.
                _windowLauncherService.LaunchUnifiedCompose();
                _composeContentService.SetMessageContent(request.Message);

                DesktopAnalytics.Tracker.UnifiedCompose().TrackOpenFromScribeRequest(request.ConsultationId);

                response = new ComposePatientMessageResponse(request.RequestId, AmbientScribeStatus.completed);
            }

            return Task.FromResult(response);
        }
    }
}
