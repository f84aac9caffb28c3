/*
 * Creates a UnifiedInboxUrlProvider whose base URL and query come from Playwright environment
 * settings, app settings and API constants. Settings are resolved afresh on every call. A query is
 * then built from the optional conversation, the PR number and the desktop version, and handed to
 * the provider with the identity provider and optional path.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;

namespace valviRel.ServiceLayer.Services.Webview;

public class UnifiedInboxUrlProviderFactory : IUnifiedInboxUrlProviderFactory
{
    private readonly ISettingsService _settingsService;
    private readonly IIdentityProvider _identityProvider;
    private readonly IApiConstants _apiConstants;
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IUnifiedInboxPlaywrightEnvSettings _playwrightEnvSettings;

    public UnifiedInboxUrlProviderFactory(
        ISettingsService settingsService,
        IIdentityProvider identityProvider,
        IApiConstants apiConstants,
        IApplicationContextProvider applicationContextProvider,
        IUnifiedInboxPlaywrightEnvSettings playwrightEnvSettings
    )
    {
        _settingsService = settingsService;
        _identityProvider = identityProvider;
        _apiConstants = apiConstants;
        _applicationContextProvider = applicationContextProvider;
        _playwrightEnvSettings = playwrightEnvSettings;
    }

    public IWebviewUrlProvider GetUnifiedInboxUrlProvider(
        string conversationId = null,
        UnifiedInboxRelativePath? path = null
    )
    {
        var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();

        var query = _BuildQuery(conversationId, valvirelPrNumber);

        return new UnifiedInboxUrlProvider(authority, query, _identityProvider, path);
    }

    /// <summary>
    /// Playwright values, when enabled, take precedence over app settings, and each one falls back
    /// on its own through ??=. For example, enabled with BaseUri null and PR 12 gives the app
    /// settings URL with PR "12". The chosen URL is used only if CanSetWebviewUrl is true, it has
    /// content and it parses; otherwise WebServerUrl is used.
    /// </summary>
    private (Uri authority, string valvirelPrNumber) _GetUrlPropertiesFromSettings()
    {
        var appSettings = _settingsService.GetAppSettings();
        string unifiedInboxUrlString = null;
        int? valvirelPrNumber = null;
        if (_playwrightEnvSettings.Enabled)
        {
            unifiedInboxUrlString = _playwrightEnvSettings.BaseUri;
            valvirelPrNumber = _playwrightEnvSettings.ValvirelPrNumber;
        }

        unifiedInboxUrlString ??= appSettings.WebViewBaseUrl;
        valvirelPrNumber ??= appSettings.ValvirelPrNumber;

        var defaultWebviewUrl = _apiConstants.WebServerUrl.TryParseUri();
        var uri = !_apiConstants.CanSetWebviewUrl || !unifiedInboxUrlString.HasContent()
            ? defaultWebviewUrl
            : unifiedInboxUrlString.TryParseUri() ?? defaultWebviewUrl;

        return (uri, valvirelPrNumber.HasValue ? valvirelPrNumber.ToString() : null);
    }

    /// <summary>
    /// A conversation id adds both conversationId and source=native. The PR number is added only
    /// when the webview URL may be set and the number has a value. desktopVersion is added on every
    /// call.
    /// </summary>
    private QueryBuilder _BuildQuery(string conversationId, string valvirelPrNumber)
    {
        var query = QueryBuilder.Empty();
        if (conversationId != null)
        {
            query.Add("conversationId", conversationId);
            query.Add("source", "native");
        }

        query = _apiConstants.CanSetWebviewUrl
            ? query.AddIfHasValue("ValvirelPrNumber", valvirelPrNumber)
            : query;

        var applicationVersion = _applicationContextProvider.GetContext().ApplicationVersion.ToString();
        query.Add("desktopVersion", applicationVersion);

        return query;
    }
}
