using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>Carries the web page's requests to open the clinician email window.</summary>
    public class OpenSolvelinWindowProvider : SubjectProvider<ExternalEmailRequest>, IOpenSolvelinWindowProvider
    {
    }
}
