/*
 * Reads the unified inbox Playwright settings from environment variables once, in the constructor,
 * and exposes them as read-only properties, so later changes to the environment are not seen.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class UnifiedInboxPlaywrightSettings : IUnifiedInboxPlaywrightEnvSettings
    {
        public UnifiedInboxPlaywrightSettings()
        {
            // Enabled is true only when the variable parses as true; a missing or unparseable
            // value gives false.
            Enabled = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Enabled").TryParseBool() == true;
            Username = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Username");
            Password = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_Password");
            BaseUri = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_BaseUri");
            AdditionalStartupArgs = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_AdditionalStartupArgs");
            // The ?. operator leaves a missing variable as null; a value that is present is passed
            // to TryParseInt.
            ValvirelPrNumber = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_ValvirelPrNumber")?.TryParseInt();
            AltatecCdb = Environment.GetEnvironmentVariable("UnifiedInboxPlaywrightTests_AltatecCdb")?.TryParseInt();
        }
        public bool Enabled { get; }
        public string Username { get; }
        public string Password { get; }
        public string BaseUri { get; }
        public string AdditionalStartupArgs { get; }
        public int? ValvirelPrNumber { get; }
        public int? AltatecCdb { get; }
    }
}
