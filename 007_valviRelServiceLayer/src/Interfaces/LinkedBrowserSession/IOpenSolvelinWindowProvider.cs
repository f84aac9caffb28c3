using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IOpenSolvelinWindowProvider : ISubjectProvider<ExternalEmailRequest>
    {
    }
}
