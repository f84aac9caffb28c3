using System.IO;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    /// <summary>
    /// The web views are created with no user data folder, so WebView2 keeps its profile in
    /// "&lt;program name&gt;.WebView2" beside the program: deleting it drops cookies and caches.
    /// </summary>
    public class WebviewClearCachedDataProvider : IWebviewClearCachedDataProvider
    {
        private readonly ISystemCalls _systemCalls;

        public WebviewClearCachedDataProvider(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        public void ClearWebView2UserProfileFiles()
        {
            var exeName = Path.GetFileName(_systemCalls.GetCurrentProcessFilePath());
            var profileDirectory = _systemCalls.GetFullPathRelativeToExecuting(exeName + ".WebView2");
            if (_systemCalls.DirectoryExists(profileDirectory))
                _systemCalls.DirectoryDelete(profileDirectory, recursive: true);
        }
    }
}
