/*
 * Builds a unified inbox webview URL provider, optionally aimed at one conversation id or a fixed
 * relative path.
 */
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;

namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IUnifiedInboxUrlProviderFactory
    {
        IWebviewUrlProvider GetUnifiedInboxUrlProvider(string conversationId = null, UnifiedInboxRelativePath? path = null);
    }
}
