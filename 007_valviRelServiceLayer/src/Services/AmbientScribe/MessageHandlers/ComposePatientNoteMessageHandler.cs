/*
 * Handles a scribe request to open the unified compose window filled with note content and a
 * document display name. Three required fields are checked in turn. If any is blank, the handler
 * logs a warning and returns a failed response. Otherwise it launches the window, gives the
 * compose content service the note text and display name, tracks an analytics event against the
 * consultation id, and returns a completed response. The work is synchronous and is returned
 * through Task.FromResult.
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
    public class ComposePatientNoteMessageHandler : ScribeMessageHandlerBase<ComposePatientNoteRequest, ComposePatientNoteResponse>, IComposePatientNoteMessageHandler
    {
        private IComposeContentService _composeContentService;
        private IWindowLauncherService _windowLauncherService;
        
        public ComposePatientNoteMessageHandler(IComposeContentService composeContentService, IWindowLauncherService windowLauncherService)
        {
            _composeContentService = composeContentService;
            _windowLauncherService = windowLauncherService;
        }

        protected override Task<ComposePatientNoteResponse> HandleMessageCore(ComposePatientNoteRequest request)
        {
            // The checks run in the order ConsultationId, Content, DocumentDisplayName, and each
            // one overwrites this value. Only the last missing field is named: with all three
            // blank, the message cites DocumentDisplayName.
            string errorMessage = null;

            if (StringExtensions.IsNullEmptyOrWhiteSpace(request.ConsultationId))
            {
                errorMessage = "Missing value for 'ConsultationId'";
            }

            if (StringExtensions.IsNullEmptyOrWhiteSpace(request.Content))
            {
                errorMessage = "Missing value for 'Content'";
            }

            if (StringExtensions.IsNullEmptyOrWhiteSpace(request.DocumentDisplayName))
            {
                errorMessage = "Missing value for 'DocumentDisplayName'";
            }

            ComposePatientNoteResponse response = null;

            if (errorMessage != null)
            {
                Log.Warning("[Scribe][ComposePatientNote] " + errorMessage);
                response = new ComposePatientNoteResponse(request.RequestId, AmbientScribeStatus.failed, errorMessage);
            }
            else
            {
                // Launching comes before SetNoteContent. Nothing reaches the compose service
                // unless all three fields are present.
                _windowLauncherService.LaunchUnifiedCompose();
                _composeContentService.SetNoteContent(request.Content, request.DocumentDisplayName);

                DesktopAnalytics.Tracker.UnifiedCompose().TrackOpenFromScribeRequest(request.ConsultationId);
                
                response = new ComposePatientNoteResponse(request.RequestId, AmbientScribeStatus.completed);
            }

            return Task.FromResult(response);
        }
    }
}
