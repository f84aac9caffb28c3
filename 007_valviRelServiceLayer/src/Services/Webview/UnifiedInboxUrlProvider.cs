/*
 * Builds URLs for one workspace of the unified inbox from the authority's scheme, host and port
 * plus /inbox/w/{workspace id}/. The workspace id is read from the identity provider on each call,
 * so a change of organisation is picked up. The class also decides which navigations stay inside
 * that workspace.
 */
using System;
using System.Collections.Generic;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;

namespace valviRel.ServiceLayer.Services.Webview;

public class UnifiedInboxUrlProvider : IWebviewUrlProvider
{
    private readonly Uri _authority;
    private readonly IIdentityProvider _identityProvider;
    private readonly QueryBuilder _queryBuilder;
    private readonly string _path;

    public UnifiedInboxUrlProvider(
        Uri authority,
        QueryBuilder queryBuilder,
        IIdentityProvider identityProvider,
        UnifiedInboxRelativePath? path = null
    )
    {
        _authority = authority;
        _identityProvider = identityProvider;
        _queryBuilder = queryBuilder;
        // A missing path becomes an empty string, so InitialUrl is then just the workspace root
        // with the query.
        _path = (path.HasValue ? path.Value.GetDescription() : null) ?? "";
    }

    public Uri InitialUrl => _queryBuilder.BuildWithUrl($"{_CreateUri(_identityProvider.GetOrganisation().ValviRelId).AbsoluteUri}{_path}");

    public Uri ConstructUrlWithQueryParam(params KeyValuePair<string, string>[] queryParams)
    {
        var nextQueryBuilder = _queryBuilder;
        foreach (var param in queryParams)
        {
            nextQueryBuilder = nextQueryBuilder.Set(param.Key, param.Value);
        }

        var uri = nextQueryBuilder.BuildWithUri(_CreateUri(_identityProvider.GetOrganisation().ValviRelId));

        return uri;
    }

    public Uri ConstructUrlWithPath(string value) =>
        new Uri($"{_CreateUri(_identityProvider.GetOrganisation().ValviRelId).AbsoluteUri}{value}");
    
    public bool IsUrlChangeAllowed(string nextUrl)
    {
        var isSecure = nextUrl.StartsWith("https://");
        if (!isSecure)
        {
            return false;
        }

        var workspaceId = _identityProvider.GetOrganisation().ValviRelId;
        var workspaceUri = _CreateUri(workspaceId);
        var isOnApplicationUrl = nextUrl.StartsWith(workspaceUri.AbsoluteUri.TrimEnd('/'));
        if (!workspaceId.HasValue || !isOnApplicationUrl)
        {
            return false;
        }

        return true;
    }

    private Uri _CreateUri(int? workspaceId) =>
        new Uri($"{_authority.GetLeftPart(UriPartial.Authority)}/inbox/w/{workspaceId}/");
}
