/*
 * Declares a provider of the WebView2 startup arguments as a single string.
 */
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWebView2StartupArgsProvider
    {
        string GetArguments();
    }
}
