using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>Whether the compose window is shown; it starts closed.</summary>
    public class ComposeWindowVisibilityService : LatestValueProvider<WebViewWindowVisibility>, IComposeWindowVisibilityService
    {
        public ComposeWindowVisibilityService() : base(WebViewWindowVisibility.NotVisible) { }
    }
}
