/*
 * Declares a web view's initial URL, building URLs from a path, and a check on whether a URL
 * change is allowed.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces.Webview
{
    public interface IWebviewUrlProvider
    {
        Uri InitialUrl { get; }

        Uri ConstructUrlWithPath(string path);

        bool IsUrlChangeAllowed(string nextUrl);
    }
}
