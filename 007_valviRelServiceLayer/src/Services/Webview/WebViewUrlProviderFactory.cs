/*
 * Creates WebViewUrlProvider instances for each embedded page. Each method reads the base
 * authority and optional PR number from settings. It builds a query carrying the desktop version
 * and PR number, plus environment and workspace id for the tandemhealth.ai pages. It also passes a
 * function that turns the current workspace id into the page URI. The scribe, scribe-settings and
 * dictation providers also get a predicate admitting tandemhealth.ai hosts and the sign-in
 * endpoint on the web server.
 */
using valviRel.ServiceLayer.Entities;
using System;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Interfaces.Webview;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.Webview
{
    public class WebViewUrlProviderFactory : IWebViewUrlProviderFactory
    {
        private ISettingsService _settingsService;
        private IIdentityProvider _identityProvider;
        private IApiConstants _apiConstants;
        private IApplicationContextProvider _applicationContextProvider;
        private IWebViewPlaywrightEnvSettings _playwrightEnvSettings;
        /// <summary>
        /// Appended to IApiConstants.WebServerUrl so that the tandem-hosted pages may navigate into
        /// the sign-in flow.
        /// </summary>
        private const string _loginUrl = "/api/account/identity/connect/authorize";

        public WebViewUrlProviderFactory(
            ISettingsService settingsService,
            IIdentityProvider identityProvider,
            IApiConstants apiConstants,
            IApplicationContextProvider applicationContextProvider,
            IWebViewPlaywrightEnvSettings playwrightEnvSettings)
        {
            _settingsService = settingsService;
            _identityProvider = identityProvider;
            _apiConstants = apiConstants;
            _applicationContextProvider = applicationContextProvider;
            _playwrightEnvSettings = playwrightEnvSettings;
        }

        public IWebviewUrlProvider GetUnifiedInboxUrlProvider()
        {
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            return new WebViewUrlProvider(
                _BuildQuery(null, valvirelPrNumber),
                _identityProvider,
                (workspaceId) => new Uri($"{authority.GetLeftPart(UriPartial.Authority)}/inbox/w/{workspaceId}/"));
        }

        public IWebviewUrlProvider GetUnifiedComposeUrlProvider()
        {
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            return new WebViewUrlProvider(
                _BuildQuery(null, valvirelPrNumber),
                _identityProvider,
                (workspaceId) =>
                    new Uri($"{authority.GetLeftPart(UriPartial.Authority)}/w/{workspaceId}/compose"));
        }

        public IWebviewUrlProvider GetHcpComposeUrlProvider()
        {
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            return new WebViewUrlProvider(
                _BuildQuery(null, valvirelPrNumber),
                _identityProvider,
                (workspaceId) =>
                    new Uri($"{authority.GetLeftPart(UriPartial.Authority)}/w/{workspaceId}/compose/hcp-compose"));
        }

        public IWebviewUrlProvider GetAmbientScribeUrlProvider()
        {
            // In local testing mode the page comes from localhost:7999 without a workspace path,
            // and the predicate admits every https link.
            var shouldUseLocalDictationUrl = _settingsService.GetAppSettings().TandemLocalTestingMode;
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            var baseUrl = shouldUseLocalDictationUrl ? $"https://localhost:7999" : authority.GetLeftPart(UriPartial.Authority) ?? "";
            var query = _QueryBuilderForTandem(valvirelPrNumber);

            var valvirelLoginUrl = _apiConstants.WebServerUrl + _loginUrl;
            // The predicate only adds to the base checks: WebViewUrlProvider still allows mailto
            // and refuses non-https links before it runs.
            return new WebViewUrlProvider(
                query,
                _identityProvider,
                (workspaceId) =>
                    shouldUseLocalDictationUrl ? new Uri(baseUrl) : _CreateWorkspaceUri(baseUrl, workspaceId, "/scribe/"),
                (url) => shouldUseLocalDictationUrl || _isTandem(url) || url.StartsWith(valvirelLoginUrl));
        }

        public IWebviewUrlProvider GetScribeSettingsUrlProvider(string tab)
        {
            // The authority is a fixed literal here, not the settings value, so only the PR number
            // is taken from settings.
            var authority = "https://app.tandemhealth.ai".TryParseUri();
            if (authority == null)
            {
                Log.Error("Tandem URL constant is not set. Cannot create Dictation URL provider.");
                throw new InvalidOperationException("Tandem URL is not set in API constants.");
            }
            var baseUrl = authority.GetLeftPart(UriPartial.Authority) ?? "";
            var loginUrl = _apiConstants.WebServerUrl + _loginUrl;

            var (_, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            // The tab reaches the page only as a query parameter on InitialUrl, since
            // ConstructUrlWithPath does not use the builder.
            var query = _QueryBuilderForTandem(valvirelPrNumber).Add("tab", tab);
            return new WebViewUrlProvider(
                query,
                _identityProvider,
                (workspaceId) => new Uri(baseUrl + "/settings"),
                (url) => _isTandem(url) || url.StartsWith(loginUrl));
        }

        /// <summary>
        /// Without a workspace id the page falls back to the join-organisation address through
        /// _CreateWorkspaceUri.
        /// </summary>
        public IWebviewUrlProvider GetDictationUrlProvider()
        {
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            var baseUrl = authority.GetLeftPart(UriPartial.Authority) ?? "";
            var loginUrl = _apiConstants.WebServerUrl + _loginUrl;

            return new WebViewUrlProvider(
                _QueryBuilderForTandem(valvirelPrNumber),
                _identityProvider,
                (workspaceId) => _CreateWorkspaceUri(baseUrl, workspaceId, "/dictaphone/"),
                (url) => _isTandem(url) || url.StartsWith(loginUrl));
        }

        public IWebviewUrlProvider GetTemplateSettingsUrlProvider()
        {
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            return new WebViewUrlProvider(
                _BuildQuery(null, valvirelPrNumber),
                _identityProvider,
                (workspaceId) =>
                    new Uri($"{authority.GetLeftPart(UriPartial.Authority)}/w/{workspaceId}/settings/templates"));
        }

        public IWebviewUrlProvider GetDirectoryUrlProvider(EmailContact contact)
        {
            // A null contact or contact id leaves the contact-id parameter out.
            var contactId = contact?.ExternalEmailContactId;
            var (authority, valvirelPrNumber) = _GetUrlPropertiesFromSettings();
            return new WebViewUrlProvider(
                _BuildQuery(contactId, valvirelPrNumber),
                _identityProvider,
                (workspaceId) =>
                    new Uri($"{authority.GetLeftPart(UriPartial.Authority)}/w/{workspaceId}/directory-desktop"));
        }
        
        /// <summary>
        /// Matches on the last two host labels, so tandemhealth.ai and subdomains such as
        /// app.tandemhealth.ai pass, while tandemhealth.ai.example.com does not. new Uri throws
        /// UriFormatException for a string that is not an absolute URI.
        /// </summary>
        private static bool _isTandem(string url)
        {
            var hostParts = new Uri(url).Host.Split('.');
            return hostParts.Length >= 2 && hostParts[hostParts.Length - 2] == "tandemhealth" && hostParts[hostParts.Length - 1] == "ai";
        }

        /// <summary>
        /// When Playwright settings are enabled they take precedence, and each value falls back on
        /// its own to app settings when it is null.
        /// </summary>
        private (Uri webviewUrl, string valvirelPrNumber) _GetUrlPropertiesFromSettings()
        {
            var appSettings = _settingsService.GetAppSettings();
            string webviewUrlSetting = null;
            int? valvirelPrNumber = null;

            if (_playwrightEnvSettings.Enabled)
            {
                webviewUrlSetting = _playwrightEnvSettings.BaseUri;
                valvirelPrNumber = _playwrightEnvSettings.ValvirelPrNumber;
            }

            if (webviewUrlSetting == null)
            {
                webviewUrlSetting = appSettings.WebViewBaseUrl;
            }

            if (valvirelPrNumber == null)
            { 
                valvirelPrNumber = appSettings.ValvirelPrNumber;
            }

            var defaultUri = _apiConstants.WebServerUrl.TryParseUri();

            // The configured URL is used only when CanSetWebviewUrl is set, the setting has
            // content and it parses; otherwise the web server URL is used. E.g. CanSetWebviewUrl
            // false with WebViewBaseUrl set still yields the server URL. The PR number becomes its
            // decimal string, or null.
            return ((_apiConstants.CanSetWebviewUrl && webviewUrlSetting.HasContent() ? webviewUrlSetting.TryParseUri() : defaultUri) ?? defaultUri, valvirelPrNumber.HasValue? valvirelPrNumber.ToString() : null);
        }

        private QueryBuilder _QueryBuilderForTandem(string valvirelPrNumber)
        {
            var environment = _apiConstants.SentryEnvironment;

            var query = _BuildQuery(null, valvirelPrNumber);
            // Outside production the environment name is sent, e.g. "staging" adds
            // valvirel-env=staging.
            if (environment != "production")
            {
                query.Add("valvirel-env", environment);
            }

            // The workspace id is read once, when the provider is built, so unlike the URI
            // function it does not follow later organisation changes; a null id adds nothing.
            query = query.AddIfHasValue("valvirel-workspace-id", _identityProvider.GetOrganisation().ValviRelId?.ToString());

            return query;
        }

        private QueryBuilder _BuildQuery(string contactId, string valvirelPrNumber)
        {
            var query = QueryBuilder.Empty();
            // The PR number is sent only when the webview URL may be overridden, the same
            // condition that guards the configured URL in _GetUrlPropertiesFromSettings.
            query = _apiConstants.CanSetWebviewUrl ? query.AddIfHasValue("ValvirelPrNumber", valvirelPrNumber) : query;

            var appVersion = _applicationContextProvider.GetContext().ApplicationVersion?.ToString();
            if (appVersion != null)
            {
                query.Add("desktopVersion", appVersion);
            }

            if (contactId != null)
            {
                query.Add("contact-id", contactId);
            }

            return query;
        }

        /// <summary>
        /// Workspace 5 with path "/scribe/" gives {baseUrl}/w/5/scribe/; no workspace gives
        /// {baseUrl}/join-organisation/ whatever the path.
        /// </summary>
        private Uri _CreateWorkspaceUri(string baseUrl, int? workspaceId, string path)
        {
            if (!workspaceId.HasValue)
            {
                return new Uri($"{baseUrl}/join-organisation/");
            }

            return new Uri($"{baseUrl}/w/{workspaceId}{path}");
        }
    }
}
