using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    /// <summary>
    /// WebView2's browser arguments: the test run's extra arguments while the inbox Playwright
    /// tests are on, none otherwise.
    /// </summary>
    public class WebView2StartupArgsProvider : IWebView2StartupArgsProvider
    {
        private readonly IWebViewPlaywrightEnvSettings _playwrightSettings;

        public WebView2StartupArgsProvider(IWebViewPlaywrightEnvSettings playwrightSettings)
        {
            _playwrightSettings = playwrightSettings;
        }

        public string GetArguments() => _playwrightSettings.Enabled ? _playwrightSettings.AdditionalStartupArgs ?? string.Empty : string.Empty;
    }
}
