/*
 * Builds addresses for a workspace-scoped webview page and decides which navigations stay inside
 * the webview. The URI function is called with the current organisation's id on each use, so the
 * base follows the identity provider rather than a value captured at construction. The query
 * builder is applied only to InitialUrl.
 */
using System;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.Webview;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class WebViewUrlProvider : IWebviewUrlProvider
    {
        private QueryBuilder _builder;
        private IIdentityProvider _identityProvider;
        private Func<int?, Uri> _createUri;
        private Func<string, bool> _allowUrlChange;

        public WebViewUrlProvider(
            QueryBuilder builder,
            IIdentityProvider identityProvider,
            Func<int?, Uri> createUri,
            Func<string, bool> allowUrlChange = null)
        {
            _builder = builder;
            _identityProvider = identityProvider;
            _createUri = createUri;
            _allowUrlChange = allowUrlChange;
        }

        public Uri InitialUrl => _builder.BuildWithUrl(_createUri(_identityProvider.GetOrganisation().ValviRelId).AbsoluteUri ?? "");

        public Uri ConstructUrlWithPath(string value)
        {
            return new Uri(_createUri(_identityProvider.GetOrganisation().ValviRelId).AbsoluteUri + value);
        }

        public bool IsUrlChangeAllowed(string nextUrl)
        {
            // Allow mailto links to be routed out externally
            if (nextUrl.StartsWith("mailto:"))
            {
                return true;
            }

            // Any link other than mailto or https is refused before the optional extra predicate
            // is consulted.
            if (!nextUrl.StartsWith("https://"))
            {
                return false;
            }

            if (_allowUrlChange != null && _allowUrlChange(nextUrl))
            {
                return true;
            }
            
            var workspaceId = _identityProvider.GetOrganisation().ValviRelId;
            var builtUrl = _createUri(workspaceId);
            return workspaceId.HasValue && // No internal links if user is not part of an organisation
                   nextUrl.StartsWith(builtUrl.AbsoluteUri.TrimEnd('/'));
        }
    }
}
