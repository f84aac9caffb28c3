using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>Carries hub invocations the web page listens for, from the SignalR proxy to its subscription.</summary>
    public class WebViewSignalRProxyMessageProvider : SubjectProvider<SignalRInvocationsResponse>, IWebViewSignalRProxyMessageProvider
    {
    }
}
