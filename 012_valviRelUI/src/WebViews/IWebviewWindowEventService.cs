/*
 * Contract for registering webview window lifecycle event handling.
 */
namespace valviRel.UI.Webviews
{
    public interface IWebviewWindowEventService
    {
        void RegisterWindowLifecycleEvents();
    }
}
