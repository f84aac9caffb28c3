using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWebViewSignalRProxyMessageProvider : ISubjectProvider<SignalRInvocationsResponse>
    {
    }
}
