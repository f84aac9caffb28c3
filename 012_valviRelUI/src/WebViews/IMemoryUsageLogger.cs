/*
 * Contract for tracking the memory use of webview instances. Instances are registered and
 * unregistered, and the logger itself is disposable.
 */
using System;

namespace valviRel.UI.Webviews
{
    public interface IMemoryUsageLogger : IDisposable
    {
        void Register(WebviewInstanceInformation webviewInstanceInformation);
        void Unregister(WebviewInstanceInformation webviewInstanceInformation);
    }
}
