/*
 * Declares a single call that clears WebView2 user profile files.
 */
namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWebviewClearCachedDataProvider
    {
        void ClearWebView2UserProfileFiles();
    }
}
