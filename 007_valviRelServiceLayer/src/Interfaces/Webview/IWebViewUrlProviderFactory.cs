/*
 * Declares one URL provider per web view kind. Scribe settings takes a tab name and directory
 * takes an EmailContact, while the others take no arguments.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebViewUrlProviderFactory
    {
        IWebviewUrlProvider GetUnifiedInboxUrlProvider();
        IWebviewUrlProvider GetUnifiedComposeUrlProvider();
        IWebviewUrlProvider GetHcpComposeUrlProvider();
        IWebviewUrlProvider GetDictationUrlProvider();
        IWebviewUrlProvider GetAmbientScribeUrlProvider();
        IWebviewUrlProvider GetScribeSettingsUrlProvider(string tab);
        IWebviewUrlProvider GetDirectoryUrlProvider(EmailContact contact);
    }
}
