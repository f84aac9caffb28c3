namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IComposeWindowVisibilityService : ILatestValueProvider<WebViewWindowVisibility>
    {
    }
}
