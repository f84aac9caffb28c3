/*
 * String names for the webview URL query parameters and the desktop version key. As const fields,
 * they are inlined into the code that references them.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity
{
    public static class WebViewUrlConstants
    {
        public const string DesktopVersion = "desktopVersion";
        public const string ValvirelEnvQueryParam = "valvirel-env";
        public const string ValvirelWorkspaceIdQueryParam = "valvirel-workspace-id";
        public const string ContactIdQueryParam = "contact-id";
    }
}
