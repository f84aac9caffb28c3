/*
 * Opens URLs and local files in a browser chosen from what the browser helper reports. For URLs it
 * first tries the default browser if it supports video consultations, then the top-ranked
 * installed browser that does. Only when neither starts does it hand the bare URL to the shell.
 * For files it prefers Chrome when Chrome is listed as installed, otherwise the shell opens the
 * path. Every launch goes through ISystemCalls start methods with a context string for logging.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;

namespace valviRel.ServiceLayer.Services
{
    public static class DefaultBrowserExtensions
    {
        public static bool OpenUrlPreferModernBrowser(this ISystemCalls systemCalls,IDefaultBrowserHelper defaultBrowserHelper, string url, 
            [CallerMemberName] string context = null)
        {
            // The context is filled by CallerMemberName, so a call from a method named
            // OnLinkClicked yields "Launch Hyperlink Url from OnLinkClicked".
            var startContext = $"Launch Hyperlink Url from {context}";
            
            var startProcessInfoResult = _OpenInBrowserWithWebRTCEnabledOnly(systemCalls, defaultBrowserHelper, url, startContext);

            // A null result means no browser supporting video consultations was found, and a false
            // StartSuccess means the launch failed; both cases fall through to the shell launch.
            if (startProcessInfoResult?.StartSuccess ?? false)
            {
                return true;
            }

            // Passing the URL as the file path lets Windows pick whatever handler is registered
            // for it.
            return systemCalls.StartProcessInfoResultSafe(
                $"{startContext}: Windows Url launch",
                filePath: url).StartSuccess;
        }
        
        public static void ViewFileInBrowserPrioritiseChrome(this ISystemCalls systemCalls, string filePath,
            IDefaultBrowserHelper defaultBrowserHelper, string logContext)
        {
            var chromeWebBrowser =
                defaultBrowserHelper
                    .GetInstalledBrowsers()
                    .FirstOrDefault(x => x == KnownBrowsers.Chrome);

            // Quoting keeps a path containing spaces together as a single argument to Chrome.
            var quotedPath = $"\"{filePath}\"";
            if (chromeWebBrowser != null)
            {
                systemCalls.StartProcessSafe(
                    logContext,
                    filePath: chromeWebBrowser.ExecutableName,
                    arguments: quotedPath);
            }
            else
            {
                systemCalls.StartProcessSafe(
                    logContext,
                    filePath: filePath);                
            }
        }

        private static StartProcessInfoResult? _OpenInBrowserWithWebRTCEnabledOnly(ISystemCalls systemCalls,
            IDefaultBrowserHelper defaultBrowserHelper, string url, string startContext)
        {
            string HandleMicrosoftEdgeLegacy(KnownBrowsers browser) 
            {
                if (browser != KnownBrowsers.EdgeLegacy) 
                {
                    return url;
                }
                
                return $"microsoft-edge:{url}";
            }

            var defaultBrowser = defaultBrowserHelper.GetDefaultBrowser();

            if (defaultBrowser?.SupportsVideoConsultations == true)
            {
                return systemCalls.StartProcessInfoResultSafe(
                    $"{startContext}: with default browser",
                    filePath: defaultBrowser.ExecutableName,
                    arguments: HandleMicrosoftEdgeLegacy(defaultBrowser));
            }

            // Candidates are the installed browsers with video consultation support, ordered by
            // Priority; the first after ordering is used.
            var priorityAlternative = defaultBrowserHelper
                .GetInstalledBrowsers()
                .Where(x => x.SupportsVideoConsultations)
                .OrderBySafe(x => x.Priority)
                .FirstOrDefault();

            // Returns null when no installed browser supports video consultations, which the
            // caller treats the same as a failed launch.
            return priorityAlternative != null ? systemCalls.StartProcessInfoResultSafe(
                    $"{startContext}: with Highest Priority alternative",
                    filePath: priorityAlternative.ExecutableName,
                    arguments: HandleMicrosoftEdgeLegacy(priorityAlternative)) : null;
        }
    }
}
