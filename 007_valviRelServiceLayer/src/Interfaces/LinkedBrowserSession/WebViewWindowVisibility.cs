/*
 * Names three visibility states for a web view window, keeping hidden-but-active apart from not
 * visible.
 */
namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public enum WebViewWindowVisibility
    {
        Visible,
        ActiveHidden,
        NotVisible
    }
}
