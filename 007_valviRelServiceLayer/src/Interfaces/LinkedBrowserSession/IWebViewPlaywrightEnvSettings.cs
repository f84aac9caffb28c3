/*
 * Declares read-only settings for running web views under Playwright: an enabled flag, username,
 * password, base URI, extra startup arguments and two optional numbers.
 */
namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWebViewPlaywrightEnvSettings
    {
        bool Enabled { get; }

        string Username { get; }

        string Password { get; }

        string BaseUri { get; }

        string AdditionalStartupArgs { get; }

        int? ValvirelPrNumber { get; }

        int? AltatecCdb { get; }
    }
}
