/*
 * Reads the Playwright test settings from environment variables once, in the constructor. An
 * existing instance does not see later changes to the environment.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class WebViewPlaywrightSettings : IWebViewPlaywrightEnvSettings
    {
        public bool Enabled { get; }
        public string Username { get; }
        public string Password { get; }
        public string BaseUri { get; }
        public string AdditionalStartupArgs { get; }
        public int? ValvirelPrNumber { get; }
        public int? AltatecCdb { get; }
    
        public WebViewPlaywrightSettings()
        {
            // Enabled is false when the variable is unset or does not parse as a boolean.
            Enabled = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Enabled").TryParseBool() ?? false;
            // The string settings are null when their variable is unset.
            Username = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Username");
            Password = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Password");
            BaseUri = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_BaseUri");
            AdditionalStartupArgs = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_AdditionalStartupArgs");
            // The null-conditional leaves the number null when the variable is unset. Otherwise
            // the result of TryParseInt is stored, and the same holds for AltatecCdb below.
            ValvirelPrNumber = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_ValvirelPrNumber")
                ?.TryParseInt();
            AltatecCdb = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_AltatecCdb")
                ?.TryParseInt();
        }
    }
}
