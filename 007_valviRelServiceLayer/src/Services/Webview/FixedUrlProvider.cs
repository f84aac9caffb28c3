/*
 * Serves one fixed address to a webview: the given URI is the start page, query and path requests
 * only log an error and return that same URI, and navigation is allowed only to it.
 */
using System;
using System.Collections.Generic;
using valviRel.ServiceLayer.Interfaces.Webview;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class FixedUrlProvider : IWebviewUrlProvider
    {
        public FixedUrlProvider(Uri url)
        {
            InitialUrl = url;
        }

        public Uri InitialUrl { get; }

        public Uri ConstructUrlWithQueryParam(params KeyValuePair<string, string>[] queries)
        {
            Log.Error("Unexpected use of {method} in {class}", nameof(ConstructUrlWithQueryParam), nameof(FixedUrlProvider));
            return InitialUrl;
        }

        public Uri ConstructUrlWithPath(string path)
        {
            Log.Error("Unexpected use of {method} in {class}", nameof(ConstructUrlWithPath), nameof(FixedUrlProvider));
            return InitialUrl;
        }

        public bool IsUrlChangeAllowed(string nextUrl)
        {
            // Exact string match on the absolute form, so any extra query, fragment or path is
            // refused.
            return InitialUrl.AbsoluteUri == nextUrl;
        }
    }
}
