/*
 * Read-only Playwright run settings for the unified inbox: an enabled flag, credentials, base URI,
 * startup arguments and two optional integers.
 */
namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IUnifiedInboxPlaywrightEnvSettings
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
